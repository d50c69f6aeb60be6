CREATE TABLE [dbo].[PELBEVO_INVENTARIO_T](
	[ID] int IDENTITY(1,1) NOT NULL,
	[AllChecked] nvarchar(1) NULL,
	[DataChiusura] datetime NULL,
	[DataInv] datetime NULL,
	[Description] nvarchar(254) NULL,
	[filtro] varbinary(max) NULL,
	[InvRepDiff] nvarchar(1) NULL,
	[stato] nvarchar(1) NULL,
	[whscode] nvarchar(8) NULL,
	CONSTRAINT [PK_PELBEVO_INVENTARIO_T] PRIMARY KEY CLUSTERED ([ID] ASC)
)
