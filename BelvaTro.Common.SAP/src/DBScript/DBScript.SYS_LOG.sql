CREATE TABLE [dbo].[SYS_LOG] (
    [ID] int IDENTITY(1,1) NOT NULL,
    [DataOra] datetime NULL,
    [ErrorLvL] nvarchar(50) NULL,
    [HostName] nvarchar(100) NULL,
    [Message] nvarchar(max) NULL,
    [StackTrace] nvarchar(max) NULL,
    [InfoAggiuntive] nvarchar(max) NULL,
    CONSTRAINT [PK_SYS_LOG] PRIMARY KEY CLUSTERED ([ID] ASC)
)
