-- Store clusters: the distinct clusters set on the stores' retail settings.
CREATE VIEW [dbo].[View_R1E_Cluster] AS
SELECT DISTINCT w.[Cluster] AS [Codice]
FROM [dbo].[PELBEVO_OWHS_S1] w
WHERE ISNULL(w.[Cluster], '') <> ''
