CREATE TABLE [dbo].[PELBEVO_RETAIL_USER](
	[ID] int NOT NULL CONSTRAINT [DF_PELBEVO_RETAIL_USER_ID] DEFAULT (0),
	[UserCode] nvarchar(50) NULL,
	[UserName] nvarchar(100) NULL,
	[Password] nvarchar(254) NULL,
	[WhsCode] nvarchar(8) NULL,
	[Department] nvarchar(50) NULL,
	[SlpCode] int NULL,
	[Lingua] int NULL,
	[Attivo] nvarchar(1) NULL,
	[DataPwd] datetime NULL
)
