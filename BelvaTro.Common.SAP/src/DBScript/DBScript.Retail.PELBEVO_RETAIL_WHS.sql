CREATE TABLE [dbo].[PELBEVO_RETAIL_WHS](
	[ID] int NOT NULL CONSTRAINT [DF_PELBEVO_RETAIL_WHS_ID] DEFAULT (0),
	[UserCode] nvarchar(50) NULL,
	[WhsCode] nvarchar(8) NULL,
	[Autorizzazioni] varbinary(max) NULL
)
