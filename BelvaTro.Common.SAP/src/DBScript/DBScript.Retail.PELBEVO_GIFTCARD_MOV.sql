CREATE TABLE [dbo].[PELBEVO_GIFTCARD_MOV] (
    [ID] int IDENTITY(1,1) NOT NULL,
    [ID_TESTATA] int NOT NULL,
    [DATA] datetime NULL,
    [IMPORTO] numeric(19, 6) NULL,
    [AGGCONT] int NULL,
    [MAGAZZINO] nvarchar(8) NULL,
    [NUMCASSA] int NULL,
    [NOTE] nvarchar(254) NULL,
    [CASSCODE] nvarchar(50) NULL,
    [CASSNAME] nvarchar(100) NULL,
    [TIPOUTILIZZO] nvarchar(20) NULL,
    [UID_UTILIZZO] nvarchar(50) NULL,
    [UID] nvarchar(50) NULL,
    [ULTERIOREABBUONO] numeric(19, 6) NULL,
    CONSTRAINT [PK_PELBEVO_GIFTCARD_MOV] PRIMARY KEY CLUSTERED ([ID] ASC)
)
