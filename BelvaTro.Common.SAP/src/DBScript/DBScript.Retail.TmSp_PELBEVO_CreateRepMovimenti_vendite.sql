-- Movements report, point-of-sale sales: the sold lines (PELBEVO_VEN_T/PELBEVO_VEN_R) of the period and
-- of the chosen warehouses (@magazzini as "( 'A' , 'B' )", empty = all), as outgoing quantities.
CREATE PROCEDURE [dbo].[TmSp_PELBEVO_CreateRepMovimenti_vendite]
    @Tick bigint,
    @DataDa datetime,
    @DataA datetime,
    @magazzini nvarchar(max)
AS
BEGIN
    INSERT INTO [dbo].[PELBEVO_TMP_REP_VENDETT] ([TICK], [ID], [ID_Riga], [ItemCode], [IndTag], [Magazzino], [CodMagazzino],
                                                 [Qta], [PrezzoListinoVen], [Nome], [Cognome], [AddettoVendite])
    SELECT @Tick, t.[ID], r.[ID_Riga], r.[ItemCode], r.[INDTAG], r.[CODMAG], r.[CODMAG],
           -r.[Qta], r.[NETRIGA], t.[Nome], t.[Cognome], r.[SLPNAME]
    FROM [dbo].[PELBEVO_VEN_T] t
    INNER JOIN [dbo].[PELBEVO_VEN_R] r ON r.[ID_TESTATA] = t.[ID]
    WHERE t.[DATSCO] >= @DataDa AND t.[DATSCO] <= @DataA
      AND ISNULL(r.[ItemCode], '') <> ''
      AND (REPLACE(ISNULL(@magazzini, ''), '(', '') = '' OR CHARINDEX('''' + r.[CODMAG] + '''', @magazzini) > 0)
END
