CREATE TABLE [dbo].[PELBEVO_INVENTARIO_D](
	[ID] int IDENTITY(1,1) NOT NULL,
	[Barcode] nvarchar(254) NULL,
	[IDInv] int NULL,
	[Operatore] nvarchar(50) NULL,
	[Rilevato] numeric(19, 6) NULL,
	[Ubicazione] nvarchar(50) NULL,
	[Whscode] nvarchar(8) NULL
)
