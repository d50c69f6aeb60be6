-- Counter of PELBEVO_BARCODE_SERIE: each new row whose [CODSER] is empty gets the highest [CODSER] + 1.
-- Rows are numbered one at a time, so an insert of several rows gets distinct values;
-- rows inserted with their own [CODSER] (e.g. copies from a _V table) keep it.
CREATE TRIGGER [dbo].[Contatore_Barcode_Serie] ON [dbo].[PELBEVO_BARCODE_SERIE] AFTER INSERT
AS
BEGIN
    SET NOCOUNT ON
    WHILE EXISTS (SELECT 1 FROM [dbo].[PELBEVO_BARCODE_SERIE] WHERE ISNULL([CODSER], 0) = 0)
        UPDATE TOP (1) [dbo].[PELBEVO_BARCODE_SERIE]
        SET [CODSER] = (SELECT ISNULL(MAX([CODSER]), 0) + 1 FROM [dbo].[PELBEVO_BARCODE_SERIE])
        WHERE ISNULL([CODSER], 0) = 0
END
