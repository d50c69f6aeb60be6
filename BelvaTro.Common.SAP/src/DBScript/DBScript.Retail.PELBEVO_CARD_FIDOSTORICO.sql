CREATE TABLE [dbo].[PELBEVO_CARD_FIDOSTORICO] (
    [ID] int IDENTITY(1,1) NOT NULL,
    [NumCard] bigint NOT NULL,
    [Data] datetime NULL,
    [FidoPrecedente] numeric(19, 6) NULL,
    [Fido] numeric(19, 6) NULL,
    [CassCode] nvarchar(50) NULL,
    [CassName] nvarchar(100) NULL,
    CONSTRAINT [PK_PELBEVO_CARD_FIDOSTORICO] PRIMARY KEY CLUSTERED ([ID] ASC)
)
