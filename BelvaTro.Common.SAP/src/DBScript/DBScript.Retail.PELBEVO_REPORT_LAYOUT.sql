CREATE TABLE [dbo].[PELBEVO_REPORT_LAYOUT](
	[id] [int] IDENTITY(1,1) NOT NULL,
	[CodeReport] [nvarchar](80) NULL,
	[Descrizione] [nvarchar](100) NULL,
	[Sistema] [nvarchar](1) NULL,
	[User_Code] [nvarchar](8) NULL,
	[CardCode] [nvarchar](15) NULL,
	[Layout] [varbinary](max) NULL,
	[Note] [ntext] NULL,
	[printer] [nvarchar](100) NULL,
	CONSTRAINT [PK_PELBEVO_REPORT_LAYOUT] PRIMARY KEY CLUSTERED ([id] ASC)
)
