CREATE TABLE [dbo].[PELBEVO_OWHS_CONDPAG](
	[WhsCode] nvarchar(8) NOT NULL,
	[CodPag] nvarchar(10) NOT NULL,
	[Attivo] nvarchar(1) NULL,
	[Conto] nvarchar(15) NULL,
	CONSTRAINT [PK_PELBEVO_OWHS_CONDPAG] PRIMARY KEY CLUSTERED ([WhsCode] ASC, [CodPag] ASC)
)
