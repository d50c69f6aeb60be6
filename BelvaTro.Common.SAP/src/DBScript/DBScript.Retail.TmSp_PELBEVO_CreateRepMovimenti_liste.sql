-- Movements report, picking/transfer lists: the list lines (PELBEVO_LISTA_T/PELBEVO_LISTA_R, the warehouse they
-- leave from on their sizes, PELBEVO_DOCMIS_LISTE) of the period,
-- of the chosen warehouses (@magazzini, empty = all) and object types (@ObjType, empty = all).
CREATE PROCEDURE [dbo].[TmSp_PELBEVO_CreateRepMovimenti_liste]
    @Tick bigint,
    @DataDa datetime,
    @DataA datetime,
    @magazzini nvarchar(max),
    @ObjType nvarchar(max)
AS
BEGIN
    INSERT INTO [dbo].[PELBEVO_TMP_REP_VENDETT] ([TICK], [ID], [ID_Riga], [ItemCode], [Magazzino], [CodMagazzino], [MagViaggiante], [Qta])
    SELECT @Tick, t.[DOCENTRY], r.[linenum], r.[ItemCode], r.[whsCode], r.[whsCode], (SELECT MAX(m.[dalmagaz]) FROM [dbo].[PELBEVO_DOCMIS_LISTE] m WHERE m.[DOCENTRY] = r.[docentry] AND m.[LineNum] = r.[linenum]), r.[Quantity]
    FROM [dbo].[PELBEVO_LISTA_T] t
    INNER JOIN [dbo].[PELBEVO_LISTA_R] r ON r.[docentry] = t.[DOCENTRY]
    WHERE t.[DocDate] >= @DataDa AND t.[DocDate] <= @DataA
      AND (REPLACE(ISNULL(@magazzini, ''), '(', '') = '' OR CHARINDEX('''' + r.[whsCode] + '''', @magazzini) > 0)
      AND (ISNULL(@ObjType, '') = '' OR CHARINDEX(',' + t.[objtype] + ',', ',' + REPLACE(@ObjType, ' ', '') + ',') > 0)
END
