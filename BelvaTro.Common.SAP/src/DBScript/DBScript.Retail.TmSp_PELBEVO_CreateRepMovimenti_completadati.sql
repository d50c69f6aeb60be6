-- Movements report: completes the rows of @Tick with the item data (name, group, brand, reference,
-- variant, colour, purchase campaign, characteristics, size) and the warehouse name.
CREATE PROCEDURE [dbo].[TmSp_PELBEVO_CreateRepMovimenti_completadati]
    @Tick bigint
AS
BEGIN
    UPDATE r
    SET [ItemName] = a.[ItemName], [ItmsGrpNam] = g.[ItmsGrpNam], [Brand] = m.[FirmName],
        [Referenza] = s.[REFERENZA], [Variante] = s.[VARIANTE], [Colore] = s.[COLORE], [CampAcqu] = s.[CAMPACQU],
        [codtagope] = s.[CodTagOpe],
        [CARA01] = s.[CARA01], [CARA02] = s.[CARA02], [CARA03] = s.[CARA03], [CARA04] = s.[CARA04],
        [CARA05] = s.[CARA05], [CARA06] = s.[CARA06], [CARA07] = s.[CARA07], [CARA08] = s.[CARA08],
        [CARA09] = s.[CARA09], [CARA10] = s.[CARA10], [CARA11] = s.[CARA11], [CARA12] = s.[CARA12],
        [CARA13] = s.[CARA13], [CARA14] = s.[CARA14], [CARA15] = s.[CARA15], [CARA16] = s.[CARA16]
    FROM [dbo].[PELBEVO_TMP_REP_VENDETT] r
    INNER JOIN [dbo].[OITM] a ON a.[ItemCode] = r.[ItemCode]
    LEFT JOIN [dbo].[OITB] g ON g.[ItmsGrpCod] = a.[ItmsGrpCod]
    LEFT JOIN [dbo].[OMRC] m ON m.[FirmCode] = a.[FirmCode]
    LEFT JOIN [dbo].[PELBEVO_OITM_S1] s ON s.[ItemCode] = a.[ItemCode]
    WHERE r.[TICK] = @Tick

    UPDATE r
    SET [Misura] = tg.[Misura]
    FROM [dbo].[PELBEVO_TMP_REP_VENDETT] r
    INNER JOIN [dbo].[PELBEVO_OITM_S1] s ON s.[ItemCode] = r.[ItemCode]
    INNER JOIN [dbo].[PELBEVO_TAGLIE] tg ON tg.[CodTagOpe] = s.[CodTagOpe] AND tg.[IndTag] = r.[IndTag]
    WHERE r.[TICK] = @Tick
END
