CREATE VIEW [dbo].[View_R1E_TipoMagazzino] AS
SELECT DISTINCT s.[TipoMagazzino] AS [Codice]
FROM [dbo].[PELBEVO_OWHS_S1] s
WHERE s.[TipoMagazzino] IS NOT NULL
