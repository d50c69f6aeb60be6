CREATE TABLE [dbo].[PELBEVO_SEMAFORO_AGGMAG](
	[Semaforo] nvarchar(50) NOT NULL,
	[Occupato] nvarchar(1) NULL,
	[Utente] nvarchar(50) NULL,
	[DataIni] datetime NULL,
	CONSTRAINT [PK_PELBEVO_SEMAFORO_AGGMAG] PRIMARY KEY CLUSTERED ([Semaforo] ASC)
)
