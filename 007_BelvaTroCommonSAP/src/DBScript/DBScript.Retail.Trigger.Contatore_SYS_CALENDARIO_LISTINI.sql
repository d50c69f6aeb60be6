-- Counter of SYS_CALENDARIO_LISTINI: each new row whose [ID] is empty gets the highest [ID] + 1.
-- The new rows are found in inserted (the table has no primary key) by [ID] and [ListNum]. The highest [ID] is read
-- once per INSERT statement, so rows without their own [ID] are added one per statement;
-- rows inserted with their own [ID] (e.g. copies from a _V table) keep it.
CREATE TRIGGER [dbo].[Contatore_SYS_CALENDARIO_LISTINI] ON [dbo].[SYS_CALENDARIO_LISTINI] AFTER INSERT
AS
BEGIN
    SET NOCOUNT ON
    UPDATE [dbo].[SYS_CALENDARIO_LISTINI]
    SET [ID] = (SELECT ISNULL(MAX([ID]), 0) + 1 FROM [dbo].[SYS_CALENDARIO_LISTINI])
    FROM [dbo].[SYS_CALENDARIO_LISTINI] JOIN inserted ON ISNULL([SYS_CALENDARIO_LISTINI].[ID], 0) = ISNULL(inserted.[ID], 0)
        AND [SYS_CALENDARIO_LISTINI].[ListNum] = inserted.[ListNum]
    WHERE ISNULL([SYS_CALENDARIO_LISTINI].[ID], 0) = 0
END
