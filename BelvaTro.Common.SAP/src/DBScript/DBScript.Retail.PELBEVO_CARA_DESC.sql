-- DocEntry is the counter filled by the Contatore_CARA_DESC trigger (max + 1), joined on CaraCode.
CREATE TABLE [dbo].[PELBEVO_CARA_DESC] (
    [CaraCode] nvarchar(20) NOT NULL,
    [CaraName] nvarchar(100) NULL,
    [Ordine] int NULL,
    [Active] nvarchar(1) NULL,
    [DocEntry] int NULL,
    CONSTRAINT [PK_PELBEVO_CARA_DESC] PRIMARY KEY CLUSTERED ([CaraCode] ASC)
)
