CREATE TABLE [dbo].[PELBEVO_SERV_ITB](
	[ID] int NOT NULL CONSTRAINT [DF_PELBEVO_SERV_ITB_ID] DEFAULT (0),
	[ItmsGrpCod] smallint NULL,
	[ServItemCode] nvarchar(50) NULL,
	[ShowServ] nvarchar(1) NULL
)
