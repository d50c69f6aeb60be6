-- Counter of PELBEVO_CAMPACQU: each new row whose [ID] is empty gets the highest [ID] + 1.
-- The new rows are found in inserted by its primary key [CODE]. The highest [ID] is read
-- once per INSERT statement, so rows without their own [ID] are added one per statement;
-- rows inserted with their own [ID] (e.g. copies from a _V table) keep it.
CREATE TRIGGER [dbo].[Contatore_PELBEVO_CAMPACQU] ON [dbo].[PELBEVO_CAMPACQU] AFTER INSERT
AS
BEGIN
    SET NOCOUNT ON
    UPDATE [dbo].[PELBEVO_CAMPACQU]
    SET [ID] = (SELECT ISNULL(MAX([ID]), 0) + 1 FROM [dbo].[PELBEVO_CAMPACQU])
    FROM [dbo].[PELBEVO_CAMPACQU] JOIN inserted ON [PELBEVO_CAMPACQU].[CODE] = inserted.[CODE]
    WHERE ISNULL([PELBEVO_CAMPACQU].[ID], 0) = 0
END
