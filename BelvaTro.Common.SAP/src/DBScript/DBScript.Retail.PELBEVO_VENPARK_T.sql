CREATE TABLE [dbo].[PELBEVO_VENPARK_T](
	[ID] int IDENTITY(1,1) NOT NULL,
	[CodMag] nvarchar(8) NULL,
	[NUMCAS] int NULL,
	[DATSCO] datetime NULL,
	[UserCode] nvarchar(50) NULL,
	[NUMCARD] bigint NULL,
	[CardCode] nvarchar(15) NULL,
	[TOTSCO] numeric(19, 6) NULL,
	[NOTE] nvarchar(254) NULL,
	CONSTRAINT [PK_PELBEVO_VENPARK_T] PRIMARY KEY CLUSTERED ([ID] ASC)
)
