-- Company-wide average cost of an item at a date: the receipts of the warehouse journal (OINM) up to
-- that date, valued at their price and weighted by quantity; 0 when the item had no receipts.
CREATE FUNCTION [dbo].[PELBEVO_GetCostoMedioAz] (@ItemCode nvarchar(50), @Data datetime)
RETURNS numeric(19, 6)
AS
BEGIN
    RETURN ISNULL((SELECT SUM(m.[InQty] * m.[Price]) / NULLIF(SUM(m.[InQty]), 0)
                   FROM [dbo].[OINM] m
                   WHERE m.[ItemCode] = @ItemCode AND m.[DocDate] <= @Data AND m.[InQty] > 0), 0)
END
