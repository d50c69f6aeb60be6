CREATE TABLE [dbo].[PELBEVO_VARIAZIONI_T](
	[ID] int NOT NULL CONSTRAINT [DF_PELBEVO_VARIAZIONI_T_ID] DEFAULT (0),
	[Descrizione] nvarchar(254) NULL,
	[Magazzino] nvarchar(8) NULL,
	[Data] datetime NULL,
	[Confermato] nvarchar(1) NULL,
	[Stampato] nvarchar(1) NULL
)
