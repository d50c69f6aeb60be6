-- Counter of ITM1_V: each new row whose [ID_TBL] is empty gets the next number after the highest [ID_TBL].
-- The new rows are found in inserted (the table has no primary key) by [ID_TBL] and [ID_V], [ItemCode], [PriceList]. The highest [ID_TBL] is read
-- once per INSERT statement and counted on row by row (SET @ID_TBL = [ID_TBL] = @ID_TBL + 1), so every row of a
-- multi-row INSERT gets its own number;
-- rows inserted with their own [ID_TBL] (e.g. copies from a _V table) keep it.
CREATE TRIGGER [dbo].[Contatore_ITM1_V] ON [dbo].[ITM1_V] AFTER INSERT
AS
BEGIN
    SET NOCOUNT ON
    DECLARE @ID_TBL int
    SELECT @ID_TBL = ISNULL(MAX([ID_TBL]), 0) FROM [dbo].[ITM1_V]
    UPDATE [dbo].[ITM1_V]
    SET @ID_TBL = [ID_TBL] = @ID_TBL + 1
    FROM [dbo].[ITM1_V] JOIN inserted ON ISNULL([ITM1_V].[ID_TBL], 0) = ISNULL(inserted.[ID_TBL], 0)
        AND [ITM1_V].[ID_V] = inserted.[ID_V]
        AND [ITM1_V].[ItemCode] = inserted.[ItemCode]
        AND [ITM1_V].[PriceList] = inserted.[PriceList]
    WHERE ISNULL([ITM1_V].[ID_TBL], 0) = 0
END
