-- Counter of PELBEVO_ATTACHCTG: each new row whose [Codice] is empty gets the highest [Codice] + 1.
-- Rows are numbered one at a time, so an insert of several rows gets distinct values;
-- rows inserted with their own [Codice] (e.g. copies from a _V table) keep it.
CREATE TRIGGER [dbo].[Contatore_PELBEVO_ATTACHCTG] ON [dbo].[PELBEVO_ATTACHCTG] AFTER INSERT
AS
BEGIN
    SET NOCOUNT ON
    WHILE EXISTS (SELECT 1 FROM [dbo].[PELBEVO_ATTACHCTG] WHERE ISNULL([Codice], 0) = 0)
        UPDATE TOP (1) [dbo].[PELBEVO_ATTACHCTG]
        SET [Codice] = (SELECT ISNULL(MAX([Codice]), 0) + 1 FROM [dbo].[PELBEVO_ATTACHCTG])
        WHERE ISNULL([Codice], 0) = 0
END
