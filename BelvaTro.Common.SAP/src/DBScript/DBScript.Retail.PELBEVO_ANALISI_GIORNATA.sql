CREATE TABLE [dbo].[PELBEVO_ANALISI_GIORNATA](
	[Cassa] smallint NULL,
	[Data] datetime NULL,
	[Magazzino] nvarchar(8) NULL,
	[MediaImporto] numeric(19, 6) NULL,
	[MediaRighe] numeric(19, 6) NULL,
	[Persone] int NULL,
	[Scontrini] int NULL,
	[ScontriniRap] int NULL,
	[TotCassa] numeric(19, 6) NULL,
	[TotCassaRap] numeric(19, 6) NULL,
	[TotQta] numeric(19, 6) NULL,
	[TotQtaRap] numeric(19, 6) NULL,
	[TotRighe] int NULL
)
