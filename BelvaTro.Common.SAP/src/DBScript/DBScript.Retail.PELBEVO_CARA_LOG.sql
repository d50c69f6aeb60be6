CREATE TABLE [dbo].[PELBEVO_CARA_LOG] (
    [ID] int IDENTITY(1,1) NOT NULL,
    [Tabella] nvarchar(50) NULL,
    [Code] nvarchar(20) NULL,
    [Operazione] nvarchar(1) NULL,
    [Data] datetime NULL,
    [Utente] nvarchar(50) NULL,
    CONSTRAINT [PK_PELBEVO_CARA_LOG] PRIMARY KEY CLUSTERED ([ID] ASC)
)
