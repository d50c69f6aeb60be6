-- Counter of PELBEVO_CARDMIS07: each new row whose [DocEntry] is empty gets the next number after the highest [DocEntry].
-- The new rows are found in inserted by its primary key [Code]. The highest [DocEntry] is read
-- once per INSERT statement and counted on row by row (SET @DocEntry = [DocEntry] = @DocEntry + 1), so every row of a
-- multi-row INSERT gets its own number;
-- rows inserted with their own [DocEntry] (e.g. copies from a _V table) keep it.
CREATE TRIGGER [dbo].[Contatore_CARDMIS07] ON [dbo].[PELBEVO_CARDMIS07] AFTER INSERT
AS
BEGIN
    SET NOCOUNT ON
    DECLARE @DocEntry int
    SELECT @DocEntry = ISNULL(MAX([DocEntry]), 0) FROM [dbo].[PELBEVO_CARDMIS07]
    UPDATE [dbo].[PELBEVO_CARDMIS07]
    SET @DocEntry = [DocEntry] = @DocEntry + 1
    FROM [dbo].[PELBEVO_CARDMIS07] JOIN inserted ON [PELBEVO_CARDMIS07].[Code] = inserted.[Code]
    WHERE ISNULL([PELBEVO_CARDMIS07].[DocEntry], 0) = 0
END
