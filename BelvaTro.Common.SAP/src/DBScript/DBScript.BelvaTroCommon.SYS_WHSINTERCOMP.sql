CREATE TABLE [dbo].[SYS_WHSINTERCOMP] (
    [id] int IDENTITY(1,1) NOT NULL,
    [DBSAP] nvarchar(100) NOT NULL,
    [WhsCode] nvarchar(8) NOT NULL,
    [Descrizione] nvarchar(100) NULL,
    CONSTRAINT [PK_SYS_WHSINTERCOMP] PRIMARY KEY CLUSTERED ([id] ASC)
)
