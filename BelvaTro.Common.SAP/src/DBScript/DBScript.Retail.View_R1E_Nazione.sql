CREATE VIEW [dbo].[View_R1E_Nazione] AS
SELECT c.[Code] AS [Codice], c.[Name] AS [Descrizione]
FROM [dbo].[OCRY] c
