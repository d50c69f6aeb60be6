CREATE TABLE [dbo].[PELBEVO_SOA_USER] (
    [SOA_ID] int NOT NULL,
    [UserCode] nvarchar(50) NOT NULL,
    [Password] nvarchar(256) NULL,
    [Attivo] nvarchar(1) NULL,
    [DataCreazione] datetime NULL,
    CONSTRAINT [PK_PELBEVO_SOA_USER] PRIMARY KEY CLUSTERED ([SOA_ID] ASC, [UserCode] ASC)
)
