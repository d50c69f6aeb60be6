CREATE TABLE [dbo].[PELBEVO_RETAILUSER_AUT](
	[ID] int NOT NULL CONSTRAINT [DF_PELBEVO_RETAILUSER_AUT_ID] DEFAULT (0),
	[usercode] nvarchar(50) NULL,
	[whscode] nvarchar(8) NULL,
	[chiave] int NULL,
	[valore] nvarchar(1) NULL
)
