-- DocEntry is the counter filled by the Contatore_SYS_NUMERATORI_DOC trigger (max + 1), joined on Code, ObjType, WhsCode.
CREATE TABLE [dbo].[SYS_NUMERATORI_DOC] (
    [Code] nvarchar(20) NOT NULL,
    [ObjType] nvarchar(20) NOT NULL,
    [WhsCode] nvarchar(8) NOT NULL,
    [DocEntry] int NULL,
    CONSTRAINT [PK_SYS_NUMERATORI_DOC] PRIMARY KEY CLUSTERED ([Code] ASC, [ObjType] ASC, [WhsCode] ASC)
)
