CREATE TABLE [dbo].[PELBEVO_GIFTCARD_TIPO] (
    [Code] nvarchar(20) NOT NULL,
    [Descrizione] nvarchar(100) NULL,
    [Importo] numeric(19, 6) NULL,
    [GiorniValidita] int NULL,
    [WhsCode] nvarchar(8) NULL,
    [TipoVoucher] nvarchar(1) NULL,
    [TipoAcconto] nvarchar(1) NULL,
    [SpendibileUnicaSoluzione] nvarchar(1) NULL,
    CONSTRAINT [PK_PELBEVO_GIFTCARD_TIPO] PRIMARY KEY CLUSTERED ([Code] ASC)
)
