-- Counter of PELBEVO_RETAIL_WHS: each new row whose [ID] is empty gets the next number after the highest [ID].
-- The new rows are found in inserted (the table has no primary key) by [ID]. The highest [ID] is read
-- once per INSERT statement and counted on row by row (SET @ID = [ID] = @ID + 1), so every row of a
-- multi-row INSERT gets its own number;
-- rows inserted with their own [ID] (e.g. copies from a _V table) keep it.
CREATE TRIGGER [dbo].[Contatore_PELBEVO_RETAIL_WHS] ON [dbo].[PELBEVO_RETAIL_WHS] AFTER INSERT
AS
BEGIN
    SET NOCOUNT ON
    DECLARE @ID int
    SELECT @ID = ISNULL(MAX([ID]), 0) FROM [dbo].[PELBEVO_RETAIL_WHS]
    UPDATE [dbo].[PELBEVO_RETAIL_WHS]
    SET @ID = [ID] = @ID + 1
    FROM [dbo].[PELBEVO_RETAIL_WHS] JOIN inserted ON [PELBEVO_RETAIL_WHS].[ID] = inserted.[ID]
    WHERE ISNULL([PELBEVO_RETAIL_WHS].[ID], 0) = 0
END
