-- Counter of PELBEVO_CARA06: each new row whose [DocEntry] is empty gets the highest [DocEntry] + 1.
-- The new rows are found in inserted by its primary key [Code]. The highest [DocEntry] is read
-- once per INSERT statement, so rows without their own [DocEntry] are added one per statement;
-- rows inserted with their own [DocEntry] (e.g. copies from a _V table) keep it.
CREATE TRIGGER [dbo].[Contatore_CARA06] ON [dbo].[PELBEVO_CARA06] AFTER INSERT
AS
BEGIN
    SET NOCOUNT ON
    UPDATE [dbo].[PELBEVO_CARA06]
    SET [DocEntry] = (SELECT ISNULL(MAX([DocEntry]), 0) + 1 FROM [dbo].[PELBEVO_CARA06])
    FROM [dbo].[PELBEVO_CARA06] JOIN inserted ON [PELBEVO_CARA06].[Code] = inserted.[Code]
    WHERE ISNULL([PELBEVO_CARA06].[DocEntry], 0) = 0
END
