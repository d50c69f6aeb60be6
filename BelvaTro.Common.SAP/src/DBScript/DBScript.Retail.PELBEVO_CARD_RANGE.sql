-- DocEntry is the counter filled by the Contatore_PELBEVO_CARD_RANGE trigger (max + 1), joined on soaid.
CREATE TABLE [dbo].[PELBEVO_CARD_RANGE] (
    [soaid] int NOT NULL,
    [codefrom] bigint NULL,
    [codeto] bigint NULL,
    [DocEntry] int NULL,
    CONSTRAINT [PK_PELBEVO_CARD_RANGE] PRIMARY KEY CLUSTERED ([soaid] ASC)
)
