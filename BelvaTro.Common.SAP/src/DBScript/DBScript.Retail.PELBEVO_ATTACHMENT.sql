-- Id is the counter filled by the Contatore_Attachment trigger (max + 1).
CREATE TABLE [dbo].[PELBEVO_ATTACHMENT] (
    [Id] int NULL,
    [Categoria] nvarchar(20) NOT NULL,
    [TipoChiave] nvarchar(20) NULL,
    [Chiave] nvarchar(100) NOT NULL,
    [NomeFile] nvarchar(254) NULL,
    [BlobFile] varbinary(max) NULL
)
