CREATE TABLE [dbo].[PELBEVO_SVEDETT_GRUPPO_V](
	[ID_V] int NULL,
	[ID] int NOT NULL CONSTRAINT [DF_PELBEVO_SVEDETT_GRUPPO_V_ID] DEFAULT (0),
	[Codice] nvarchar(50) NULL,
	[SottoCod] nvarchar(50) NULL,
	[Ordine] int NULL,
	[Descr] nvarchar(254) NULL,
	[DataIni] datetime NULL,
	[DataFin] datetime NULL,
	[Sco1] numeric(19, 6) NULL,
	[ScoVal] numeric(19, 6) NULL,
	[PrzNetto] numeric(19, 6) NULL,
	[WhsCodes] varbinary(max) NULL,
	[FiltroArticoli] varbinary(max) NULL,
	[TipoCard] varbinary(max) NULL,
	[Attiva] nvarchar(1) NULL,
	[Stato] nvarchar(1) NULL
)
