CREATE TABLE [dbo].[PELBEVO_SYNC_PACK] (
    [ID] int IDENTITY(1,1) NOT NULL,
    [SOA_ID] int NOT NULL,
    [Azienda] nvarchar(100) NULL,
    [IDUpdate] int NOT NULL,
    [Scaricato] nvarchar(1) NULL,
    [DataDownload] datetime NULL,
    [Applicato] nvarchar(1) NULL,
    [DataApplicazione] datetime NULL,
    [Errore] nvarchar(max) NULL,
    CONSTRAINT [PK_PELBEVO_SYNC_PACK] PRIMARY KEY CLUSTERED ([ID] ASC)
)
