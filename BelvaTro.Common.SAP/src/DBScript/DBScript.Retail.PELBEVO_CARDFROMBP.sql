CREATE PROCEDURE [dbo].[PELBEVO_CARDFROMBP]
    @CardCode nvarchar(15)
AS
BEGIN
    -- Brings the business partner's data into its card, creating the card when there is none.
    IF EXISTS (SELECT 1 FROM [dbo].[PELBEVO_CARD] WHERE [CardCode] = @CardCode)
        EXEC [dbo].[PELBEVO_UPDATECARDFROMBP] @CardCode
    ELSE
        EXEC [dbo].[PELBEVO_INSERTCARDFROMBP] @CardCode
END
