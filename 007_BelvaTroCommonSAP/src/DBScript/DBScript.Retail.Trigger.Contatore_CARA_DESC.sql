-- Counter of PELBEVO_CARA_DESC: each new row whose [DocEntry] is empty gets the highest [DocEntry] + 1.
-- The new rows are found in inserted by its primary key [CaraCode]. The highest [DocEntry] is read
-- once per INSERT statement, so rows without their own [DocEntry] are added one per statement;
-- rows inserted with their own [DocEntry] (e.g. copies from a _V table) keep it.
CREATE TRIGGER [dbo].[Contatore_CARA_DESC] ON [dbo].[PELBEVO_CARA_DESC] AFTER INSERT
AS
BEGIN
    SET NOCOUNT ON
    UPDATE [dbo].[PELBEVO_CARA_DESC]
    SET [DocEntry] = (SELECT ISNULL(MAX([DocEntry]), 0) + 1 FROM [dbo].[PELBEVO_CARA_DESC])
    FROM [dbo].[PELBEVO_CARA_DESC] JOIN inserted ON [PELBEVO_CARA_DESC].[CaraCode] = inserted.[CaraCode]
    WHERE ISNULL([PELBEVO_CARA_DESC].[DocEntry], 0) = 0
END
