CREATE FUNCTION [dbo].[IsCardValid] (@NumCard bigint)
RETURNS int
AS
BEGIN
    -- 1 when the card exists and today lies between its activation and expiry dates (a missing date does not limit).
    RETURN (
        SELECT CASE WHEN EXISTS (SELECT 1 FROM [dbo].[PELBEVO_CARD]
                                  WHERE [numCard] = @NumCard
                                    AND ([DataAttivazione] IS NULL OR [DataAttivazione] <= GETDATE())
                                    AND ([dataScadenza] IS NULL OR [dataScadenza] >= CAST(GETDATE() AS date)))
                    THEN 1 ELSE 0 END
    )
END
