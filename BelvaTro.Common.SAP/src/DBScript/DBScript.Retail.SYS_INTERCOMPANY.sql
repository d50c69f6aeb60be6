CREATE TABLE [dbo].[SYS_INTERCOMPANY] (
    [ID] int IDENTITY(1,1) NOT NULL,
    [DBSAP] nvarchar(100) NOT NULL,
    [CardCode] nvarchar(15) NULL,
    [WhsCode] nvarchar(8) NULL,
    [Attivo] nvarchar(1) NULL,
    CONSTRAINT [PK_SYS_INTERCOMPANY] PRIMARY KEY CLUSTERED ([ID] ASC)
)
