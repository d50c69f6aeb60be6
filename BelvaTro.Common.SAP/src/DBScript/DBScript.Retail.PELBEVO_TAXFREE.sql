CREATE TABLE [dbo].[PELBEVO_TAXFREE](
	[Codice] nvarchar(50) NOT NULL,
	[Descrizione] nvarchar(254) NULL,
	[CardCode] nvarchar(15) NULL,
	[Percentuale] numeric(19, 6) NULL,
	[Attivo] nvarchar(1) NULL,
	CONSTRAINT [PK_PELBEVO_TAXFREE] PRIMARY KEY CLUSTERED ([Codice] ASC)
)
