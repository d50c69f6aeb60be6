CREATE TABLE [dbo].[PELBEVO_ARROTONDAMENTO_R] (
    [Code] nvarchar(20) NOT NULL,
    [Riga] int NOT NULL,
    [PrezzoDa] numeric(19, 6) NULL,
    [PrezzoA] numeric(19, 6) NULL,
    [Arrotondamento] numeric(19, 6) NULL,
    CONSTRAINT [PK_PELBEVO_ARROTONDAMENTO_R] PRIMARY KEY CLUSTERED ([Code] ASC, [Riga] ASC)
)
