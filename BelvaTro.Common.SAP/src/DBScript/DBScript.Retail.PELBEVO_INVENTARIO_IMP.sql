CREATE TABLE [dbo].[PELBEVO_INVENTARIO_IMP](
	[IdImp] int NOT NULL,
	[Barcode] nvarchar(254) NULL,
	[Contato] nvarchar(1) NULL,
	[DataImp] datetime NULL,
	[Descrizione] nvarchar(254) NULL,
	[IdInv] int NULL,
	[NonImp] nvarchar(1) NULL,
	[Operatore] nvarchar(50) NULL,
	[Rilevato] numeric(19, 6) NULL,
	[Ubicazione] nvarchar(50) NULL,
	[Whscode] nvarchar(8) NULL,
	CONSTRAINT [PK_PELBEVO_INVENTARIO_IMP] PRIMARY KEY CLUSTERED ([IdImp] ASC)
)
