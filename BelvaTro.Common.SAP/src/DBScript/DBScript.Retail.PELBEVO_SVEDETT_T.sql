CREATE TABLE [dbo].[PELBEVO_SVEDETT_T](
	[ID] int NOT NULL CONSTRAINT [DF_PELBEVO_SVEDETT_T_ID] DEFAULT (0),
	[Codice] nvarchar(50) NULL,
	[SottoCod] nvarchar(50) NULL,
	[Ordine] int NULL,
	[Descr] nvarchar(254) NULL,
	[DataIni] datetime NULL,
	[DataFin] datetime NULL,
	[Sco1] numeric(19, 6) NULL,
	[Sco2] numeric(19, 6) NULL,
	[PrzNetto] numeric(19, 6) NULL,
	[CodPdv] nvarchar(8) NULL,
	[Campacqu] nvarchar(50) NULL,
	[Basici] nvarchar(1) NULL,
	[TipoSvendita] nvarchar(1) NULL
)
