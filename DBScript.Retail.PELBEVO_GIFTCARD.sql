CREATE TABLE [dbo].[PELBEVO_GIFTCARD] (
    [ID] int IDENTITY(1,1) NOT NULL,
    [Codice] nvarchar(50) NOT NULL,
    [Tipo] nvarchar(20) NULL,
    [Valore] numeric(19, 6) NULL,
    [DataEmissione] datetime NULL,
    [DataScadenza] datetime NULL,
    [WhsCode] nvarchar(8) NULL,
    [Stato] nvarchar(1) NULL,
    CONSTRAINT [PK_PELBEVO_GIFTCARD] PRIMARY KEY CLUSTERED ([ID] ASC)
)
