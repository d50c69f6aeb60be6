-- Counter of PELBEVO_ATTACHMENT: each new row whose [Id] is empty gets the next number after the highest [Id].
-- The new rows are found in inserted (the table has no primary key) by [Id] and [Categoria], [Chiave]. The highest [Id] is read
-- once per INSERT statement and counted on row by row (SET @Id = [Id] = @Id + 1), so every row of a
-- multi-row INSERT gets its own number;
-- rows inserted with their own [Id] (e.g. copies from a _V table) keep it.
CREATE TRIGGER [dbo].[Contatore_Attachment] ON [dbo].[PELBEVO_ATTACHMENT] AFTER INSERT
AS
BEGIN
    SET NOCOUNT ON
    DECLARE @Id int
    SELECT @Id = ISNULL(MAX([Id]), 0) FROM [dbo].[PELBEVO_ATTACHMENT]
    UPDATE [dbo].[PELBEVO_ATTACHMENT]
    SET @Id = [Id] = @Id + 1
    FROM [dbo].[PELBEVO_ATTACHMENT] JOIN inserted ON ISNULL([PELBEVO_ATTACHMENT].[Id], 0) = ISNULL(inserted.[Id], 0)
        AND [PELBEVO_ATTACHMENT].[Categoria] = inserted.[Categoria]
        AND [PELBEVO_ATTACHMENT].[Chiave] = inserted.[Chiave]
    WHERE ISNULL([PELBEVO_ATTACHMENT].[Id], 0) = 0
END
