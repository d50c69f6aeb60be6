CREATE TABLE [dbo].[4S_DA_RISCONTRARE](
	[ID] int IDENTITY(1,1) NOT NULL,
	[cd_ana] nvarchar(50) NULL,
	[cd_magcap] nvarchar(50) NULL,
	[cd_magDes] nvarchar(50) NULL,
	[cd_tipdoc] nvarchar(50) NULL,
	[Collo] int NULL,
	[datadoc] datetime NULL,
	[NumDoc] nvarchar(50) NULL,
	[RagSoc] nvarchar(50) NULL,
	[tick] bigint NULL,
	[TotaleCapi] int NULL,
	[TRATTATO] nvarchar(1) NULL,
	CONSTRAINT [PK_4S_DA_RISCONTRARE] PRIMARY KEY CLUSTERED ([ID] ASC)
)
