-- Codice is the counter filled by the Contatore_PELBEVO_ATTACHCTG trigger (max + 1), joined on Categoria.
CREATE TABLE [dbo].[PELBEVO_ATTACHCTG] (
    [Categoria] nvarchar(100) NOT NULL,
    [Codice] int NULL,
    [CopiaDa] nvarchar(100) NULL,
    [formato] nvarchar(20) NULL,
    [TipoChiave] nvarchar(20) NULL,
    CONSTRAINT [PK_PELBEVO_ATTACHCTG] PRIMARY KEY CLUSTERED ([Categoria] ASC)
)
