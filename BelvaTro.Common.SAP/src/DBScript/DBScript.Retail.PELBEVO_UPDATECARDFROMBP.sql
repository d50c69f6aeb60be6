CREATE PROCEDURE [dbo].[PELBEVO_UPDATECARDFROMBP]
	@CardCode nvarchar(15)
AS
BEGIN
	UPDATE C
	SET C.[RagSociale] = B.[CardName],
		C.[email] = B.[E_Mail],
		C.[telefono] = B.[Phone1],
		C.[cap] = B.[ZipCode],
		C.[localita] = B.[City],
		C.[provincia] = B.[State1],
		C.[PIva] = B.[LicTradNum],
		C.[CoFi] = B.[AddID],
		C.[DataAggiornamento] = GETDATE()
	FROM [dbo].[PELBEVO_CARD] C
	INNER JOIN [dbo].[OCRD] B ON B.[CardCode] = C.[CardCode]
	WHERE C.[CardCode] = @CardCode
END
