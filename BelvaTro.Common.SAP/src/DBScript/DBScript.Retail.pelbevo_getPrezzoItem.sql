-- Price of an item size in a price list: the size price of PELBEVO_ITM1_TG_S1 when there is one,
-- otherwise the item's SAP price (ITM1).
CREATE FUNCTION [dbo].[pelbevo_getPrezzoItem] (@ListNum int, @ItemCode nvarchar(50), @IndTag int)
RETURNS numeric(19, 6)
AS
BEGIN
    RETURN ISNULL((SELECT TOP 1 [PRICE] FROM [dbo].[PELBEVO_ITM1_TG_S1]
                   WHERE [ITEMCODE] = @ItemCode AND [PriceList] = @ListNum AND [INDTAG] = @IndTag),
                  (SELECT TOP 1 [Price] FROM [dbo].[ITM1]
                   WHERE [ItemCode] = @ItemCode AND [PriceList] = @ListNum))
END
