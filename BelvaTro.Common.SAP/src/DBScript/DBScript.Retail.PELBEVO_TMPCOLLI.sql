CREATE TABLE [dbo].[PELBEVO_TMPCOLLI](
	[Barcode] nvarchar(50) NULL,
	[Collo] nvarchar(50) NULL,
	[Data] datetime NULL,
	[DocEntry] int NULL,
	[IDFlusso] int NULL,
	[NumLista] nvarchar(50) NULL,
	[Tick] bigint NULL,
	[UserSign] int NULL
)
