CREATE TABLE [dbo].[PELBEVO_GRUPPO] (
    [Code] nvarchar(20) NOT NULL,
    [Descrizione] nvarchar(100) NULL,
    CONSTRAINT [PK_PELBEVO_GRUPPO] PRIMARY KEY CLUSTERED ([Code] ASC)
)
