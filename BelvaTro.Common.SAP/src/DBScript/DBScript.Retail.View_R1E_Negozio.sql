CREATE VIEW [dbo].[View_R1E_Negozio] AS
SELECT w.[WhsCode] AS [Codice], w.[WhsName] AS [Descrizione], w.[FedTaxID],
       s.[TipoMagazzino], s.[Cluster], s.[GroupCode], s.[CodeNazione], s.[ListPrezzi]
FROM [dbo].[OWHS] w
INNER JOIN [dbo].[PELBEVO_OWHS_S1] s ON s.[WhsCode] = w.[WhsCode]
