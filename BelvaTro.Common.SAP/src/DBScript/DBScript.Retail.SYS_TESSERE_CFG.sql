CREATE TABLE [dbo].[SYS_TESSERE_CFG] (
    [Code] nvarchar(20) NOT NULL,
    [Descrizione] nvarchar(100) NULL,
    [Sconto] numeric(19, 6) NULL,
    [Soglia] numeric(19, 6) NULL,
    [Durata] int NULL,
    [Validita] int NULL,
    [DatiObbligatori] nvarchar(1) NULL,
    CONSTRAINT [PK_SYS_TESSERE_CFG] PRIMARY KEY CLUSTERED ([Code] ASC)
)
