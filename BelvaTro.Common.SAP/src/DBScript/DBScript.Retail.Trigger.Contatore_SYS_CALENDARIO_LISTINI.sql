-- Counter of SYS_CALENDARIO_LISTINI: each new row whose [ID] is empty gets the next number after the highest [ID].
-- The new rows are found in inserted (the table has no primary key) by [ID] and [ListNum]. The highest [ID] is read
-- once per INSERT statement and counted on row by row (SET @ID = [ID] = @ID + 1), so every row of a
-- multi-row INSERT gets its own number;
-- rows inserted with their own [ID] (e.g. copies from a _V table) keep it.
CREATE TRIGGER [dbo].[Contatore_SYS_CALENDARIO_LISTINI] ON [dbo].[SYS_CALENDARIO_LISTINI] AFTER INSERT
AS
BEGIN
    SET NOCOUNT ON
    DECLARE @ID int
    SELECT @ID = ISNULL(MAX([ID]), 0) FROM [dbo].[SYS_CALENDARIO_LISTINI]
    UPDATE [dbo].[SYS_CALENDARIO_LISTINI]
    SET @ID = [ID] = @ID + 1
    FROM [dbo].[SYS_CALENDARIO_LISTINI] JOIN inserted ON ISNULL([SYS_CALENDARIO_LISTINI].[ID], 0) = ISNULL(inserted.[ID], 0)
        AND [SYS_CALENDARIO_LISTINI].[ListNum] = inserted.[ListNum]
    WHERE ISNULL([SYS_CALENDARIO_LISTINI].[ID], 0) = 0
END
