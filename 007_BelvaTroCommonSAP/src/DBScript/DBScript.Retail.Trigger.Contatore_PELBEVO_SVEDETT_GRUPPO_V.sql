-- Counter of PELBEVO_SVEDETT_GRUPPO_V: each new row whose [ID] is empty gets the highest [ID] + 1.
-- The highest ID is taken over PELBEVO_SVEDETT_GRUPPO and its pending variations PELBEVO_SVEDETT_GRUPPO_V, because a confirmed
-- variation replaces the PELBEVO_SVEDETT_GRUPPO row with the same ID. The new rows are found in inserted
-- (the table has no primary key) by [ID]. The highest ID is read once per INSERT statement, so rows without
-- their own ID are added one per statement; rows inserted with their own ID keep it.
CREATE TRIGGER [dbo].[Contatore_PELBEVO_SVEDETT_GRUPPO_V] ON [dbo].[PELBEVO_SVEDETT_GRUPPO_V] AFTER INSERT
AS
BEGIN
    SET NOCOUNT ON
    UPDATE [dbo].[PELBEVO_SVEDETT_GRUPPO_V]
    SET [ID] = (SELECT ISNULL(MAX(m.[ID]), 0) + 1
                 FROM (SELECT [ID] FROM [dbo].[PELBEVO_SVEDETT_GRUPPO] UNION ALL SELECT [ID] FROM [dbo].[PELBEVO_SVEDETT_GRUPPO_V]) m)
    FROM [dbo].[PELBEVO_SVEDETT_GRUPPO_V] JOIN inserted ON [PELBEVO_SVEDETT_GRUPPO_V].[ID] = inserted.[ID]
    WHERE ISNULL([PELBEVO_SVEDETT_GRUPPO_V].[ID], 0) = 0
END
