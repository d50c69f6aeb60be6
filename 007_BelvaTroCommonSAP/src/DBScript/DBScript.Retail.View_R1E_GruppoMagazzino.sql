CREATE VIEW [dbo].[View_R1E_GruppoMagazzino] AS
SELECT g.[Code] AS [Codice], g.[Descrizione], g.[WhsCode]
FROM [dbo].[SYS_GRUPPIMAG] g
