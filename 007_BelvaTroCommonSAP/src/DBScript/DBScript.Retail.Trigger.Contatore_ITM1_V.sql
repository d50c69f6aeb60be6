-- Counter of ITM1_V: each new row whose [ID_TBL] is empty gets the highest [ID_TBL] + 1.
-- Rows are numbered one at a time, so an insert of several rows gets distinct values;
-- rows inserted with their own [ID_TBL] (e.g. copies from a _V table) keep it.
CREATE TRIGGER [dbo].[Contatore_ITM1_V] ON [dbo].[ITM1_V] AFTER INSERT
AS
BEGIN
    SET NOCOUNT ON
    WHILE EXISTS (SELECT 1 FROM [dbo].[ITM1_V] WHERE ISNULL([ID_TBL], 0) = 0)
        UPDATE TOP (1) [dbo].[ITM1_V]
        SET [ID_TBL] = (SELECT ISNULL(MAX([ID_TBL]), 0) + 1 FROM [dbo].[ITM1_V])
        WHERE ISNULL([ID_TBL], 0) = 0
END
