-- Counter of PELBEVO_CARA14: each new row whose [DocEntry] is empty gets the highest [DocEntry] + 1.
-- The new rows are found in inserted by its primary key [Code]. The highest [DocEntry] is read
-- once per INSERT statement, so rows without their own [DocEntry] are added one per statement;
-- rows inserted with their own [DocEntry] (e.g. copies from a _V table) keep it.
CREATE TRIGGER [dbo].[Contatore_CARA14] ON [dbo].[PELBEVO_CARA14] AFTER INSERT
AS
BEGIN
    SET NOCOUNT ON
    UPDATE [dbo].[PELBEVO_CARA14]
    SET [DocEntry] = (SELECT ISNULL(MAX([DocEntry]), 0) + 1 FROM [dbo].[PELBEVO_CARA14])
    FROM [dbo].[PELBEVO_CARA14] JOIN inserted ON [PELBEVO_CARA14].[Code] = inserted.[Code]
    WHERE ISNULL([PELBEVO_CARA14].[DocEntry], 0) = 0
END
