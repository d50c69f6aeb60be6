CREATE TABLE [dbo].[PELBEVO_RETAILUSER_AUTONE](
	[usercode] nvarchar(50) NOT NULL,
	[chiave] int NOT NULL,
	[valore] nvarchar(1) NULL,
	CONSTRAINT [PK_PELBEVO_RETAILUSER_AUTONE] PRIMARY KEY CLUSTERED ([usercode] ASC, [chiave] ASC)
)
