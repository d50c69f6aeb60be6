-- Counter of PELBEVO_CARD_TIPO: each new row whose [DocEntry] is empty gets the highest [DocEntry] + 1.
-- The new rows are found in inserted by its primary key [CODICE]. The highest [DocEntry] is read
-- once per INSERT statement, so rows without their own [DocEntry] are added one per statement;
-- rows inserted with their own [DocEntry] (e.g. copies from a _V table) keep it.
CREATE TRIGGER [dbo].[Contatore_PELBEVO_CARD_TIPO] ON [dbo].[PELBEVO_CARD_TIPO] AFTER INSERT
AS
BEGIN
    SET NOCOUNT ON
    UPDATE [dbo].[PELBEVO_CARD_TIPO]
    SET [DocEntry] = (SELECT ISNULL(MAX([DocEntry]), 0) + 1 FROM [dbo].[PELBEVO_CARD_TIPO])
    FROM [dbo].[PELBEVO_CARD_TIPO] JOIN inserted ON [PELBEVO_CARD_TIPO].[CODICE] = inserted.[CODICE]
    WHERE ISNULL([PELBEVO_CARD_TIPO].[DocEntry], 0) = 0
END
