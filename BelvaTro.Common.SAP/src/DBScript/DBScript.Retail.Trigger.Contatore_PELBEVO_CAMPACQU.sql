-- Counter of PELBEVO_CAMPACQU: each new row whose [ID] is empty gets the next number after the highest [ID].
-- The new rows are found in inserted by its primary key [CODE]. The highest [ID] is read
-- once per INSERT statement and counted on row by row (SET @ID = [ID] = @ID + 1), so every row of a
-- multi-row INSERT gets its own number;
-- rows inserted with their own [ID] (e.g. copies from a _V table) keep it.
CREATE TRIGGER [dbo].[Contatore_PELBEVO_CAMPACQU] ON [dbo].[PELBEVO_CAMPACQU] AFTER INSERT
AS
BEGIN
    SET NOCOUNT ON
    DECLARE @ID int
    SELECT @ID = ISNULL(MAX([ID]), 0) FROM [dbo].[PELBEVO_CAMPACQU]
    UPDATE [dbo].[PELBEVO_CAMPACQU]
    SET @ID = [ID] = @ID + 1
    FROM [dbo].[PELBEVO_CAMPACQU] JOIN inserted ON [PELBEVO_CAMPACQU].[CODE] = inserted.[CODE]
    WHERE ISNULL([PELBEVO_CAMPACQU].[ID], 0) = 0
END
