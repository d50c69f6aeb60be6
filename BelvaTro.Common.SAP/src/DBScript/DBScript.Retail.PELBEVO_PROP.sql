CREATE TABLE [dbo].[PELBEVO_PROP](
	[ID] int NOT NULL CONSTRAINT [DF_PELBEVO_PROP_ID] DEFAULT (0),
	[Application] nvarchar(100) NULL,
	[WhsCode] nvarchar(8) NULL,
	[Chiave] nvarchar(100) NULL,
	[Valore] nvarchar(254) NULL,
	[ValoreBlob] varbinary(max) NULL,
	CONSTRAINT [PK_PELBEVO_PROP] PRIMARY KEY CLUSTERED ([ID] ASC)
)
