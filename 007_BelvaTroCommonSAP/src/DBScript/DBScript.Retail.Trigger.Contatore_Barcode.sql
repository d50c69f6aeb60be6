-- Counter of PELBEVO_BARCODE: each new row whose [IDBAR] is empty gets the highest [IDBAR] + 1.
-- The new rows are found in inserted by its primary key [BARCODE]. The highest [IDBAR] is read
-- once per INSERT statement, so rows without their own [IDBAR] are added one per statement;
-- rows inserted with their own [IDBAR] (e.g. copies from a _V table) keep it.
CREATE TRIGGER [dbo].[Contatore_Barcode] ON [dbo].[PELBEVO_BARCODE] AFTER INSERT
AS
BEGIN
    SET NOCOUNT ON
    UPDATE [dbo].[PELBEVO_BARCODE]
    SET [IDBAR] = (SELECT ISNULL(MAX([IDBAR]), 0) + 1 FROM [dbo].[PELBEVO_BARCODE])
    FROM [dbo].[PELBEVO_BARCODE] JOIN inserted ON [PELBEVO_BARCODE].[BARCODE] = inserted.[BARCODE]
    WHERE ISNULL([PELBEVO_BARCODE].[IDBAR], 0) = 0
END
