-- Counter of SYS_GRUPPIMAG: each new row whose [DocEntry] is empty gets the next number after the highest [DocEntry].
-- The new rows are found in inserted by its primary key [Code], [WhsCode]. The highest [DocEntry] is read
-- once per INSERT statement and counted on row by row (SET @DocEntry = [DocEntry] = @DocEntry + 1), so every row of a
-- multi-row INSERT gets its own number;
-- rows inserted with their own [DocEntry] (e.g. copies from a _V table) keep it.
CREATE TRIGGER [dbo].[Contatore_SYS_GRUPPIMAG] ON [dbo].[SYS_GRUPPIMAG] AFTER INSERT
AS
BEGIN
    SET NOCOUNT ON
    DECLARE @DocEntry int
    SELECT @DocEntry = ISNULL(MAX([DocEntry]), 0) FROM [dbo].[SYS_GRUPPIMAG]
    UPDATE [dbo].[SYS_GRUPPIMAG]
    SET @DocEntry = [DocEntry] = @DocEntry + 1
    FROM [dbo].[SYS_GRUPPIMAG] JOIN inserted ON [SYS_GRUPPIMAG].[Code] = inserted.[Code]
        AND [SYS_GRUPPIMAG].[WhsCode] = inserted.[WhsCode]
    WHERE ISNULL([SYS_GRUPPIMAG].[DocEntry], 0) = 0
END
