-- Counter of PELBEVO_PROMO_RETAIL: each new row whose [ID] is empty gets the highest [ID] + 1.
-- The new rows are found in inserted (the table has no primary key) by [ID]. The highest [ID] is read
-- once per INSERT statement, so rows without their own [ID] are added one per statement;
-- rows inserted with their own [ID] (e.g. copies from a _V table) keep it.
CREATE TRIGGER [dbo].[Contatore_PELBEVO_PROMO_RETAIL] ON [dbo].[PELBEVO_PROMO_RETAIL] AFTER INSERT
AS
BEGIN
    SET NOCOUNT ON
    UPDATE [dbo].[PELBEVO_PROMO_RETAIL]
    SET [ID] = (SELECT ISNULL(MAX([ID]), 0) + 1 FROM [dbo].[PELBEVO_PROMO_RETAIL])
    FROM [dbo].[PELBEVO_PROMO_RETAIL] JOIN inserted ON [PELBEVO_PROMO_RETAIL].[ID] = inserted.[ID]
    WHERE ISNULL([PELBEVO_PROMO_RETAIL].[ID], 0) = 0
END
