-- Counter of PELBEVO_SVEDETT_R_V: each new row whose [ID] is empty gets the next number after the highest [ID].
-- The highest ID is taken over PELBEVO_SVEDETT_R and its pending variations PELBEVO_SVEDETT_R_V, because a confirmed
-- variation replaces the PELBEVO_SVEDETT_R row with the same ID. The new rows are found in inserted
-- (the table has no primary key) by [ID]. The highest ID is read once per INSERT statement and counted on row by row
-- (SET @ID = [ID] = @ID + 1), so every row of a multi-row INSERT gets its own number; rows inserted with their own ID keep it.
CREATE TRIGGER [dbo].[Contatore_SVEDETT_R_V] ON [dbo].[PELBEVO_SVEDETT_R_V] AFTER INSERT
AS
BEGIN
    SET NOCOUNT ON
    DECLARE @ID int
    SELECT @ID = ISNULL(MAX(m.[ID]), 0)
    FROM (SELECT [ID] FROM [dbo].[PELBEVO_SVEDETT_R] UNION ALL SELECT [ID] FROM [dbo].[PELBEVO_SVEDETT_R_V]) m
    UPDATE [dbo].[PELBEVO_SVEDETT_R_V]
    SET @ID = [ID] = @ID + 1
    FROM [dbo].[PELBEVO_SVEDETT_R_V] JOIN inserted ON ISNULL([PELBEVO_SVEDETT_R_V].[ID], 0) = ISNULL(inserted.[ID], 0)
    WHERE ISNULL([PELBEVO_SVEDETT_R_V].[ID], 0) = 0
END
