-- Counter of PELBEVO_CONDPAG: each new row whose [DocEntry] is empty gets the next number after the highest [DocEntry].
-- The new rows are found in inserted by its primary key [CODPAG]. The highest [DocEntry] is read
-- once per INSERT statement and counted on row by row (SET @DocEntry = [DocEntry] = @DocEntry + 1), so every row of a
-- multi-row INSERT gets its own number;
-- rows inserted with their own [DocEntry] (e.g. copies from a _V table) keep it.
CREATE TRIGGER [dbo].[Contatore_PELBEVO_CONDPAG] ON [dbo].[PELBEVO_CONDPAG] AFTER INSERT
AS
BEGIN
    SET NOCOUNT ON
    DECLARE @DocEntry int
    SELECT @DocEntry = ISNULL(MAX([DocEntry]), 0) FROM [dbo].[PELBEVO_CONDPAG]
    UPDATE [dbo].[PELBEVO_CONDPAG]
    SET @DocEntry = [DocEntry] = @DocEntry + 1
    FROM [dbo].[PELBEVO_CONDPAG] JOIN inserted ON [PELBEVO_CONDPAG].[CODPAG] = inserted.[CODPAG]
    WHERE ISNULL([PELBEVO_CONDPAG].[DocEntry], 0) = 0
END
