-- DocEntry is the counter filled by the Contatore_PELBEVO_ARROTONDAMENTO_T trigger (max + 1), joined on Code.
CREATE TABLE [dbo].[PELBEVO_ARROTONDAMENTO_T] (
    [Code] nvarchar(20) NOT NULL,
    [Descrizione] nvarchar(100) NULL,
    [DocEntry] int NULL,
    CONSTRAINT [PK_PELBEVO_ARROTONDAMENTO_T] PRIMARY KEY CLUSTERED ([Code] ASC)
)
