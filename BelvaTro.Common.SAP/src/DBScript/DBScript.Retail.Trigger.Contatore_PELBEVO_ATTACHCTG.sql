-- Counter of PELBEVO_ATTACHCTG: each new row whose [Codice] is empty gets the next number after the highest [Codice].
-- The new rows are found in inserted by its primary key [Categoria]. The highest [Codice] is read
-- once per INSERT statement and counted on row by row (SET @Codice = [Codice] = @Codice + 1), so every row of a
-- multi-row INSERT gets its own number;
-- rows inserted with their own [Codice] (e.g. copies from a _V table) keep it.
CREATE TRIGGER [dbo].[Contatore_PELBEVO_ATTACHCTG] ON [dbo].[PELBEVO_ATTACHCTG] AFTER INSERT
AS
BEGIN
    SET NOCOUNT ON
    DECLARE @Codice int
    SELECT @Codice = ISNULL(MAX([Codice]), 0) FROM [dbo].[PELBEVO_ATTACHCTG]
    UPDATE [dbo].[PELBEVO_ATTACHCTG]
    SET @Codice = [Codice] = @Codice + 1
    FROM [dbo].[PELBEVO_ATTACHCTG] JOIN inserted ON [PELBEVO_ATTACHCTG].[Categoria] = inserted.[Categoria]
    WHERE ISNULL([PELBEVO_ATTACHCTG].[Codice], 0) = 0
END
