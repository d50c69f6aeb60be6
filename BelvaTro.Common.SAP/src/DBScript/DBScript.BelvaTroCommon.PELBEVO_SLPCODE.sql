CREATE TABLE [dbo].[PELBEVO_SLPCODE] (
    [Azienda] nvarchar(100) NOT NULL,
    [SlpCode] int NOT NULL,
    [SlpName] nvarchar(155) NULL,
    [Gruppo] nvarchar(20) NULL,
    CONSTRAINT [PK_PELBEVO_SLPCODE] PRIMARY KEY CLUSTERED ([Azienda] ASC, [SlpCode] ASC)
)
