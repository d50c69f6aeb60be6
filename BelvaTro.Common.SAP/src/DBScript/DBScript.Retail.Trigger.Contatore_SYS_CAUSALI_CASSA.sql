-- Counter of SYS_CAUSALI_CASSA: each new row whose [DocEntry] is empty gets the next number after the highest [DocEntry].
-- The new rows are found in inserted by its primary key [Codice]. The highest [DocEntry] is read
-- once per INSERT statement and counted on row by row (SET @DocEntry = [DocEntry] = @DocEntry + 1), so every row of a
-- multi-row INSERT gets its own number;
-- rows inserted with their own [DocEntry] (e.g. copies from a _V table) keep it.
CREATE TRIGGER [dbo].[Contatore_SYS_CAUSALI_CASSA] ON [dbo].[SYS_CAUSALI_CASSA] AFTER INSERT
AS
BEGIN
    SET NOCOUNT ON
    DECLARE @DocEntry int
    SELECT @DocEntry = ISNULL(MAX([DocEntry]), 0) FROM [dbo].[SYS_CAUSALI_CASSA]
    UPDATE [dbo].[SYS_CAUSALI_CASSA]
    SET @DocEntry = [DocEntry] = @DocEntry + 1
    FROM [dbo].[SYS_CAUSALI_CASSA] JOIN inserted ON [SYS_CAUSALI_CASSA].[Codice] = inserted.[Codice]
    WHERE ISNULL([SYS_CAUSALI_CASSA].[DocEntry], 0) = 0
END
