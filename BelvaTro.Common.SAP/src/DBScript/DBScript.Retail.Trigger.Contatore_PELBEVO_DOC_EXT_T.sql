-- Counter of PELBEVO_DOC_EXT_T: each new row whose [ID] is empty gets the next number after the highest [ID].
-- The new rows are found in inserted (the table has no primary key) by [ID] and [ObjType], [DocEntry]. The highest [ID] is read
-- once per INSERT statement and counted on row by row (SET @ID = [ID] = @ID + 1), so every row of a
-- multi-row INSERT gets its own number;
-- rows inserted with their own [ID] (e.g. copies from a _V table) keep it.
CREATE TRIGGER [dbo].[Contatore_PELBEVO_DOC_EXT_T] ON [dbo].[PELBEVO_DOC_EXT_T] AFTER INSERT
AS
BEGIN
    SET NOCOUNT ON
    DECLARE @ID int
    SELECT @ID = ISNULL(MAX([ID]), 0) FROM [dbo].[PELBEVO_DOC_EXT_T]
    UPDATE [dbo].[PELBEVO_DOC_EXT_T]
    SET @ID = [ID] = @ID + 1
    FROM [dbo].[PELBEVO_DOC_EXT_T] JOIN inserted ON ISNULL([PELBEVO_DOC_EXT_T].[ID], 0) = ISNULL(inserted.[ID], 0)
        AND [PELBEVO_DOC_EXT_T].[ObjType] = inserted.[ObjType]
        AND [PELBEVO_DOC_EXT_T].[DocEntry] = inserted.[DocEntry]
    WHERE ISNULL([PELBEVO_DOC_EXT_T].[ID], 0) = 0
END
