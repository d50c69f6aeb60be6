CREATE TABLE [dbo].[PELBEVO_FIDELITY_MOV] (
    [ID] int IDENTITY(1,1) NOT NULL,
    [NumCard] bigint NOT NULL,
    [ID_LOCALE] int NULL,
    [idScontrino] int NULL,
    [WhsCode] nvarchar(8) NULL,
    [Data] datetime NULL,
    [Punti] numeric(19, 6) NULL,
    [Valore] numeric(19, 6) NULL,
    CONSTRAINT [PK_PELBEVO_FIDELITY_MOV] PRIMARY KEY CLUSTERED ([ID] ASC)
)
