-- ID_TBL is the counter filled by the Contatore_ITM1_V trigger (max + 1).
CREATE TABLE [dbo].[ITM1_V] (
    [ID_TBL] int NULL,
    [ID_V] int NOT NULL,
    [ItemCode] nvarchar(50) NOT NULL,
    [PriceList] smallint NOT NULL,
    [Price] numeric(19, 6) NULL,
    [Currency] nvarchar(3) NULL,
    [Ovrwritten] nvarchar(1) NULL,
    [Factor] numeric(19, 6) NULL,
    [LogInstanc] int NULL,
    [ObjType] nvarchar(20) NULL
)
