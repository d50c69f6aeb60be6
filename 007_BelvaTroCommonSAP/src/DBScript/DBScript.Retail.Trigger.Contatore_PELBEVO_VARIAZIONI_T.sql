-- Counter of PELBEVO_VARIAZIONI_T: each new row whose [ID] is empty gets the highest [ID] + 1.
-- The new rows are found in inserted (the table has no primary key) by [ID]. The highest [ID] is read
-- once per INSERT statement, so rows without their own [ID] are added one per statement;
-- rows inserted with their own [ID] (e.g. copies from a _V table) keep it.
CREATE TRIGGER [dbo].[Contatore_PELBEVO_VARIAZIONI_T] ON [dbo].[PELBEVO_VARIAZIONI_T] AFTER INSERT
AS
BEGIN
    SET NOCOUNT ON
    UPDATE [dbo].[PELBEVO_VARIAZIONI_T]
    SET [ID] = (SELECT ISNULL(MAX([ID]), 0) + 1 FROM [dbo].[PELBEVO_VARIAZIONI_T])
    FROM [dbo].[PELBEVO_VARIAZIONI_T] JOIN inserted ON [PELBEVO_VARIAZIONI_T].[ID] = inserted.[ID]
    WHERE ISNULL([PELBEVO_VARIAZIONI_T].[ID], 0) = 0
END
