-- Counter of PELBEVO_IMPOSTAACCRIM: each new row whose [DocEntry] is empty gets the next number after the highest [DocEntry].
-- The new rows are found in inserted by its primary key [WhsCode]. The highest [DocEntry] is read
-- once per INSERT statement and counted on row by row (SET @DocEntry = [DocEntry] = @DocEntry + 1), so every row of a
-- multi-row INSERT gets its own number;
-- rows inserted with their own [DocEntry] (e.g. copies from a _V table) keep it.
CREATE TRIGGER [dbo].[Contatore_PELBEVO_IMPOSTAACCRIM] ON [dbo].[PELBEVO_IMPOSTAACCRIM] AFTER INSERT
AS
BEGIN
    SET NOCOUNT ON
    DECLARE @DocEntry int
    SELECT @DocEntry = ISNULL(MAX([DocEntry]), 0) FROM [dbo].[PELBEVO_IMPOSTAACCRIM]
    UPDATE [dbo].[PELBEVO_IMPOSTAACCRIM]
    SET @DocEntry = [DocEntry] = @DocEntry + 1
    FROM [dbo].[PELBEVO_IMPOSTAACCRIM] JOIN inserted ON [PELBEVO_IMPOSTAACCRIM].[WhsCode] = inserted.[WhsCode]
    WHERE ISNULL([PELBEVO_IMPOSTAACCRIM].[DocEntry], 0) = 0
END
