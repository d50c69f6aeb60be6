CREATE TABLE [dbo].[PELBEVO_SERV_BP](
	[ID] int NOT NULL CONSTRAINT [DF_PELBEVO_SERV_BP_ID] DEFAULT (0),
	[ServItemCode] nvarchar(50) NULL,
	[ProvCardCode] nvarchar(15) NULL,
	[ProvCardName] nvarchar(100) NULL,
	[CardCode] nvarchar(15) NULL
)
