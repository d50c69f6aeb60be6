CREATE TABLE [dbo].[SYS_ELABORA_COSTI] (
    [ID] int IDENTITY(1,1) NOT NULL,
    [DataElaborazione] datetime NULL,
    [DataDa] datetime NULL,
    [DataA] datetime NULL,
    [Stato] nvarchar(1) NULL,
    [Utente] nvarchar(50) NULL,
    [Errore] nvarchar(max) NULL,
    CONSTRAINT [PK_SYS_ELABORA_COSTI] PRIMARY KEY CLUSTERED ([ID] ASC)
)
