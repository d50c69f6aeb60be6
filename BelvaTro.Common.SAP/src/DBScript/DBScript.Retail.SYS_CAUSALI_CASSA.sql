-- DocEntry is the counter filled by the Contatore_SYS_CAUSALI_CASSA trigger (max + 1), joined on Codice.
CREATE TABLE [dbo].[SYS_CAUSALI_CASSA] (
    [Codice] nvarchar(20) NOT NULL,
    [Descrizione] nvarchar(100) NULL,
    [Tipo] nvarchar(1) NULL,
    [Attivo] nvarchar(1) NULL,
    [DocEntry] int NULL,
    CONSTRAINT [PK_SYS_CAUSALI_CASSA] PRIMARY KEY CLUSTERED ([Codice] ASC)
)
