CREATE TABLE [dbo].[PELBEVO_LISTE](
	[DocDate] datetime NULL,
	[Entrate] numeric(19, 6) NULL,
	[Indtag] int NULL,
	[ItemCode] nvarchar(50) NULL,
	[Tipo] nvarchar(10) NULL,
	[Uscite] numeric(19, 6) NULL,
	[WhsCode] nvarchar(8) NULL,
	[Misura] nvarchar(50) NULL
)
