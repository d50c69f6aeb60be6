-- DocEntry is the counter filled by the Contatore_PELBEVO_CARD_TIPO trigger (max + 1), joined on CODICE.
CREATE TABLE [dbo].[PELBEVO_CARD_TIPO] (
    [CODICE] nvarchar(20) NOT NULL,
    [nome] nvarchar(100) NULL,
    [note] nvarchar(254) NULL,
    [datin] datetime NULL,
    [datfn] datetime NULL,
    [sco1riga] numeric(19, 6) NULL,
    [sco2riga] numeric(19, 6) NULL,
    [scotot1] numeric(19, 6) NULL,
    [scotot2] numeric(19, 6) NULL,
    [stato] nvarchar(1) NULL,
    [ListPrezzi] int NULL,
    [FIDO] numeric(19, 6) NULL,
    [DocEntry] int NULL,
    CONSTRAINT [PK_PELBEVO_CARD_TIPO] PRIMARY KEY CLUSTERED ([CODICE] ASC)
)
