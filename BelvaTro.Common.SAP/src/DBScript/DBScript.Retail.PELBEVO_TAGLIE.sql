CREATE TABLE [dbo].[PELBEVO_TAGLIE](
	[Codnaz] nvarchar(50) NULL,
	[CODTAG] nvarchar(50) NULL,
	[CodTagOpe] nvarchar(50) NULL,
	[DatCre] datetime NULL,
	[DatUpd] datetime NULL,
	[IndTag] int NULL,
	[Misura] nvarchar(50) NULL,
	[MISURAOPE] nvarchar(50) NULL,
	[MisuraUni] nvarchar(50) NULL
)
