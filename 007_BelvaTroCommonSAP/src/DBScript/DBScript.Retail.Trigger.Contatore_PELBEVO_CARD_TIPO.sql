-- Counter of PELBEVO_CARD_TIPO: each new row whose [DocEntry] is empty gets the highest [DocEntry] + 1.
-- Rows are numbered one at a time, so an insert of several rows gets distinct values;
-- rows inserted with their own [DocEntry] (e.g. copies from a _V table) keep it.
CREATE TRIGGER [dbo].[Contatore_PELBEVO_CARD_TIPO] ON [dbo].[PELBEVO_CARD_TIPO] AFTER INSERT
AS
BEGIN
    SET NOCOUNT ON
    WHILE EXISTS (SELECT 1 FROM [dbo].[PELBEVO_CARD_TIPO] WHERE ISNULL([DocEntry], 0) = 0)
        UPDATE TOP (1) [dbo].[PELBEVO_CARD_TIPO]
        SET [DocEntry] = (SELECT ISNULL(MAX([DocEntry]), 0) + 1 FROM [dbo].[PELBEVO_CARD_TIPO])
        WHERE ISNULL([DocEntry], 0) = 0
END
