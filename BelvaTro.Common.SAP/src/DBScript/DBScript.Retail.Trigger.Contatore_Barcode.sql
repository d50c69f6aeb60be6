-- Counter of PELBEVO_BARCODE: each new row whose [IDBAR] is empty gets the next number after the highest [IDBAR].
-- The new rows are found in inserted by its primary key [BARCODE]. The highest [IDBAR] is read
-- once per INSERT statement and counted on row by row (SET @IDBAR = [IDBAR] = @IDBAR + 1), so every row of a
-- multi-row INSERT gets its own number;
-- rows inserted with their own [IDBAR] (e.g. copies from a _V table) keep it.
CREATE TRIGGER [dbo].[Contatore_Barcode] ON [dbo].[PELBEVO_BARCODE] AFTER INSERT
AS
BEGIN
    SET NOCOUNT ON
    DECLARE @IDBAR int
    SELECT @IDBAR = ISNULL(MAX([IDBAR]), 0) FROM [dbo].[PELBEVO_BARCODE]
    UPDATE [dbo].[PELBEVO_BARCODE]
    SET @IDBAR = [IDBAR] = @IDBAR + 1
    FROM [dbo].[PELBEVO_BARCODE] JOIN inserted ON [PELBEVO_BARCODE].[BARCODE] = inserted.[BARCODE]
    WHERE ISNULL([PELBEVO_BARCODE].[IDBAR], 0) = 0
END
