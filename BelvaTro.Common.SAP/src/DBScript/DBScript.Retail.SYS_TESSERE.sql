CREATE TABLE [dbo].[SYS_TESSERE] (
    [NumTessera] nvarchar(50) NOT NULL,
    [Tipo] nvarchar(20) NULL,
    [NumCard] bigint NULL,
    [DataEmissione] datetime NULL,
    [Attiva] nvarchar(1) NULL,
    [WhsCode] nvarchar(8) NULL,
    [DataPrimoUtilizzo] datetime NULL,
    CONSTRAINT [PK_SYS_TESSERE] PRIMARY KEY CLUSTERED ([NumTessera] ASC)
)
