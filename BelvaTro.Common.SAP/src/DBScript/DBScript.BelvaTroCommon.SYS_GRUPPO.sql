CREATE TABLE [dbo].[SYS_GRUPPO] (
    [Code] nvarchar(20) NOT NULL,
    [Descrizione] nvarchar(100) NULL,
    CONSTRAINT [PK_SYS_GRUPPO] PRIMARY KEY CLUSTERED ([Code] ASC)
)
