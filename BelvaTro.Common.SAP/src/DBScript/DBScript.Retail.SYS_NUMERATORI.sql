-- DocEntry is the counter filled by the Contatore_SYS_NUMERATORI trigger (max + 1), joined on Code.
CREATE TABLE [dbo].[SYS_NUMERATORI] (
    [Code] nvarchar(20) NOT NULL,
    [Descrizione] nvarchar(100) NULL,
    [Prefisso] nvarchar(20) NULL,
    [UltimoNumero] int NULL,
    [DocEntry] int NULL,
    CONSTRAINT [PK_SYS_NUMERATORI] PRIMARY KEY CLUSTERED ([Code] ASC)
)
