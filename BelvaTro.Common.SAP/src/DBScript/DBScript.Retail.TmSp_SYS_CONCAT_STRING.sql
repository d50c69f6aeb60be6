-- Key of an article built from its parts: reference + colour + variant + purchase campaign.
CREATE PROCEDURE [dbo].[TmSp_SYS_CONCAT_STRING]
    @referenza nvarchar(50),
    @colore nvarchar(50),
    @variante nvarchar(50),
    @campagna nvarchar(50),
    @OutConcatString nvarchar(150) OUTPUT
AS
BEGIN
    SET NOCOUNT ON
    SET @OutConcatString = LEFT(LTRIM(RTRIM(ISNULL(@referenza, ''))) + LTRIM(RTRIM(ISNULL(@colore, '')))
                              + LTRIM(RTRIM(ISNULL(@variante, ''))) + LTRIM(RTRIM(ISNULL(@campagna, ''))), 150)
END
