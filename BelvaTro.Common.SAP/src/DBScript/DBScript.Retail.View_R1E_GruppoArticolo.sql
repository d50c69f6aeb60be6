CREATE VIEW [dbo].[View_R1E_GruppoArticolo] AS
SELECT g.[ItmsGrpCod] AS [Codice], g.[ItmsGrpNam] AS [Descrizione]
FROM [dbo].[OITB] g
