CREATE TABLE [dbo].[PELBEVO_DOCMIS](
	[CodNum] nvarchar(50) NULL,
	[DOCENTRY] int NULL,
	[ID] int NULL,
	[INDTAG] int NULL,
	[ItemCode] nvarchar(50) NULL,
	[LineNum] int NULL,
	[ObjType] int NULL,
	[Price] numeric(19, 6) NULL,
	[QtaNum] numeric(19, 6) NULL,
	[Quantity] numeric(19, 6) NULL,
	[VatGroup] nvarchar(8) NULL
)
