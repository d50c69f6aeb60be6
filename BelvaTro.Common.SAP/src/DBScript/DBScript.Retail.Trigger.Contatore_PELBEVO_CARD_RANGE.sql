-- Counter of PELBEVO_CARD_RANGE: each new row whose [DocEntry] is empty gets the next number after the highest [DocEntry].
-- The new rows are found in inserted by its primary key [soaid]. The highest [DocEntry] is read
-- once per INSERT statement and counted on row by row (SET @DocEntry = [DocEntry] = @DocEntry + 1), so every row of a
-- multi-row INSERT gets its own number;
-- rows inserted with their own [DocEntry] (e.g. copies from a _V table) keep it.
CREATE TRIGGER [dbo].[Contatore_PELBEVO_CARD_RANGE] ON [dbo].[PELBEVO_CARD_RANGE] AFTER INSERT
AS
BEGIN
    SET NOCOUNT ON
    DECLARE @DocEntry int
    SELECT @DocEntry = ISNULL(MAX([DocEntry]), 0) FROM [dbo].[PELBEVO_CARD_RANGE]
    UPDATE [dbo].[PELBEVO_CARD_RANGE]
    SET @DocEntry = [DocEntry] = @DocEntry + 1
    FROM [dbo].[PELBEVO_CARD_RANGE] JOIN inserted ON [PELBEVO_CARD_RANGE].[soaid] = inserted.[soaid]
    WHERE ISNULL([PELBEVO_CARD_RANGE].[DocEntry], 0) = 0
END
