-- Movements report, SAP documents: the warehouse journal (OINM) rows of the period, of the chosen
-- warehouses (@magazzini as "( 'A' , 'B' )", empty = all) and object types (@ObjType as "13,15", empty = all).
CREATE PROCEDURE [dbo].[TmSp_PELBEVO_CreateRepMovimenti_doc]
    @Tick bigint,
    @DataDa datetime,
    @DataA datetime,
    @magazzini nvarchar(max),
    @ObjType nvarchar(max)
AS
BEGIN
    INSERT INTO [dbo].[PELBEVO_TMP_REP_VENDETT] ([TICK], [ID], [ItemCode], [Magazzino], [CodMagazzino], [Qta], [CostoUni])
    SELECT @Tick, m.[CreatedBy], m.[ItemCode], m.[Warehouse], m.[Warehouse],
           ISNULL(m.[InQty], 0) - ISNULL(m.[OutQty], 0), m.[Price]
    FROM [dbo].[OINM] m
    WHERE m.[DocDate] >= @DataDa AND m.[DocDate] <= @DataA
      AND (REPLACE(ISNULL(@magazzini, ''), '(', '') = '' OR CHARINDEX('''' + m.[Warehouse] + '''', @magazzini) > 0)
      AND (ISNULL(@ObjType, '') = '' OR CHARINDEX(',' + CAST(m.[TransType] AS nvarchar(20)) + ',', ',' + REPLACE(@ObjType, ' ', '') + ',') > 0)
END
