-- Counter of PELBEVO_BARCODE_SERIE: each new row whose [CODSER] is empty gets the highest [CODSER] + 1.
-- The new rows are found in inserted by its primary key [DESSER]. The highest [CODSER] is read
-- once per INSERT statement, so rows without their own [CODSER] are added one per statement;
-- rows inserted with their own [CODSER] (e.g. copies from a _V table) keep it.
CREATE TRIGGER [dbo].[Contatore_Barcode_Serie] ON [dbo].[PELBEVO_BARCODE_SERIE] AFTER INSERT
AS
BEGIN
    SET NOCOUNT ON
    UPDATE [dbo].[PELBEVO_BARCODE_SERIE]
    SET [CODSER] = (SELECT ISNULL(MAX([CODSER]), 0) + 1 FROM [dbo].[PELBEVO_BARCODE_SERIE])
    FROM [dbo].[PELBEVO_BARCODE_SERIE] JOIN inserted ON [PELBEVO_BARCODE_SERIE].[DESSER] = inserted.[DESSER]
    WHERE ISNULL([PELBEVO_BARCODE_SERIE].[CODSER], 0) = 0
END
