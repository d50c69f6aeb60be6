-- Counter of PELBEVO_SERV_BP: each new row whose [ID] is empty gets the highest [ID] + 1.
-- Rows are numbered one at a time, so an insert of several rows gets distinct values;
-- rows inserted with their own [ID] (e.g. copies from a _V table) keep it.
CREATE TRIGGER [dbo].[Contatore_PELBEVO_SERV_BP] ON [dbo].[PELBEVO_SERV_BP] AFTER INSERT
AS
BEGIN
    SET NOCOUNT ON
    WHILE EXISTS (SELECT 1 FROM [dbo].[PELBEVO_SERV_BP] WHERE ISNULL([ID], 0) = 0)
        UPDATE TOP (1) [dbo].[PELBEVO_SERV_BP]
        SET [ID] = (SELECT ISNULL(MAX([ID]), 0) + 1 FROM [dbo].[PELBEVO_SERV_BP])
        WHERE ISNULL([ID], 0) = 0
END
