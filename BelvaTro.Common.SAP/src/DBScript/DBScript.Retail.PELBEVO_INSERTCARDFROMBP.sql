CREATE PROCEDURE [dbo].[PELBEVO_INSERTCARDFROMBP]
    @CardCode nvarchar(15)
AS
BEGIN
    -- A new card for the business partner, numbered after the highest card number in use.
    INSERT INTO [dbo].[PELBEVO_CARD] ([numCard], [CardCode], [CodiceSAP], [RagSociale], [email], [telefono], [fax],
        [via], [cap], [localita], [provincia], [PIva], [CoFi], [toSync], [OnServer], [DataInserimento], [DataAggiornamento])
    SELECT (SELECT ISNULL(MAX([numCard]), 0) + 1 FROM [dbo].[PELBEVO_CARD]), B.[CardCode], B.[CardCode], B.[CardName],
        B.[E_Mail], B.[Phone1], B.[Fax], B.[Address], B.[ZipCode], B.[City], B.[State1], B.[LicTradNum], B.[AddID],
        N'Y', 0, GETDATE(), GETDATE()
    FROM [dbo].[OCRD] B
    WHERE B.[CardCode] = @CardCode
      AND NOT EXISTS (SELECT 1 FROM [dbo].[PELBEVO_CARD] C WHERE C.[CardCode] = @CardCode)
END
