-- Counter of PELBEVO_IMPOSTAACCRIM: each new row whose [DocEntry] is empty gets the highest [DocEntry] + 1.
-- The new rows are found in inserted by its primary key [WhsCode]. The highest [DocEntry] is read
-- once per INSERT statement, so rows without their own [DocEntry] are added one per statement;
-- rows inserted with their own [DocEntry] (e.g. copies from a _V table) keep it.
CREATE TRIGGER [dbo].[Contatore_PELBEVO_IMPOSTAACCRIM] ON [dbo].[PELBEVO_IMPOSTAACCRIM] AFTER INSERT
AS
BEGIN
    SET NOCOUNT ON
    UPDATE [dbo].[PELBEVO_IMPOSTAACCRIM]
    SET [DocEntry] = (SELECT ISNULL(MAX([DocEntry]), 0) + 1 FROM [dbo].[PELBEVO_IMPOSTAACCRIM])
    FROM [dbo].[PELBEVO_IMPOSTAACCRIM] JOIN inserted ON [PELBEVO_IMPOSTAACCRIM].[WhsCode] = inserted.[WhsCode]
    WHERE ISNULL([PELBEVO_IMPOSTAACCRIM].[DocEntry], 0) = 0
END
