-- Movements report: fills PELBEVO_TMP_REP_VENDETT for @Tick with the SAP document movements, the
-- point-of-sale sales and the list movements of the period, keeps the items @FiltroItm selects, then
-- completes the item data.
-- Row counts are left on, so the caller's ExecuteNonQuery is 0 when the selection found nothing.
-- @FiltroItm is the caller's SQL text on the items: the query of ArticoliBL.GetQueryFiltro
-- (" Select art.ItemCode ... from oitm art join pelbevo_oitm_s1 s1 ... where 1=1 and ...") or only
-- conditions on art (OITM) and s1 (PELBEVO_OITM_S1) (" and art.ItemCode in (...)"); empty = every item.
-- It is run as dynamic SQL: the rows of @Tick whose item it does not select are deleted.
CREATE PROCEDURE [dbo].[TmSp_PELBEVO_CreateRepMovimenti]
    @Tick bigint,
    @FiltroItm nvarchar(max),
    @DataDa datetime,
    @DataA datetime,
    @magazzini nvarchar(max),
    @ObjType nvarchar(max)
AS
BEGIN
    DECLARE @sql nvarchar(max)

    DELETE FROM [dbo].[PELBEVO_TMP_REP_VENDETT] WHERE [TICK] = @Tick
    EXEC [dbo].[TmSp_PELBEVO_CreateRepMovimenti_doc] @Tick, @DataDa, @DataA, @magazzini, @ObjType
    EXEC [dbo].[TmSp_PELBEVO_CreateRepMovimenti_vendite] @Tick, @DataDa, @DataA, @magazzini
    EXEC [dbo].[TmSp_PELBEVO_CreateRepMovimenti_liste] @Tick, @DataDa, @DataA, @magazzini, @ObjType

    IF LTRIM(RTRIM(ISNULL(@FiltroItm, N''))) <> N''
    BEGIN
        SET @sql = LTRIM(@FiltroItm)
        IF @sql NOT LIKE N'select%'
            SET @sql = N'SELECT art.[ItemCode] FROM [dbo].[OITM] art LEFT JOIN [dbo].[PELBEVO_OITM_S1] s1 ON s1.[ItemCode] = art.[ItemCode] WHERE 1 = 1 ' + @sql
        SET @sql = N'DELETE FROM [dbo].[PELBEVO_TMP_REP_VENDETT] WHERE [TICK] = @Tick AND [ItemCode] NOT IN (' + @sql + N')'
        EXEC sp_executesql @sql, N'@Tick bigint', @Tick
    END

    EXEC [dbo].[TmSp_PELBEVO_CreateRepMovimenti_completadati] @Tick
END
