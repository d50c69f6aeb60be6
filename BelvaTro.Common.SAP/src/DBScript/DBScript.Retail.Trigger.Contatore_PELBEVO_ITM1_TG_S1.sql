-- Counter of PELBEVO_ITM1_TG_S1: each new row whose [DocEntry] is empty gets the next number after the highest [DocEntry].
-- The new rows are found in inserted by its primary key [ITEMCODE], [PriceList], [INDTAG]. The highest [DocEntry] is read
-- once per INSERT statement and counted on row by row (SET @DocEntry = [DocEntry] = @DocEntry + 1), so every row of a
-- multi-row INSERT gets its own number;
-- rows inserted with their own [DocEntry] (e.g. copies from a _V table) keep it.
CREATE TRIGGER [dbo].[Contatore_PELBEVO_ITM1_TG_S1] ON [dbo].[PELBEVO_ITM1_TG_S1] AFTER INSERT
AS
BEGIN
    SET NOCOUNT ON
    DECLARE @DocEntry int
    SELECT @DocEntry = ISNULL(MAX([DocEntry]), 0) FROM [dbo].[PELBEVO_ITM1_TG_S1]
    UPDATE [dbo].[PELBEVO_ITM1_TG_S1]
    SET @DocEntry = [DocEntry] = @DocEntry + 1
    FROM [dbo].[PELBEVO_ITM1_TG_S1] JOIN inserted ON [PELBEVO_ITM1_TG_S1].[ITEMCODE] = inserted.[ITEMCODE]
        AND [PELBEVO_ITM1_TG_S1].[PriceList] = inserted.[PriceList]
        AND [PELBEVO_ITM1_TG_S1].[INDTAG] = inserted.[INDTAG]
    WHERE ISNULL([PELBEVO_ITM1_TG_S1].[DocEntry], 0) = 0
END
