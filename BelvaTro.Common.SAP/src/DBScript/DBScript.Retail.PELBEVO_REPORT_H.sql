CREATE TABLE [dbo].[PELBEVO_REPORT_H](
	[Tick] bigint NULL,
	[Chiave] nvarchar(50) NULL,
	[Valore] nvarchar(max) NULL
)
