-- SAP has no region table: the regions are the countries' states (OCST) grouped by country.
CREATE VIEW [dbo].[View_R1E_Regione] AS
SELECT c.[Code] AS [Codice], c.[Name] AS [Descrizione], COUNT(p.[Code]) AS [NumProvince]
FROM [dbo].[OCRY] c
INNER JOIN [dbo].[OCST] p ON p.[Country] = c.[Code]
GROUP BY c.[Code], c.[Name]
