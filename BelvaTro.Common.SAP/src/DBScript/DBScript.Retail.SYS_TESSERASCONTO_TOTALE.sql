CREATE TABLE [dbo].[SYS_TESSERASCONTO_TOTALE] (
    [NumCard] bigint NOT NULL,
    [TesseraSconto] nvarchar(50) NULL,
    [Totale] numeric(19, 6) NULL,
    [DataAggiornamento] datetime NULL,
    CONSTRAINT [PK_SYS_TESSERASCONTO_TOTALE] PRIMARY KEY CLUSTERED ([NumCard] ASC)
)
