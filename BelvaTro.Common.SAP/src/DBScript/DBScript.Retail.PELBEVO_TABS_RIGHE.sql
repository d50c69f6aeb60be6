CREATE TABLE [dbo].[PELBEVO_TABS_RIGHE](
	[ID] int NOT NULL CONSTRAINT [DF_PELBEVO_TABS_RIGHE_ID] DEFAULT (0),
	[ID_TAB] int NULL,
	[ItemCode] nvarchar(50) NULL,
	[Descrizione] nvarchar(100) NULL,
	[Ordine] int NULL,
	[Colore] int NULL
)
