CREATE TABLE [dbo].[PELBEVO_AggMagAutoCfg] (
    [WhsCode] nvarchar(8) NOT NULL,
    [Attivo] nvarchar(1) NULL,
    [Orario] nvarchar(5) NULL,
    [UltimaEsecuzione] datetime NULL,
    CONSTRAINT [PK_PELBEVO_AggMagAutoCfg] PRIMARY KEY CLUSTERED ([WhsCode] ASC)
)
