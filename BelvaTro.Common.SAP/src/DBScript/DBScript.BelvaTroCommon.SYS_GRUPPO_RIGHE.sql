INSERT INTO [dbo].[SYS_GRUPPO] ([Code], [Descrizione])
SELECT N'DEFAULT', N'Gruppo predefinito'
WHERE NOT EXISTS (SELECT 1 FROM [dbo].[SYS_GRUPPO] WHERE [Code] = N'DEFAULT')
