CREATE TABLE [dbo].[PELBEVO_VEN_CAURIGA](
	[ID] int NOT NULL CONSTRAINT [DF_PELBEVO_VEN_CAURIGA_ID] DEFAULT (0),
	[Codice] nvarchar(50) NULL,
	[Descrizione] nvarchar(254) NULL,
	[Tipo] nvarchar(1) NULL
)
