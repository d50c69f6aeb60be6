CREATE VIEW [dbo].[View_R1E_Iva] AS
SELECT v.[Code] AS [Codice], v.[Name] AS [Descrizione], v.[Rate] AS [Aliquota], v.[category] AS [Categoria], v.[Inactive]
FROM [dbo].[OVTG] v
