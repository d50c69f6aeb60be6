CREATE TABLE [dbo].[PELBEVO_LAYOUT](
	[ID] int IDENTITY(1,1) NOT NULL,
	[Descrizione] nvarchar(254) NULL,
	[Group15] nvarchar(10) NULL,
	[Nome] nvarchar(254) NULL,
	[tipo] nvarchar(10) NULL,
	[TipoLayout] nvarchar(10) NULL,
	[Layout] varbinary(max) NULL,
	CONSTRAINT [PK_PELBEVO_LAYOUT] PRIMARY KEY CLUSTERED ([ID] ASC)
)
