CREATE TABLE [dbo].[SYS_SYNC_R] (
    [SOA_ID] int NOT NULL,
    [Tabella] nvarchar(100) NOT NULL,
    [DataUltimaSync] datetime NULL,
    [Stato] nvarchar(1) NULL,
    CONSTRAINT [PK_SYS_SYNC_R] PRIMARY KEY CLUSTERED ([SOA_ID] ASC, [Tabella] ASC)
)
