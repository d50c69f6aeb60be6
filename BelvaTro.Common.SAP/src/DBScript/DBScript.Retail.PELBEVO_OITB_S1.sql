CREATE TABLE [dbo].[PELBEVO_OITB_S1](
	[ItmsGrpCod] smallint NOT NULL,
	[codereport] nvarchar(50) NULL,
	CONSTRAINT [PK_PELBEVO_OITB_S1] PRIMARY KEY CLUSTERED ([ItmsGrpCod] ASC)
)
