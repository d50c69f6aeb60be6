-- Counter of SYS_NUMERATORI: each new row whose [DocEntry] is empty gets the highest [DocEntry] + 1.
-- The new rows are found in inserted by its primary key [Code]. The highest [DocEntry] is read
-- once per INSERT statement, so rows without their own [DocEntry] are added one per statement;
-- rows inserted with their own [DocEntry] (e.g. copies from a _V table) keep it.
CREATE TRIGGER [dbo].[Contatore_SYS_NUMERATORI] ON [dbo].[SYS_NUMERATORI] AFTER INSERT
AS
BEGIN
    SET NOCOUNT ON
    UPDATE [dbo].[SYS_NUMERATORI]
    SET [DocEntry] = (SELECT ISNULL(MAX([DocEntry]), 0) + 1 FROM [dbo].[SYS_NUMERATORI])
    FROM [dbo].[SYS_NUMERATORI] JOIN inserted ON [SYS_NUMERATORI].[Code] = inserted.[Code]
    WHERE ISNULL([SYS_NUMERATORI].[DocEntry], 0) = 0
END
