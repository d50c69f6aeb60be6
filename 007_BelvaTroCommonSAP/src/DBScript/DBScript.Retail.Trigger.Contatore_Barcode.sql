-- Counter of PELBEVO_BARCODE: each new row whose [IDBAR] is empty gets the highest [IDBAR] + 1.
-- Rows are numbered one at a time, so an insert of several rows gets distinct values;
-- rows inserted with their own [IDBAR] (e.g. copies from a _V table) keep it.
CREATE TRIGGER [dbo].[Contatore_Barcode] ON [dbo].[PELBEVO_BARCODE] AFTER INSERT
AS
BEGIN
    SET NOCOUNT ON
    WHILE EXISTS (SELECT 1 FROM [dbo].[PELBEVO_BARCODE] WHERE ISNULL([IDBAR], 0) = 0)
        UPDATE TOP (1) [dbo].[PELBEVO_BARCODE]
        SET [IDBAR] = (SELECT ISNULL(MAX([IDBAR]), 0) + 1 FROM [dbo].[PELBEVO_BARCODE])
        WHERE ISNULL([IDBAR], 0) = 0
END
