-- Counter of PELBEVO_CARD_TIPO: each new row whose [DocEntry] is empty gets the next number after the highest [DocEntry].
-- The new rows are found in inserted by its primary key [CODICE]. The highest [DocEntry] is read
-- once per INSERT statement and counted on row by row (SET @DocEntry = [DocEntry] = @DocEntry + 1), so every row of a
-- multi-row INSERT gets its own number;
-- rows inserted with their own [DocEntry] (e.g. copies from a _V table) keep it.
CREATE TRIGGER [dbo].[Contatore_PELBEVO_CARD_TIPO] ON [dbo].[PELBEVO_CARD_TIPO] AFTER INSERT
AS
BEGIN
    SET NOCOUNT ON
    DECLARE @DocEntry int
    SELECT @DocEntry = ISNULL(MAX([DocEntry]), 0) FROM [dbo].[PELBEVO_CARD_TIPO]
    UPDATE [dbo].[PELBEVO_CARD_TIPO]
    SET @DocEntry = [DocEntry] = @DocEntry + 1
    FROM [dbo].[PELBEVO_CARD_TIPO] JOIN inserted ON [PELBEVO_CARD_TIPO].[CODICE] = inserted.[CODICE]
    WHERE ISNULL([PELBEVO_CARD_TIPO].[DocEntry], 0) = 0
END
