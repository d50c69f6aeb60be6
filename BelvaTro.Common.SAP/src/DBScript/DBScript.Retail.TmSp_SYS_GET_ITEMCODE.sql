-- Code of a new article: the standard code when given, otherwise reference + colour + variant.
CREATE PROCEDURE [dbo].[TmSp_SYS_GET_ITEMCODE]
    @referenza nvarchar(50),
    @colore nvarchar(50),
    @variante nvarchar(50),
    @campagna nvarchar(50),
    @des_var nvarchar(254),
    @col_forn nvarchar(50),
    @itemNameStandard nvarchar(100),
    @ItemCodeStandard nvarchar(50),
    @Cara01 nvarchar(50),
    @Cara02 nvarchar(50),
    @Cara03 nvarchar(50),
    @Cara04 nvarchar(50),
    @Cara05 nvarchar(50),
    @Cara06 nvarchar(50),
    @Cara07 nvarchar(50),
    @Cara08 nvarchar(50),
    @Cara09 nvarchar(50),
    @Cara10 nvarchar(50),
    @Cara11 nvarchar(50),
    @Cara12 nvarchar(50),
    @Cara13 nvarchar(50),
    @Cara14 nvarchar(50),
    @Cara15 nvarchar(50),
    @Cara16 nvarchar(50),
    @ItmsGrpCod nvarchar(10),
    @FirmCode nvarchar(10),
    @Fornitore nvarchar(15),
    @OutItemCode nvarchar(20) OUTPUT
AS
BEGIN
    SET NOCOUNT ON
    IF ISNULL(@ItemCodeStandard, '') <> ''
        SET @OutItemCode = LEFT(@ItemCodeStandard, 20)
    ELSE
        SET @OutItemCode = LEFT(LTRIM(RTRIM(ISNULL(@referenza, ''))) + LTRIM(RTRIM(ISNULL(@colore, ''))) + LTRIM(RTRIM(ISNULL(@variante, ''))), 20)
END
