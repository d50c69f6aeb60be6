-- Current selling price of an item size in a store: the price list is the one of the store's
-- price calendar valid today (SYS_CALENDARIO_LISTINI), otherwise the store's list
-- (PELBEVO_OWHS_S1.ListPrezzi); the price is the size price, otherwise the SAP price.
CREATE PROCEDURE [dbo].[Sp_R1E_PrezzoCorrente]
    @ItemCode nvarchar(50),
    @WhsCode nvarchar(8),
    @IndTag int = 0
AS
BEGIN
    SET NOCOUNT ON
    DECLARE @ListNum int
    DECLARE @Oggi datetime
    SET @Oggi = CAST(GETDATE() AS date)

    SET @ListNum = (SELECT TOP 1 c.[ListNum] FROM [dbo].[SYS_CALENDARIO_LISTINI] c
                    WHERE c.[WhsCode] = @WhsCode
                      AND ISNULL(c.[ValidFrom], @Oggi) <= @Oggi AND ISNULL(c.[ValidTo], @Oggi) >= @Oggi
                    ORDER BY c.[ValidFrom] DESC)
    IF @ListNum IS NULL
        SET @ListNum = (SELECT TOP 1 s.[ListPrezzi] FROM [dbo].[PELBEVO_OWHS_S1] s WHERE s.[WhsCode] = @WhsCode)

    SELECT @ItemCode AS [ItemCode], @IndTag AS [IndTag], @ListNum AS [PriceList],
           ISNULL((SELECT TOP 1 t.[PRICE] FROM [dbo].[PELBEVO_ITM1_TG_S1] t
                   WHERE t.[ITEMCODE] = @ItemCode AND t.[PriceList] = @ListNum AND t.[INDTAG] = @IndTag),
                  ISNULL((SELECT TOP 1 p.[Price] FROM [dbo].[ITM1] p
                          WHERE p.[ItemCode] = @ItemCode AND p.[PriceList] = @ListNum), 0)) AS [Price]
END
