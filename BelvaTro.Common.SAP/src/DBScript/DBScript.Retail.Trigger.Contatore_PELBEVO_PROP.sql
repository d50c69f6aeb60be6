-- Counter of PELBEVO_PROP: each new row whose [ID] is empty gets the next number after the highest [ID].
-- The new rows are found in inserted (the table has no primary key) by [ID]. The highest [ID] is read
-- once per INSERT statement and counted on row by row (SET @ID = [ID] = @ID + 1), so every row of a
-- multi-row INSERT gets its own number;
-- rows inserted with their own [ID] (e.g. copies from a _V table) keep it.
CREATE TRIGGER [dbo].[Contatore_PELBEVO_PROP] ON [dbo].[PELBEVO_PROP] AFTER INSERT
AS
BEGIN
    SET NOCOUNT ON
    DECLARE @ID int
    SELECT @ID = ISNULL(MAX([ID]), 0) FROM [dbo].[PELBEVO_PROP]
    UPDATE [dbo].[PELBEVO_PROP]
    SET @ID = [ID] = @ID + 1
    FROM [dbo].[PELBEVO_PROP] JOIN inserted ON [PELBEVO_PROP].[ID] = inserted.[ID]
    WHERE ISNULL([PELBEVO_PROP].[ID], 0) = 0
END
