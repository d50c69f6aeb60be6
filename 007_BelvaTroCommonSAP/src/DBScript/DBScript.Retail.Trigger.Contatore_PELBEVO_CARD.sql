-- Counter of PELBEVO_CARD: each new row whose [DocEntry] is empty gets the highest [DocEntry] + 1.
-- The new rows are found in inserted by its primary key [numCard]. The highest [DocEntry] is read
-- once per INSERT statement, so rows without their own [DocEntry] are added one per statement;
-- rows inserted with their own [DocEntry] (e.g. copies from a _V table) keep it.
CREATE TRIGGER [dbo].[Contatore_PELBEVO_CARD] ON [dbo].[PELBEVO_CARD] AFTER INSERT
AS
BEGIN
    SET NOCOUNT ON
    UPDATE [dbo].[PELBEVO_CARD]
    SET [DocEntry] = (SELECT ISNULL(MAX([DocEntry]), 0) + 1 FROM [dbo].[PELBEVO_CARD])
    FROM [dbo].[PELBEVO_CARD] JOIN inserted ON [PELBEVO_CARD].[numCard] = inserted.[numCard]
    WHERE ISNULL([PELBEVO_CARD].[DocEntry], 0) = 0
END
