-- DocEntry is the counter filled by the Contatore_CARA13 trigger (max + 1), joined on Code.
CREATE TABLE [dbo].[PELBEVO_CARA13] (
    [Code] nvarchar(20) NOT NULL,
    [Name] nvarchar(100) NULL,
    [DocEntry] int NULL,
    CONSTRAINT [PK_PELBEVO_CARA13] PRIMARY KEY CLUSTERED ([Code] ASC)
)
