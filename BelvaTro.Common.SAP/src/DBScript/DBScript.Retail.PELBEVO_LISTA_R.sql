CREATE TABLE [dbo].[PELBEVO_LISTA_R](
	[docentry] int NULL,
	[ItemCode] nvarchar(50) NULL,
	[linenum] int NULL,
	[whsCode] nvarchar(8) NULL,
	[Quantity] numeric(19, 6) NULL
)
