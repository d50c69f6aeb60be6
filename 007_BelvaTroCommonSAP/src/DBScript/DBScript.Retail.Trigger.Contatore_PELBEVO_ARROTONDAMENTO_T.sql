-- Counter of PELBEVO_ARROTONDAMENTO_T: each new row whose [DocEntry] is empty gets the highest [DocEntry] + 1.
-- The new rows are found in inserted by its primary key [Code]. The highest [DocEntry] is read
-- once per INSERT statement, so rows without their own [DocEntry] are added one per statement;
-- rows inserted with their own [DocEntry] (e.g. copies from a _V table) keep it.
CREATE TRIGGER [dbo].[Contatore_PELBEVO_ARROTONDAMENTO_T] ON [dbo].[PELBEVO_ARROTONDAMENTO_T] AFTER INSERT
AS
BEGIN
    SET NOCOUNT ON
    UPDATE [dbo].[PELBEVO_ARROTONDAMENTO_T]
    SET [DocEntry] = (SELECT ISNULL(MAX([DocEntry]), 0) + 1 FROM [dbo].[PELBEVO_ARROTONDAMENTO_T])
    FROM [dbo].[PELBEVO_ARROTONDAMENTO_T] JOIN inserted ON [PELBEVO_ARROTONDAMENTO_T].[Code] = inserted.[Code]
    WHERE ISNULL([PELBEVO_ARROTONDAMENTO_T].[DocEntry], 0) = 0
END
