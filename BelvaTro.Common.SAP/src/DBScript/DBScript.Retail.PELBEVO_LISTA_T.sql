CREATE TABLE [dbo].[PELBEVO_LISTA_T](
	[DOCENTRY] int NOT NULL,
	[campacqu] nvarchar(50) NULL,
	[CardCode] nvarchar(15) NULL,
	[CardName] nvarchar(254) NULL,
	[DocDate] datetime NULL,
	[DocNum] int NULL,
	[objtype] nvarchar(20) NULL,
	[almagaz] nvarchar(8) NULL,
	CONSTRAINT [PK_PELBEVO_LISTA_T] PRIMARY KEY CLUSTERED ([DOCENTRY] ASC)
)
