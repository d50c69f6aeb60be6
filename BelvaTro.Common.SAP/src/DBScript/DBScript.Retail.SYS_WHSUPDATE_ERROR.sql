CREATE TABLE [dbo].[SYS_WHSUPDATE_ERROR] (
    [ID] int IDENTITY(1,1) NOT NULL,
    [WhsCode] nvarchar(8) NULL,
    [ItemCode] nvarchar(50) NULL,
    [Data] datetime NULL,
    [Errore] nvarchar(max) NULL,
    CONSTRAINT [PK_SYS_WHSUPDATE_ERROR] PRIMARY KEY CLUSTERED ([ID] ASC)
)
