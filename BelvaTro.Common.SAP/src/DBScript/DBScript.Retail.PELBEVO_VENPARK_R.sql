CREATE TABLE [dbo].[PELBEVO_VENPARK_R](
	[ID] int IDENTITY(1,1) NOT NULL,
	[ID_TESTATA] int NULL,
	[ID_Riga] int NULL,
	[ItemCode] nvarchar(50) NULL,
	[INDTAG] int NULL,
	[BARCODE] nvarchar(254) NULL,
	[Qta] numeric(19, 6) NULL,
	[PRZLST] numeric(19, 6) NULL,
	[SCORIG1] numeric(19, 6) NULL,
	[SCORIG2] numeric(19, 6) NULL,
	[NETRIGA] numeric(19, 6) NULL,
	CONSTRAINT [PK_PELBEVO_VENPARK_R] PRIMARY KEY CLUSTERED ([ID] ASC)
)
