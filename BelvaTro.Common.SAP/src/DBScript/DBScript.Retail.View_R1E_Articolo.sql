CREATE VIEW [dbo].[View_R1E_Articolo] AS
SELECT a.[ItemCode], a.[ItemName], a.[ItmsGrpCod], a.[FirmCode], a.[VatGourpSa], a.[SalUnitMsr],
       s.[REFERENZA] AS [Referenza], s.[VARIANTE] AS [Variante], s.[COLORE] AS [Colore],
       s.[CAMPACQU] AS [CampAcqu], s.[Collezione], s.[CodTagOpe]
FROM [dbo].[OITM] a
LEFT JOIN [dbo].[PELBEVO_OITM_S1] s ON s.[ItemCode] = a.[ItemCode]
