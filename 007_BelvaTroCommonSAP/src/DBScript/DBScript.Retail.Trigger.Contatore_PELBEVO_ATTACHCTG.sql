-- Counter of PELBEVO_ATTACHCTG: each new row whose [Codice] is empty gets the highest [Codice] + 1.
-- The new rows are found in inserted by its primary key [Categoria]. The highest [Codice] is read
-- once per INSERT statement, so rows without their own [Codice] are added one per statement;
-- rows inserted with their own [Codice] (e.g. copies from a _V table) keep it.
CREATE TRIGGER [dbo].[Contatore_PELBEVO_ATTACHCTG] ON [dbo].[PELBEVO_ATTACHCTG] AFTER INSERT
AS
BEGIN
    SET NOCOUNT ON
    UPDATE [dbo].[PELBEVO_ATTACHCTG]
    SET [Codice] = (SELECT ISNULL(MAX([Codice]), 0) + 1 FROM [dbo].[PELBEVO_ATTACHCTG])
    FROM [dbo].[PELBEVO_ATTACHCTG] JOIN inserted ON [PELBEVO_ATTACHCTG].[Categoria] = inserted.[Categoria]
    WHERE ISNULL([PELBEVO_ATTACHCTG].[Codice], 0) = 0
END
