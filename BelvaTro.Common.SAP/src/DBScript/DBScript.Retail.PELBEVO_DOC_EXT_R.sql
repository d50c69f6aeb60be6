-- ID is the counter filled by the Contatore_PELBEVO_DOC_EXT_R trigger (max + 1).
CREATE TABLE [dbo].[PELBEVO_DOC_EXT_R] (
    [ID] int NULL,
    [ID_TESTATA] int NOT NULL,
    [LineNum] int NULL,
    [ItemCode] nvarchar(50) NULL,
    [INDTAG] int NULL,
    [Quantity] numeric(19, 6) NULL,
    [Price] numeric(19, 6) NULL
)
