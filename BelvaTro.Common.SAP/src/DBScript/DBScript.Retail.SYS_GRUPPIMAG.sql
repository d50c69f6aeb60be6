-- DocEntry is the counter filled by the Contatore_SYS_GRUPPIMAG trigger (max + 1), joined on Code, WhsCode.
CREATE TABLE [dbo].[SYS_GRUPPIMAG] (
    [Code] nvarchar(20) NOT NULL,
    [WhsCode] nvarchar(8) NOT NULL,
    [Descrizione] nvarchar(100) NULL,
    [DocEntry] int NULL,
    CONSTRAINT [PK_SYS_GRUPPIMAG] PRIMARY KEY CLUSTERED ([Code] ASC, [WhsCode] ASC)
)
