CREATE VIEW [dbo].[View_R1E_Provincia] AS
SELECT p.[Code] AS [Codice], p.[Name] AS [Descrizione], p.[Country] AS [Nazione]
FROM [dbo].[OCST] p
