CREATE TABLE [dbo].[PELBEVO_GIFTCARD_P] (
    [ID] int IDENTITY(1,1) NOT NULL,
    [ID_Mov] int NULL,
    [CODPAG] nvarchar(20) NULL,
    [DATA] datetime NULL,
    [IMPORTO] numeric(19, 6) NULL,
    [MAGAZZINO] nvarchar(8) NULL,
    [NUMCASSA] int NULL,
    [TipoAcconto] nvarchar(1) NULL,
    [TipoVoucher] nvarchar(1) NULL,
    CONSTRAINT [PK_PELBEVO_GIFTCARD_P] PRIMARY KEY CLUSTERED ([ID] ASC)
)
