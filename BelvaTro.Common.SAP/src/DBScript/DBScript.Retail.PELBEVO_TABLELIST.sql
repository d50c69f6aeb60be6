CREATE TABLE [dbo].[PELBEVO_TABLELIST](
	[TableName] nvarchar(128) NOT NULL,
	[Descrizione] nvarchar(254) NULL,
	[Sincronizza] nvarchar(1) NULL,
	[Ordine] int NULL,
	CONSTRAINT [PK_PELBEVO_TABLELIST] PRIMARY KEY CLUSTERED ([TableName] ASC)
)
