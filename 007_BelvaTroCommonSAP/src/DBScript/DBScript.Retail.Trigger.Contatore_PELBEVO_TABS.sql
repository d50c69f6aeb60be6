-- Counter of PELBEVO_TABS: each new row whose [ID] is empty gets the highest [ID] + 1.
-- Rows are numbered one at a time, so an insert of several rows gets distinct values;
-- rows inserted with their own [ID] (e.g. copies from a _V table) keep it.
CREATE TRIGGER [dbo].[Contatore_PELBEVO_TABS] ON [dbo].[PELBEVO_TABS] AFTER INSERT
AS
BEGIN
    SET NOCOUNT ON
    WHILE EXISTS (SELECT 1 FROM [dbo].[PELBEVO_TABS] WHERE ISNULL([ID], 0) = 0)
        UPDATE TOP (1) [dbo].[PELBEVO_TABS]
        SET [ID] = (SELECT ISNULL(MAX([ID]), 0) + 1 FROM [dbo].[PELBEVO_TABS])
        WHERE ISNULL([ID], 0) = 0
END
