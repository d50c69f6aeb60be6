-- DocEntry is the counter filled by the Contatore_CARDMIS05 trigger (max + 1), joined on Code.
CREATE TABLE [dbo].[PELBEVO_CARDMIS05] (
    [Code] nvarchar(20) NOT NULL,
    [Name] nvarchar(100) NULL,
    [DocEntry] int NULL,
    CONSTRAINT [PK_PELBEVO_CARDMIS05] PRIMARY KEY CLUSTERED ([Code] ASC)
)
