-- Counter of PELBEVO_ATTACHMENT: each new row whose [Id] is empty gets the highest [Id] + 1.
-- Rows are numbered one at a time, so an insert of several rows gets distinct values;
-- rows inserted with their own [Id] (e.g. copies from a _V table) keep it.
CREATE TRIGGER [dbo].[Contatore_Attachment] ON [dbo].[PELBEVO_ATTACHMENT] AFTER INSERT
AS
BEGIN
    SET NOCOUNT ON
    WHILE EXISTS (SELECT 1 FROM [dbo].[PELBEVO_ATTACHMENT] WHERE ISNULL([Id], 0) = 0)
        UPDATE TOP (1) [dbo].[PELBEVO_ATTACHMENT]
        SET [Id] = (SELECT ISNULL(MAX([Id]), 0) + 1 FROM [dbo].[PELBEVO_ATTACHMENT])
        WHERE ISNULL([Id], 0) = 0
END
