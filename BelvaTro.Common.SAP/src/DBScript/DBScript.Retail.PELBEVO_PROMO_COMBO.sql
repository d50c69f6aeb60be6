CREATE TABLE [dbo].[PELBEVO_PROMO_COMBO](
	[ID] int NOT NULL CONSTRAINT [DF_PELBEVO_PROMO_COMBO_ID] DEFAULT (0),
	[ID_PROMO] int NULL,
	[Gruppo] int NULL,
	[ItemCode] nvarchar(50) NULL,
	[Qta] numeric(19, 6) NULL,
	[Prezzo] numeric(19, 6) NULL
)
