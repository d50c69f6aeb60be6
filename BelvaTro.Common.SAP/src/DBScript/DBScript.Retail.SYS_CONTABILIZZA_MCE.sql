CREATE TABLE [dbo].[SYS_CONTABILIZZA_MCE] (
    [ID] int IDENTITY(1,1) NOT NULL,
    [WhsCode] nvarchar(8) NOT NULL,
    [NumCassa] int NULL,
    [Data] datetime NULL,
    [Stato] nvarchar(1) NULL,
    [DataElaborazione] datetime NULL,
    [Errore] nvarchar(max) NULL,
    CONSTRAINT [PK_SYS_CONTABILIZZA_MCE] PRIMARY KEY CLUSTERED ([ID] ASC)
)
