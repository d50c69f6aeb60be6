CREATE TABLE [dbo].[PELBEVO_PACKUPDATE](
	[ID] int IDENTITY(1,1) NOT NULL,
	[SoaId] int NULL,
	[Tipo] nvarchar(10) NULL,
	[Descrizione] nvarchar(254) NULL,
	[Versione] nvarchar(50) NULL,
	[NomeFile] nvarchar(254) NULL,
	[Pacchetto] varbinary(max) NULL,
	[DataCreazione] datetime NULL,
	[Scaricato] nvarchar(1) NULL,
	[DataScaricato] datetime NULL,
	[Applicato] nvarchar(1) NULL,
	[DataApplicato] datetime NULL,
	[Errore] nvarchar(max) NULL,
	CONSTRAINT [PK_PELBEVO_PACKUPDATE] PRIMARY KEY CLUSTERED ([ID] ASC)
)
