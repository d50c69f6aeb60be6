CREATE TABLE [dbo].[PELBEVO_RIPARAZIONI_R](
	[DOCENTRY] int NULL,
	[INDTAG] int NULL,
	[ItemCode] nvarchar(50) NULL,
	[LineNum] int NULL,
	[Quantity] numeric(19, 6) NULL
)
