-- Counter of PELBEVO_SVEDETT_SCA: each new row whose [ID] is empty gets the next number after the highest [ID].
-- The new rows are found in inserted (the table has no primary key) by [ID]. The highest [ID] is read
-- once per INSERT statement and counted on row by row (SET @ID = [ID] = @ID + 1), so every row of a
-- multi-row INSERT gets its own number;
-- rows inserted with their own [ID] (e.g. copies from a _V table) keep it.
CREATE TRIGGER [dbo].[Contatore_SVEDETT_SCA] ON [dbo].[PELBEVO_SVEDETT_SCA] AFTER INSERT
AS
BEGIN
    SET NOCOUNT ON
    DECLARE @ID int
    SELECT @ID = ISNULL(MAX([ID]), 0) FROM [dbo].[PELBEVO_SVEDETT_SCA]
    UPDATE [dbo].[PELBEVO_SVEDETT_SCA]
    SET @ID = [ID] = @ID + 1
    FROM [dbo].[PELBEVO_SVEDETT_SCA] JOIN inserted ON [PELBEVO_SVEDETT_SCA].[ID] = inserted.[ID]
    WHERE ISNULL([PELBEVO_SVEDETT_SCA].[ID], 0) = 0
END
