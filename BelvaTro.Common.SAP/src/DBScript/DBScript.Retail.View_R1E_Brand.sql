CREATE VIEW [dbo].[View_R1E_Brand] AS
SELECT m.[FirmCode] AS [Codice], m.[FirmName] AS [Descrizione]
FROM [dbo].[OMRC] m
