CREATE TABLE [dbo].[PELBEVO_LISTE_COLLI](
	[Collo] int NULL,
	[NumLista] nvarchar(50) NULL,
	[UserSign] int NULL
)
