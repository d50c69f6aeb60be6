-- Counter of PELBEVO_BARCODE_SERIE: each new row whose [CODSER] is empty gets the next number after the highest [CODSER].
-- The new rows are found in inserted by its primary key [DESSER]. The highest [CODSER] is read
-- once per INSERT statement and counted on row by row (SET @CODSER = [CODSER] = @CODSER + 1), so every row of a
-- multi-row INSERT gets its own number;
-- rows inserted with their own [CODSER] (e.g. copies from a _V table) keep it.
CREATE TRIGGER [dbo].[Contatore_Barcode_Serie] ON [dbo].[PELBEVO_BARCODE_SERIE] AFTER INSERT
AS
BEGIN
    SET NOCOUNT ON
    DECLARE @CODSER int
    SELECT @CODSER = ISNULL(MAX([CODSER]), 0) FROM [dbo].[PELBEVO_BARCODE_SERIE]
    UPDATE [dbo].[PELBEVO_BARCODE_SERIE]
    SET @CODSER = [CODSER] = @CODSER + 1
    FROM [dbo].[PELBEVO_BARCODE_SERIE] JOIN inserted ON [PELBEVO_BARCODE_SERIE].[DESSER] = inserted.[DESSER]
    WHERE ISNULL([PELBEVO_BARCODE_SERIE].[CODSER], 0) = 0
END
