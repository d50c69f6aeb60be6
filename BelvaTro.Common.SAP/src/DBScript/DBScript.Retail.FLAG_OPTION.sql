CREATE TABLE [dbo].[FLAG_OPTION] (
    [Code] nvarchar(50) NOT NULL,
    [Descrizione] nvarchar(100) NULL,
    [Valore] nvarchar(1) NULL,
    CONSTRAINT [PK_FLAG_OPTION] PRIMARY KEY CLUSTERED ([Code] ASC)
)
