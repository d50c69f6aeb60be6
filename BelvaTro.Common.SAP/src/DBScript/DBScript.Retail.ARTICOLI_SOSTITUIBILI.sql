CREATE TABLE [dbo].[ARTICOLI_SOSTITUIBILI] (
    [ID] int IDENTITY(1,1) NOT NULL,
    [ItemCode] nvarchar(50) NOT NULL,
    [Descrizione] nvarchar(100) NULL,
    [Attivo] nvarchar(1) NULL,
    CONSTRAINT [PK_ARTICOLI_SOSTITUIBILI] PRIMARY KEY CLUSTERED ([ID] ASC)
)
