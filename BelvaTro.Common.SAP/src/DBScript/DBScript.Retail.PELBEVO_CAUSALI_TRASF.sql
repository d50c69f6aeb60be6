CREATE TABLE [dbo].[PELBEVO_CAUSALI_TRASF] (
    [Code] nvarchar(20) NOT NULL,
    [Descrizione] nvarchar(100) NULL,
    [Attivo] nvarchar(1) NULL,
    CONSTRAINT [PK_PELBEVO_CAUSALI_TRASF] PRIMARY KEY CLUSTERED ([Code] ASC)
)
