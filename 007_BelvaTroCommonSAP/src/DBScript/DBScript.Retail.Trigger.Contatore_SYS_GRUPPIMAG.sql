-- Counter of SYS_GRUPPIMAG: each new row whose [DocEntry] is empty gets the highest [DocEntry] + 1.
-- The new rows are found in inserted by its primary key [Code], [WhsCode]. The highest [DocEntry] is read
-- once per INSERT statement, so rows without their own [DocEntry] are added one per statement;
-- rows inserted with their own [DocEntry] (e.g. copies from a _V table) keep it.
CREATE TRIGGER [dbo].[Contatore_SYS_GRUPPIMAG] ON [dbo].[SYS_GRUPPIMAG] AFTER INSERT
AS
BEGIN
    SET NOCOUNT ON
    UPDATE [dbo].[SYS_GRUPPIMAG]
    SET [DocEntry] = (SELECT ISNULL(MAX([DocEntry]), 0) + 1 FROM [dbo].[SYS_GRUPPIMAG])
    FROM [dbo].[SYS_GRUPPIMAG] JOIN inserted ON [SYS_GRUPPIMAG].[Code] = inserted.[Code]
        AND [SYS_GRUPPIMAG].[WhsCode] = inserted.[WhsCode]
    WHERE ISNULL([SYS_GRUPPIMAG].[DocEntry], 0) = 0
END
