-- One row per registered client (SOAID). CodeNazione, DataRT and MCE_Enabled belong to
-- pelbevo_owhs_s1: Utils.IsMceWebActive joins both tables and names them unqualified.
CREATE TABLE [dbo].[PELBEVO_SYNC_T] (
    [SOA_ID] int NOT NULL,
    [Descrizione] nvarchar(100) NULL,
    [SOAPassword] nvarchar(256) NULL,
    [RegistrationID] nvarchar(256) NULL,
    [Azienda] nvarchar(100) NULL,
    [Magazzino] nvarchar(8) NULL,
    [Attivo] nvarchar(1) NULL,
    [DataRegistrazione] datetime NULL,
    [UltimoAccesso] datetime NULL,
    [Wipe] nvarchar(1) NULL,
    [AccettaDati] nvarchar(1) NULL CONSTRAINT [DF_PELBEVO_SYNC_T_AccettaDati] DEFAULT ('Y'),
    [ModificaCard] nvarchar(1) NULL CONSTRAINT [DF_PELBEVO_SYNC_T_ModificaCard] DEFAULT ('Y'),
    CONSTRAINT [PK_PELBEVO_SYNC_T] PRIMARY KEY CLUSTERED ([SOA_ID] ASC)
)
