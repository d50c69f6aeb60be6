CREATE TABLE [dbo].[SYS_AZIEINTERCOMP] (
    [id] int IDENTITY(1,1) NOT NULL,
    [DBSAP] nvarchar(100) NOT NULL,
    [Descrizione] nvarchar(100) NULL,
    [CardCode] nvarchar(15) NULL,
    [Attivo] nvarchar(1) NULL,
    CONSTRAINT [PK_SYS_AZIEINTERCOMP] PRIMARY KEY CLUSTERED ([id] ASC)
)
