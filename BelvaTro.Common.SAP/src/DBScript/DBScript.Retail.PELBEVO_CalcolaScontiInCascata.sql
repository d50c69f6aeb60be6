CREATE FUNCTION [dbo].[PELBEVO_CalcolaScontiInCascata] (@Sconto1 numeric(19, 6), @Sconto2 numeric(19, 6), @Sconto3 numeric(19, 6), @Sconto4 numeric(19, 6))
RETURNS numeric(19, 6)
AS
BEGIN
    -- Total percentage of discounts applied one after the other, e.g. 40, 20, 10 -> 56.8 (as DataUtils.CalcolaScontiInCascata).
    RETURN (100 * (1 - (1 - ISNULL(@Sconto1, 0) / 100) * (1 - ISNULL(@Sconto2, 0) / 100)
                     * (1 - ISNULL(@Sconto3, 0) / 100) * (1 - ISNULL(@Sconto4, 0) / 100)))
END
