CREATE VIEW [dbo].[PELBEVO_OITM] AS
SELECT T0.[ItemCode], T0.[ItemName], T0.[ItmsGrpCod], T0.[FirmCode], T0.[InvntItem], T0.[SalUnitMsr], T0.[VatGourpSa],
       T1.[REFERENZA], T1.[VARIANTE], T1.[COLORE], T1.[COL_FORN], T1.[REF_FORN], T1.[CAMPACQU], T1.[CodTagOpe], T1.[RICERCA], T1.[Basico], T1.[stato]
FROM [dbo].[OITM] T0
LEFT JOIN [dbo].[PELBEVO_OITM_S1] T1 ON T1.[ItemCode] = T0.[ItemCode]
