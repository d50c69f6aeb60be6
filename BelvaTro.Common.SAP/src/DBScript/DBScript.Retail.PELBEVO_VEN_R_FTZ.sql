CREATE TABLE [dbo].[PELBEVO_VEN_R_FTZ](
	[ID] int NOT NULL CONSTRAINT [DF_PELBEVO_VEN_R_FTZ_ID] DEFAULT (0),
	[ID_TESTATA] int NULL,
	[ID_Riga] int NULL,
	[CODMAG] nvarchar(8) NULL,
	[NUMCAS] int NULL,
	[ItemCode] nvarchar(50) NULL,
	[Qta] numeric(19, 6) NULL,
	[NETRIGA] numeric(19, 6) NULL
)
