-- Checks the discounts of a sale (PELBEVO_VEN_R rows of @ID_TESTATA): the line discounts applied one
-- after the other may not exceed @ScontoMax percent. Returns ErrorCode 0 when every line is within the
-- limit, otherwise 1 and the first line over it.
CREATE PROCEDURE [dbo].[TmSp_PELBEVO_CHECK_SCONTI]
    @ID_TESTATA int,
    @ScontoMax numeric(19, 6) = 100
AS
BEGIN
    SET NOCOUNT ON
    DECLARE @ItemCode nvarchar(50)
    SET @ItemCode = (SELECT TOP 1 r.[ItemCode] FROM [dbo].[PELBEVO_VEN_R] r
                     WHERE r.[ID_TESTATA] = @ID_TESTATA
                       AND dbo.PELBEVO_CalcolaScontiInCascata(r.[SCORIG1], r.[SCORIG2], r.[SCORIG3], r.[SCORIG4]) > @ScontoMax
                     ORDER BY r.[ID_Riga])
    IF @ItemCode IS NULL
        SELECT 0 AS [ErrorCode], 'Ok' AS [ErrorDescription]
    ELSE
        SELECT 1 AS [ErrorCode], 'Sconto oltre il massimo consentito sull''articolo ' + @ItemCode AS [ErrorDescription]
END
