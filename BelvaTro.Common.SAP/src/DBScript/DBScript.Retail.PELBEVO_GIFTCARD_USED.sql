CREATE TABLE [dbo].[PELBEVO_GIFTCARD_USED](
	[ID] int IDENTITY(1,1) NOT NULL,
	[CodTipo] nvarchar(50) NULL,
	[idVendita] int NULL,
	[IMPORTO] numeric(19, 6) NULL,
	[Tipo] nvarchar(10) NULL
)
