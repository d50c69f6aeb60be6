CREATE TABLE [dbo].[PELBEVO_OINM_ANA](
	[IndTag] int NULL,
	[InQty] numeric(19, 6) NULL,
	[OutQty] numeric(19, 6) NULL,
	[TransNum] int NULL,
	[loccode] nvarchar(8) NULL
)
