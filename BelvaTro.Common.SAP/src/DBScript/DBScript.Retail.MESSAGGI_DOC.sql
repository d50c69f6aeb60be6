CREATE TABLE [dbo].[MESSAGGI_DOC] (
    [ID] int IDENTITY(1,1) NOT NULL,
    [Tipo] nvarchar(20) NULL,
    [Messaggio] nvarchar(254) NULL,
    [DataDa] datetime NULL,
    [DataA] datetime NULL,
    [Attivo] nvarchar(1) NULL,
    CONSTRAINT [PK_MESSAGGI_DOC] PRIMARY KEY CLUSTERED ([ID] ASC)
)
