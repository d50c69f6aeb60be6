-- Counter of SYS_NUMERATORI_DOC: each new row whose [DocEntry] is empty gets the next number after the highest [DocEntry].
-- The new rows are found in inserted by its primary key [Code], [ObjType], [WhsCode]. The highest [DocEntry] is read
-- once per INSERT statement and counted on row by row (SET @DocEntry = [DocEntry] = @DocEntry + 1), so every row of a
-- multi-row INSERT gets its own number;
-- rows inserted with their own [DocEntry] (e.g. copies from a _V table) keep it.
CREATE TRIGGER [dbo].[Contatore_SYS_NUMERATORI_DOC] ON [dbo].[SYS_NUMERATORI_DOC] AFTER INSERT
AS
BEGIN
    SET NOCOUNT ON
    DECLARE @DocEntry int
    SELECT @DocEntry = ISNULL(MAX([DocEntry]), 0) FROM [dbo].[SYS_NUMERATORI_DOC]
    UPDATE [dbo].[SYS_NUMERATORI_DOC]
    SET @DocEntry = [DocEntry] = @DocEntry + 1
    FROM [dbo].[SYS_NUMERATORI_DOC] JOIN inserted ON [SYS_NUMERATORI_DOC].[Code] = inserted.[Code]
        AND [SYS_NUMERATORI_DOC].[ObjType] = inserted.[ObjType]
        AND [SYS_NUMERATORI_DOC].[WhsCode] = inserted.[WhsCode]
    WHERE ISNULL([SYS_NUMERATORI_DOC].[DocEntry], 0) = 0
END
