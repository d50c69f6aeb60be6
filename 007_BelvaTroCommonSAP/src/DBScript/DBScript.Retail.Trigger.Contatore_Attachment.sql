-- Counter of PELBEVO_ATTACHMENT: each new row whose [Id] is empty gets the highest [Id] + 1.
-- The new rows are found in inserted (the table has no primary key) by [Id] and [Categoria], [Chiave]. The highest [Id] is read
-- once per INSERT statement, so rows without their own [Id] are added one per statement;
-- rows inserted with their own [Id] (e.g. copies from a _V table) keep it.
CREATE TRIGGER [dbo].[Contatore_Attachment] ON [dbo].[PELBEVO_ATTACHMENT] AFTER INSERT
AS
BEGIN
    SET NOCOUNT ON
    UPDATE [dbo].[PELBEVO_ATTACHMENT]
    SET [Id] = (SELECT ISNULL(MAX([Id]), 0) + 1 FROM [dbo].[PELBEVO_ATTACHMENT])
    FROM [dbo].[PELBEVO_ATTACHMENT] JOIN inserted ON ISNULL([PELBEVO_ATTACHMENT].[Id], 0) = ISNULL(inserted.[Id], 0)
        AND [PELBEVO_ATTACHMENT].[Categoria] = inserted.[Categoria]
        AND [PELBEVO_ATTACHMENT].[Chiave] = inserted.[Chiave]
    WHERE ISNULL([PELBEVO_ATTACHMENT].[Id], 0) = 0
END
