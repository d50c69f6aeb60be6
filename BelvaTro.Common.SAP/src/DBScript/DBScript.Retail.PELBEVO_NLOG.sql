CREATE TABLE [dbo].[PELBEVO_NLOG](
	[ID] int IDENTITY(1,1) NOT NULL,
	[MachineName] nvarchar(200) NULL,
	[Logged] datetime NULL,
	[Level] nvarchar(50) NULL,
	[Message] nvarchar(max) NULL,
	[Logger] nvarchar(250) NULL,
	[Callsite] nvarchar(max) NULL,
	[Exception] nvarchar(max) NULL,
	CONSTRAINT [PK_PELBEVO_NLOG] PRIMARY KEY CLUSTERED ([ID] ASC)
)
