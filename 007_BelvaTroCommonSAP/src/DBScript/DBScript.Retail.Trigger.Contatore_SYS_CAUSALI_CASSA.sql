-- Counter of SYS_CAUSALI_CASSA: each new row whose [DocEntry] is empty gets the highest [DocEntry] + 1.
-- The new rows are found in inserted by its primary key [Codice]. The highest [DocEntry] is read
-- once per INSERT statement, so rows without their own [DocEntry] are added one per statement;
-- rows inserted with their own [DocEntry] (e.g. copies from a _V table) keep it.
CREATE TRIGGER [dbo].[Contatore_SYS_CAUSALI_CASSA] ON [dbo].[SYS_CAUSALI_CASSA] AFTER INSERT
AS
BEGIN
    SET NOCOUNT ON
    UPDATE [dbo].[SYS_CAUSALI_CASSA]
    SET [DocEntry] = (SELECT ISNULL(MAX([DocEntry]), 0) + 1 FROM [dbo].[SYS_CAUSALI_CASSA])
    FROM [dbo].[SYS_CAUSALI_CASSA] JOIN inserted ON [SYS_CAUSALI_CASSA].[Codice] = inserted.[Codice]
    WHERE ISNULL([SYS_CAUSALI_CASSA].[DocEntry], 0) = 0
END
