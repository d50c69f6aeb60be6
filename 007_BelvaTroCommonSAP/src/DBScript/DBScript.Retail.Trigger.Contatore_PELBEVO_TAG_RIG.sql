-- Counter of PELBEVO_TAG_RIG: each new row whose [ID] is empty gets the highest [ID] + 1.
-- The new rows are found in inserted (the table has no primary key) by [ID]. The highest [ID] is read
-- once per INSERT statement, so rows without their own [ID] are added one per statement;
-- rows inserted with their own [ID] (e.g. copies from a _V table) keep it.
CREATE TRIGGER [dbo].[Contatore_PELBEVO_TAG_RIG] ON [dbo].[PELBEVO_TAG_RIG] AFTER INSERT
AS
BEGIN
    SET NOCOUNT ON
    UPDATE [dbo].[PELBEVO_TAG_RIG]
    SET [ID] = (SELECT ISNULL(MAX([ID]), 0) + 1 FROM [dbo].[PELBEVO_TAG_RIG])
    FROM [dbo].[PELBEVO_TAG_RIG] JOIN inserted ON [PELBEVO_TAG_RIG].[ID] = inserted.[ID]
    WHERE ISNULL([PELBEVO_TAG_RIG].[ID], 0) = 0
END
