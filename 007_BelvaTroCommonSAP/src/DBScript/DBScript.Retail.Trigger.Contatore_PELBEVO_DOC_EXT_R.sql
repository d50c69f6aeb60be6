-- Counter of PELBEVO_DOC_EXT_R: each new row whose [ID] is empty gets the highest [ID] + 1.
-- The new rows are found in inserted (the table has no primary key) by [ID] and [ID_TESTATA]. The highest [ID] is read
-- once per INSERT statement, so rows without their own [ID] are added one per statement;
-- rows inserted with their own [ID] (e.g. copies from a _V table) keep it.
CREATE TRIGGER [dbo].[Contatore_PELBEVO_DOC_EXT_R] ON [dbo].[PELBEVO_DOC_EXT_R] AFTER INSERT
AS
BEGIN
    SET NOCOUNT ON
    UPDATE [dbo].[PELBEVO_DOC_EXT_R]
    SET [ID] = (SELECT ISNULL(MAX([ID]), 0) + 1 FROM [dbo].[PELBEVO_DOC_EXT_R])
    FROM [dbo].[PELBEVO_DOC_EXT_R] JOIN inserted ON ISNULL([PELBEVO_DOC_EXT_R].[ID], 0) = ISNULL(inserted.[ID], 0)
        AND [PELBEVO_DOC_EXT_R].[ID_TESTATA] = inserted.[ID_TESTATA]
    WHERE ISNULL([PELBEVO_DOC_EXT_R].[ID], 0) = 0
END
