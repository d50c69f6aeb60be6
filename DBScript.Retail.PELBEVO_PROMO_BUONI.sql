CREATE TABLE [dbo].[PELBEVO_PROMO_BUONI](
	[ID] int IDENTITY(1,1) NOT NULL,
	[ID_PROMO] int NULL,
	[Codice] nvarchar(50) NULL,
	[Importo] numeric(19, 6) NULL,
	[Percentuale] numeric(19, 6) NULL,
	[Soglia] numeric(19, 6) NULL,
	[DataIni] datetime NULL,
	[DataFin] datetime NULL,
	[Utilizzato] nvarchar(1) NULL,
	CONSTRAINT [PK_PELBEVO_PROMO_BUONI] PRIMARY KEY CLUSTERED ([ID] ASC)
)
