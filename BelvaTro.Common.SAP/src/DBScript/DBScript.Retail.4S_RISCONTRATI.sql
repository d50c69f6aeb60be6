CREATE TABLE [dbo].[4S_RISCONTRATI](
	[cd_magcap] nvarchar(50) NULL,
	[cd_magDes] nvarchar(50) NULL,
	[cd_tipdoc] nvarchar(50) NULL,
	[Collo] int NULL,
	[datadoc] datetime NULL,
	[numdoc] nvarchar(50) NULL
)
