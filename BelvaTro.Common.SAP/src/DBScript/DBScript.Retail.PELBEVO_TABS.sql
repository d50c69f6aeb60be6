CREATE TABLE [dbo].[PELBEVO_TABS](
	[ID] int NOT NULL CONSTRAINT [DF_PELBEVO_TABS_ID] DEFAULT (0),
	[WhsCode] nvarchar(8) NULL,
	[Descrizione] nvarchar(100) NULL,
	[Ordine] int NULL,
	[Colore] int NULL
)
