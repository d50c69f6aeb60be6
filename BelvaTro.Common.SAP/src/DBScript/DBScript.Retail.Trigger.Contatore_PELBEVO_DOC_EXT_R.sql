-- Counter of PELBEVO_DOC_EXT_R: each new row whose [ID] is empty gets the next number after the highest [ID].
-- The new rows are found in inserted (the table has no primary key) by [ID] and [ID_TESTATA]. The highest [ID] is read
-- once per INSERT statement and counted on row by row (SET @ID = [ID] = @ID + 1), so every row of a
-- multi-row INSERT gets its own number;
-- rows inserted with their own [ID] (e.g. copies from a _V table) keep it.
CREATE TRIGGER [dbo].[Contatore_PELBEVO_DOC_EXT_R] ON [dbo].[PELBEVO_DOC_EXT_R] AFTER INSERT
AS
BEGIN
    SET NOCOUNT ON
    DECLARE @ID int
    SELECT @ID = ISNULL(MAX([ID]), 0) FROM [dbo].[PELBEVO_DOC_EXT_R]
    UPDATE [dbo].[PELBEVO_DOC_EXT_R]
    SET @ID = [ID] = @ID + 1
    FROM [dbo].[PELBEVO_DOC_EXT_R] JOIN inserted ON ISNULL([PELBEVO_DOC_EXT_R].[ID], 0) = ISNULL(inserted.[ID], 0)
        AND [PELBEVO_DOC_EXT_R].[ID_TESTATA] = inserted.[ID_TESTATA]
    WHERE ISNULL([PELBEVO_DOC_EXT_R].[ID], 0) = 0
END
