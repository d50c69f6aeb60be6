-- DocEntry is the counter filled by the Contatore_PELBEVO_ITM1_TG_S1 trigger (max + 1), joined on ITEMCODE, PriceList, INDTAG.
CREATE TABLE [dbo].[PELBEVO_ITM1_TG_S1] (
    [ITEMCODE] nvarchar(50) NOT NULL,
    [PriceList] int NOT NULL,
    [INDTAG] int NOT NULL,
    [PRICE] numeric(19, 6) NULL,
    [Currency] nvarchar(3) NULL,
    [DocEntry] int NULL,
    CONSTRAINT [PK_PELBEVO_ITM1_TG_S1] PRIMARY KEY CLUSTERED ([ITEMCODE] ASC, [PriceList] ASC, [INDTAG] ASC)
)
