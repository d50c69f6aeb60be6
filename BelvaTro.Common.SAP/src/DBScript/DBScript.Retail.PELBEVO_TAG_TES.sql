CREATE TABLE [dbo].[PELBEVO_TAG_TES](
	[ID] int NOT NULL CONSTRAINT [DF_PELBEVO_TAG_TES_ID] DEFAULT (0),
	[CODNAZ] nvarchar(50) NULL,
	[CODTAG] nvarchar(50) NULL,
	[DesTag] nvarchar(254) NULL,
	[IDTag] int NULL,
	[IndTag] int NULL,
	[LunTag] int NULL,
	[Misura] nvarchar(50) NULL,
	[TagTrad] nvarchar(50) NULL,
	[TipTag] nvarchar(10) NULL
)
