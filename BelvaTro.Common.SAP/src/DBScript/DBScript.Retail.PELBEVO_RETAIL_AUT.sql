CREATE TABLE [dbo].[PELBEVO_RETAIL_AUT](
	[Chiave] int NOT NULL,
	[NomeBreve] nvarchar(50) NULL,
	[Descrizione] nvarchar(254) NULL,
	[Father] int NULL,
	[ValDef] nvarchar(1) NULL,
	CONSTRAINT [PK_PELBEVO_RETAIL_AUT] PRIMARY KEY CLUSTERED ([Chiave] ASC)
)
