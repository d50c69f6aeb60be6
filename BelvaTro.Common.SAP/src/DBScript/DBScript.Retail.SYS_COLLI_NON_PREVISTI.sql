CREATE TABLE [dbo].[SYS_COLLI_NON_PREVISTI] (
    [ID] int IDENTITY(1,1) NOT NULL,
    [WhsCode] nvarchar(8) NULL,
    [Collo] nvarchar(50) NULL,
    [Data] datetime NULL,
    [Utente] nvarchar(50) NULL,
    [Note] nvarchar(254) NULL,
    CONSTRAINT [PK_SYS_COLLI_NON_PREVISTI] PRIMARY KEY CLUSTERED ([ID] ASC)
)
