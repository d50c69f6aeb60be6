-- Counter of PELBEVO_CONDPAG: each new row whose [DocEntry] is empty gets the highest [DocEntry] + 1.
-- The new rows are found in inserted by its primary key [CODPAG]. The highest [DocEntry] is read
-- once per INSERT statement, so rows without their own [DocEntry] are added one per statement;
-- rows inserted with their own [DocEntry] (e.g. copies from a _V table) keep it.
CREATE TRIGGER [dbo].[Contatore_PELBEVO_CONDPAG] ON [dbo].[PELBEVO_CONDPAG] AFTER INSERT
AS
BEGIN
    SET NOCOUNT ON
    UPDATE [dbo].[PELBEVO_CONDPAG]
    SET [DocEntry] = (SELECT ISNULL(MAX([DocEntry]), 0) + 1 FROM [dbo].[PELBEVO_CONDPAG])
    FROM [dbo].[PELBEVO_CONDPAG] JOIN inserted ON [PELBEVO_CONDPAG].[CODPAG] = inserted.[CODPAG]
    WHERE ISNULL([PELBEVO_CONDPAG].[DocEntry], 0) = 0
END
