CREATE TABLE [dbo].[SYS_LANGUAGE_R] (
    [LangCode] nvarchar(10) NOT NULL,
    [Chiave] nvarchar(100) NOT NULL,
    [Testo] nvarchar(254) NULL,
    CONSTRAINT [PK_SYS_LANGUAGE_R] PRIMARY KEY CLUSTERED ([LangCode] ASC, [Chiave] ASC)
)
