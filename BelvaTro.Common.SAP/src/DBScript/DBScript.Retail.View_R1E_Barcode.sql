CREATE VIEW [dbo].[View_R1E_Barcode] AS
SELECT b.[BARCODE] AS [Barcode], b.[ITEMCODE] AS [ItemCode], b.[INDTAG] AS [IndTag], b.[CODNUM] AS [CodNum]
FROM [dbo].[PELBEVO_BARCODE] b
