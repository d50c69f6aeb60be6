CREATE VIEW [dbo].[View_R1E_Listini] AS
SELECT l.[ListNum] AS [Codice], l.[ListName] AS [Descrizione], l.[ValidFrom], l.[ValidTo]
FROM [dbo].[OPLN] l
