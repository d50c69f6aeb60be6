CREATE TABLE [dbo].[PELBEVO_SVEDETT_R](
	[ID] int NOT NULL CONSTRAINT [DF_PELBEVO_SVEDETT_R_ID] DEFAULT (0),
	[ID_SCOGRP] int NULL,
	[Tipo] nvarchar(1) NULL,
	[Codice] nvarchar(50) NULL,
	[SCO1] numeric(19, 6) NULL,
	[SCO2] numeric(19, 6) NULL,
	[PrzNetto] numeric(19, 6) NULL,
	[INDTAG] int NULL
)
