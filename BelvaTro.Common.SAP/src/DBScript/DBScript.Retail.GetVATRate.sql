-- Current rate (percent) of a SAP sales VAT group.
CREATE FUNCTION [dbo].[GetVATRate] (@Code nvarchar(8))
RETURNS numeric(19, 6)
AS
BEGIN
    RETURN (SELECT TOP 1 [Rate] FROM [dbo].[OVTG] WHERE [Code] = @Code)
END
