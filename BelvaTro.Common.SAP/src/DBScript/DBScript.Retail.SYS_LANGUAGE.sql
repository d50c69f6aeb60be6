CREATE TABLE [dbo].[SYS_LANGUAGE] (
    [Code] nvarchar(10) NOT NULL,
    [Descrizione] nvarchar(100) NULL,
    CONSTRAINT [PK_SYS_LANGUAGE] PRIMARY KEY CLUSTERED ([Code] ASC)
)
