CREATE TABLE [dbo].[PELBEVO_PUNTIFID](
	[ID] int IDENTITY(1,1) NOT NULL,
	[liquidato] nvarchar(1) NULL,
	[punti] numeric(19, 6) NULL
)
