CREATE TABLE [dbo].[PELBEVO_INVENTARIO_R](
	[ID] int IDENTITY(1,1) NOT NULL,
	[Contato] nvarchar(1) NULL,
	[DataInv] datetime NULL,
	[IDInv] int NULL,
	[IndTag] int NULL,
	[Itemcode] nvarchar(50) NULL,
	[ItemName] nvarchar(254) NULL,
	[ItmsGrpCod] smallint NULL,
	[ItmsGrpNam] nvarchar(100) NULL,
	[OnHandBefRett] numeric(19, 6) NULL,
	[Rilevato] numeric(19, 6) NULL,
	[whscode] nvarchar(8) NULL
)
