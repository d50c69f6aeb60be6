-- Movements report: fills PELBEVO_TMP_REP_VENDETT for @Tick with the SAP document movements, the
-- point-of-sale sales and the list movements of the period, then completes the item data.
-- Row counts are left on, so the caller's ExecuteNonQuery is 0 when the selection found nothing.
-- @FiltroItm is the caller's SQL condition on the items ("and art.ItemCode in (...)"): SQL text
-- is not run here, so it is not applied.
CREATE PROCEDURE [dbo].[TmSp_PELBEVO_CreateRepMovimenti]
    @Tick bigint,
    @FiltroItm nvarchar(max),
    @DataDa datetime,
    @DataA datetime,
    @magazzini nvarchar(max),
    @ObjType nvarchar(max)
AS
BEGIN
    DELETE FROM [dbo].[PELBEVO_TMP_REP_VENDETT] WHERE [TICK] = @Tick
    EXEC [dbo].[TmSp_PELBEVO_CreateRepMovimenti_doc] @Tick, @DataDa, @DataA, @magazzini, @ObjType
    EXEC [dbo].[TmSp_PELBEVO_CreateRepMovimenti_vendite] @Tick, @DataDa, @DataA, @magazzini
    EXEC [dbo].[TmSp_PELBEVO_CreateRepMovimenti_liste] @Tick, @DataDa, @DataA, @magazzini, @ObjType
    EXEC [dbo].[TmSp_PELBEVO_CreateRepMovimenti_completadati] @Tick
END
