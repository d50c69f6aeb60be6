-- Stock at repair: writes the lines of the repair documents (PELBEVO_RIPARAZIONI_T/_R) into
-- PELBEVO_TMP_REP_VENDETT under @tick, for store @WhsCode, with the item data, then answers
-- ErrorCode 0 / 'Ok', or 1 when there is nothing to print.
CREATE PROCEDURE [dbo].[TmSp_SYS_REPGIACRIPARAZIONE]
    @tick bigint,
    @WhsCode nvarchar(8)
AS
BEGIN
    SET NOCOUNT ON
    DELETE FROM [dbo].[PELBEVO_TMP_REP_VENDETT] WHERE [TICK] = @tick

    INSERT INTO [dbo].[PELBEVO_TMP_REP_VENDETT] ([TICK], [ID], [ID_Riga], [ItemCode], [IndTag], [Qta], [QtaGiacenza], [Magazzino], [CodMagazzino])
    SELECT @tick, t.[DOCENTRY], r.[LineNum], r.[ItemCode], r.[INDTAG], r.[Quantity], r.[Quantity], @WhsCode, @WhsCode
    FROM [dbo].[PELBEVO_RIPARAZIONI_T] t
    INNER JOIN [dbo].[PELBEVO_RIPARAZIONI_R] r ON r.[DOCENTRY] = t.[DOCENTRY]
    WHERE ISNULL(r.[Quantity], 0) <> 0

    EXEC [dbo].[TmSp_PELBEVO_CreateRepMovimenti_completadati] @tick

    IF EXISTS (SELECT 1 FROM [dbo].[PELBEVO_TMP_REP_VENDETT] WHERE [TICK] = @tick)
        SELECT 0 AS [ErrorCode], 'Ok' AS [ErrorDescription]
    ELSE
        SELECT 1 AS [ErrorCode], 'Nessun articolo in riparazione' AS [ErrorDescription]
END
