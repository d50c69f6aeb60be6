CREATE TABLE [dbo].[PELBEVO_PROMO_RETAIL](
	[ID] int NOT NULL CONSTRAINT [DF_PELBEVO_PROMO_RETAIL_ID] DEFAULT (0),
	[Codice] nvarchar(50) NULL,
	[Descrizione] nvarchar(254) NULL,
	[TipoPromo] int NULL,
	[DataIni] datetime NULL,
	[DataFin] datetime NULL,
	[WhsCodes] varbinary(max) NULL,
	[FiltroArticoli] varbinary(max) NULL,
	[Valore] numeric(19, 6) NULL,
	[Priorita] int NULL,
	[Attiva] nvarchar(1) NULL
)
