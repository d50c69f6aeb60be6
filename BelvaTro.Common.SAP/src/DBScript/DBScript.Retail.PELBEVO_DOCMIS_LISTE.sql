CREATE TABLE [dbo].[PELBEVO_DOCMIS_LISTE](
	[CodNum] nvarchar(50) NULL,
	[DOCENTRY] int NULL,
	[INDTAG] int NULL,
	[ItemCode] nvarchar(50) NULL,
	[LineNum] int NULL,
	[ObjType] int NULL,
	[Price] numeric(19, 6) NULL,
	[QtaNum] numeric(19, 6) NULL,
	[Quantity] numeric(19, 6) NULL,
	[dalmagaz] nvarchar(8) NULL
)
