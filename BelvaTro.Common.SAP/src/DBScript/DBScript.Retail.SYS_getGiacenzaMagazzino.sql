CREATE FUNCTION [dbo].[SYS_getGiacenzaMagazzino] (@ItemCode nvarchar(50), @WhsCode nvarchar(8))
RETURNS numeric(19, 6)
AS
BEGIN
    -- Stock on hand of the item in the warehouse (SAP OITW), 0 when there is no row.
    RETURN (SELECT ISNULL(SUM([OnHand]), 0) FROM [dbo].[OITW] WHERE [ItemCode] = @ItemCode AND [WhsCode] = @WhsCode)
END
