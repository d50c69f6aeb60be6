-- DocEntry is the counter filled by the Contatore_PELBEVO_IMPOSTAACCRIM trigger (max + 1), joined on WhsCode.
CREATE TABLE [dbo].[PELBEVO_IMPOSTAACCRIM] (
    [WhsCode] nvarchar(8) NOT NULL,
    [ItemCodeAcconto] nvarchar(50) NULL,
    [ItemCodeRimborso] nvarchar(50) NULL,
    [ItemCodeAbbuono] nvarchar(50) NULL,
    [DocEntry] int NULL,
    CONSTRAINT [PK_PELBEVO_IMPOSTAACCRIM] PRIMARY KEY CLUSTERED ([WhsCode] ASC)
)
