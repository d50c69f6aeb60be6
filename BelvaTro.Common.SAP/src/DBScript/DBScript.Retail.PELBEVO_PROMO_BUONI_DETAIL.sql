CREATE TABLE [dbo].[PELBEVO_PROMO_BUONI_DETAIL](
	[ID] int IDENTITY(1,1) NOT NULL,
	[ID_T] int NULL,
	[ID_LOCALE] int NULL,
	[Importo] numeric(19, 6) NULL,
	[Id_locale_Emissione] int NULL,
	[ValMinimoScontrApplicazione] numeric(19, 6) NULL,
	[ApplicaSoloSuArtNonPromo] nvarchar(1) NULL,
	CONSTRAINT [PK_PELBEVO_PROMO_BUONI_DETAIL] PRIMARY KEY CLUSTERED ([ID] ASC)
)
