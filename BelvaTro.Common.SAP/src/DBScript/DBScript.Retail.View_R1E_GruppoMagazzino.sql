-- Store groups: each store with the cluster of its retail settings (SYS_GRUPPIMAG is created after this view).
CREATE VIEW [dbo].[View_R1E_GruppoMagazzino] AS
SELECT s.[Cluster] AS [Codice], s.[Cluster] AS [Descrizione], s.[WhsCode]
FROM [dbo].[PELBEVO_OWHS_S1] s
WHERE ISNULL(s.[Cluster], '') <> ''
