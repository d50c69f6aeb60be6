-- Rate (percent) of a SAP VAT group in force at @Data: the latest VTG1 period starting on or
-- before that date, otherwise the group's current rate.
CREATE FUNCTION [dbo].[GetVATRate2] (@Code nvarchar(8), @Data datetime)
RETURNS numeric(19, 6)
AS
BEGIN
    RETURN ISNULL((SELECT TOP 1 [Rate] FROM [dbo].[VTG1]
                   WHERE [Code] = @Code AND [EfctFrom] <= @Data
                   ORDER BY [EfctFrom] DESC),
                  (SELECT TOP 1 [Rate] FROM [dbo].[OVTG] WHERE [Code] = @Code))
END
