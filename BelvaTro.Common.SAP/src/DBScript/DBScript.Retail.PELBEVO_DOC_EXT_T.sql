-- ID is the counter filled by the Contatore_PELBEVO_DOC_EXT_T trigger (max + 1).
CREATE TABLE [dbo].[PELBEVO_DOC_EXT_T] (
    [ID] int NULL,
    [ObjType] int NOT NULL,
    [DocEntry] int NOT NULL,
    [DocNum] int NULL,
    [WhsCode] nvarchar(8) NULL,
    [CardCode] nvarchar(15) NULL,
    [DocDate] datetime NULL,
    [Stato] nvarchar(1) NULL,
    [Note] nvarchar(254) NULL
)
