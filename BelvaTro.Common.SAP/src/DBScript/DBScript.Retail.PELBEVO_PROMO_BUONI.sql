CREATE TABLE [dbo].[PELBEVO_PROMO_BUONI](
	[ID] int IDENTITY(1,1) NOT NULL,
	[ID_PROMO] int NULL,
	[BarCode] nvarchar(50) NULL,
	[Importo] numeric(19, 6) NULL,
	[DataEmissione] datetime NULL,
	[Id_locale_Emissione] int NULL,
	[Mag_Emissione] nvarchar(8) NULL,
	[UtilizzabileDa] datetime NULL,
	[UtilizzabileA] datetime NULL,
	[NumCard] bigint NULL,
	[Stato] nvarchar(1) NULL,
	[CodPromo] nvarchar(50) NULL,
	[ItemCodeUtilizzoBuono] nvarchar(50) NULL,
	[ValMinimoScontrApplicazione] numeric(19, 6) NULL,
	[ApplicaSoloSuArtNonPromo] nvarchar(1) NULL,
	[TipoPromo] nvarchar(20) NULL,
	CONSTRAINT [PK_PELBEVO_PROMO_BUONI] PRIMARY KEY CLUSTERED ([ID] ASC)
)
