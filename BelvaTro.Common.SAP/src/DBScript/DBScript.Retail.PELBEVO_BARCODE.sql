-- IDBAR is the counter filled by the Contatore_Barcode trigger (max + 1), joined on BARCODE.
CREATE TABLE [dbo].[PELBEVO_BARCODE] (
    [BARCODE] nvarchar(100) NOT NULL,
    [ITEMCODE] nvarchar(50) NOT NULL,
    [INDTAG] int NULL,
    [IDTAG] int NULL,
    [CODNUM] nvarchar(50) NULL,
    [QTA] numeric(19, 6) NULL,
    [SERBAR] int NULL,
    [IDBAR] int NULL,
    CONSTRAINT [PK_PELBEVO_BARCODE] PRIMARY KEY CLUSTERED ([BARCODE] ASC)
)
