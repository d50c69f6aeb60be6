-- Counter of PELBEVO_TABS_IMG: each new row whose [ID] is empty gets the highest [ID] + 1.
-- The new rows are found in inserted (the table has no primary key) by [ID]. The highest [ID] is read
-- once per INSERT statement, so rows without their own [ID] are added one per statement;
-- rows inserted with their own [ID] (e.g. copies from a _V table) keep it.
CREATE TRIGGER [dbo].[Contatore_PELBEVO_TABS_IMG] ON [dbo].[PELBEVO_TABS_IMG] AFTER INSERT
AS
BEGIN
    SET NOCOUNT ON
    UPDATE [dbo].[PELBEVO_TABS_IMG]
    SET [ID] = (SELECT ISNULL(MAX([ID]), 0) + 1 FROM [dbo].[PELBEVO_TABS_IMG])
    FROM [dbo].[PELBEVO_TABS_IMG] JOIN inserted ON [PELBEVO_TABS_IMG].[ID] = inserted.[ID]
    WHERE ISNULL([PELBEVO_TABS_IMG].[ID], 0) = 0
END
