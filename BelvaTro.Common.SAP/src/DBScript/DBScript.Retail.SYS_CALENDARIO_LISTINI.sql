-- ID is the counter filled by the Contatore_SYS_CALENDARIO_LISTINI trigger (max + 1).
CREATE TABLE [dbo].[SYS_CALENDARIO_LISTINI] (
    [ID] int NULL,
    [ListNum] smallint NOT NULL,
    [WhsCode] nvarchar(8) NULL,
    [ValidFrom] datetime NULL,
    [ValidTo] datetime NULL
)
