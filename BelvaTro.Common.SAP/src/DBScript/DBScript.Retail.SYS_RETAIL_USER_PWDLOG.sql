CREATE TABLE [dbo].[SYS_RETAIL_USER_PWDLOG] (
    [ID] int IDENTITY(1,1) NOT NULL,
    [UserCode] nvarchar(50) NOT NULL,
    [Password] nvarchar(256) NULL,
    [DataModifica] datetime NULL,
    CONSTRAINT [PK_SYS_RETAIL_USER_PWDLOG] PRIMARY KEY CLUSTERED ([ID] ASC)
)
