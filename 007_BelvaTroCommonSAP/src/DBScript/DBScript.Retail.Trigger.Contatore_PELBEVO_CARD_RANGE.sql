-- Counter of PELBEVO_CARD_RANGE: each new row whose [DocEntry] is empty gets the highest [DocEntry] + 1.
-- The new rows are found in inserted by its primary key [soaid]. The highest [DocEntry] is read
-- once per INSERT statement, so rows without their own [DocEntry] are added one per statement;
-- rows inserted with their own [DocEntry] (e.g. copies from a _V table) keep it.
CREATE TRIGGER [dbo].[Contatore_PELBEVO_CARD_RANGE] ON [dbo].[PELBEVO_CARD_RANGE] AFTER INSERT
AS
BEGIN
    SET NOCOUNT ON
    UPDATE [dbo].[PELBEVO_CARD_RANGE]
    SET [DocEntry] = (SELECT ISNULL(MAX([DocEntry]), 0) + 1 FROM [dbo].[PELBEVO_CARD_RANGE])
    FROM [dbo].[PELBEVO_CARD_RANGE] JOIN inserted ON [PELBEVO_CARD_RANGE].[soaid] = inserted.[soaid]
    WHERE ISNULL([PELBEVO_CARD_RANGE].[DocEntry], 0) = 0
END
