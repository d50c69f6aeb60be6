-- DocEntry is the counter filled by the Contatore_CARA01 trigger (max + 1), joined on Code.
CREATE TABLE [dbo].[PELBEVO_CARA01] (
    [Code] nvarchar(20) NOT NULL,
    [Name] nvarchar(100) NULL,
    [DocEntry] int NULL,
    CONSTRAINT [PK_PELBEVO_CARA01] PRIMARY KEY CLUSTERED ([Code] ASC)
)
