-- CODSER is the counter filled by the Contatore_Barcode_Serie trigger (max + 1), joined on DESSER.
CREATE TABLE [dbo].[PELBEVO_BARCODE_SERIE] (
    [DESSER] nvarchar(100) NOT NULL,
    [CODSER] int NULL,
    [TIPOBAR] int NULL,
    CONSTRAINT [PK_PELBEVO_BARCODE_SERIE] PRIMARY KEY CLUSTERED ([DESSER] ASC)
)
