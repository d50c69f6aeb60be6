CREATE TABLE [dbo].[SYS_FIDELITY_CFG] (
    [Code] nvarchar(50) NOT NULL,
    [Descrizione] nvarchar(100) NULL,
    [Valore] nvarchar(254) NULL,
    CONSTRAINT [PK_SYS_FIDELITY_CFG] PRIMARY KEY CLUSTERED ([Code] ASC)
)
