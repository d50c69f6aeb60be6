-- Name of a new article: the standard name when given, otherwise reference, variant description and
-- supplier colour separated by blanks.
CREATE PROCEDURE [dbo].[TmSp_SYS_GET_ITEMNAME]
    @referenza nvarchar(50),
    @colore nvarchar(50),
    @variante nvarchar(50),
    @campagna nvarchar(50),
    @des_var nvarchar(254),
    @col_forn nvarchar(50),
    @itemNameStandard nvarchar(100),
    @OutItemName nvarchar(100) OUTPUT
AS
BEGIN
    SET NOCOUNT ON
    IF ISNULL(@itemNameStandard, '') <> ''
        SET @OutItemName = LEFT(@itemNameStandard, 100)
    ELSE
        SET @OutItemName = LEFT(LTRIM(RTRIM(ISNULL(@referenza, '') + ' ' + ISNULL(@des_var, '') + ' ' + ISNULL(@col_forn, ''))), 100)
END
