CREATE TABLE [dbo].[SYS_DEST_MERCE] (
    [ID] int IDENTITY(1,1) NOT NULL,
    [CardCode] nvarchar(15) NOT NULL,
    [Descrizione] nvarchar(100) NULL,
    [Indirizzo] nvarchar(254) NULL,
    [Cap] nvarchar(20) NULL,
    [Localita] nvarchar(100) NULL,
    [Provincia] nvarchar(2) NULL,
    [Nazione] nvarchar(3) NULL,
    CONSTRAINT [PK_SYS_DEST_MERCE] PRIMARY KEY CLUSTERED ([ID] ASC)
)
