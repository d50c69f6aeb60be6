CREATE TABLE [dbo].[SYS_CONTI_TIPOLOGIA] (
    [Code] nvarchar(20) NOT NULL,
    [Descrizione] nvarchar(100) NULL,
    [AcctCode] nvarchar(15) NULL,
    CONSTRAINT [PK_SYS_CONTI_TIPOLOGIA] PRIMARY KEY CLUSTERED ([Code] ASC)
)
