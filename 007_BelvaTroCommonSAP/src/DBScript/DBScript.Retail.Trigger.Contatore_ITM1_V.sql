-- Counter of ITM1_V: each new row whose [ID_TBL] is empty gets the highest [ID_TBL] + 1.
-- The new rows are found in inserted (the table has no primary key) by [ID_TBL] and [ID_V], [ItemCode], [PriceList]. The highest [ID_TBL] is read
-- once per INSERT statement, so rows without their own [ID_TBL] are added one per statement;
-- rows inserted with their own [ID_TBL] (e.g. copies from a _V table) keep it.
CREATE TRIGGER [dbo].[Contatore_ITM1_V] ON [dbo].[ITM1_V] AFTER INSERT
AS
BEGIN
    SET NOCOUNT ON
    UPDATE [dbo].[ITM1_V]
    SET [ID_TBL] = (SELECT ISNULL(MAX([ID_TBL]), 0) + 1 FROM [dbo].[ITM1_V])
    FROM [dbo].[ITM1_V] JOIN inserted ON ISNULL([ITM1_V].[ID_TBL], 0) = ISNULL(inserted.[ID_TBL], 0)
        AND [ITM1_V].[ID_V] = inserted.[ID_V]
        AND [ITM1_V].[ItemCode] = inserted.[ItemCode]
        AND [ITM1_V].[PriceList] = inserted.[PriceList]
    WHERE ISNULL([ITM1_V].[ID_TBL], 0) = 0
END
