-- Counter of PELBEVO_CARA11: each new row whose [DocEntry] is empty gets the next number after the highest [DocEntry].
-- The new rows are found in inserted by its primary key [Code]. The highest [DocEntry] is read
-- once per INSERT statement and counted on row by row (SET @DocEntry = [DocEntry] = @DocEntry + 1), so every row of a
-- multi-row INSERT gets its own number;
-- rows inserted with their own [DocEntry] (e.g. copies from a _V table) keep it.
CREATE TRIGGER [dbo].[Contatore_CARA11] ON [dbo].[PELBEVO_CARA11] AFTER INSERT
AS
BEGIN
    SET NOCOUNT ON
    DECLARE @DocEntry int
    SELECT @DocEntry = ISNULL(MAX([DocEntry]), 0) FROM [dbo].[PELBEVO_CARA11]
    UPDATE [dbo].[PELBEVO_CARA11]
    SET @DocEntry = [DocEntry] = @DocEntry + 1
    FROM [dbo].[PELBEVO_CARA11] JOIN inserted ON [PELBEVO_CARA11].[Code] = inserted.[Code]
    WHERE ISNULL([PELBEVO_CARA11].[DocEntry], 0) = 0
END
