-- Registers an asset (cespite) of a store in the store properties (PELBEVO_PROP, Application 'CESPITI'):
-- adds it, or updates its description when the store already has it.
CREATE PROCEDURE [dbo].[TmSp_SYS_ADD_CESPITI]
    @WhsCode nvarchar(8),
    @Codice nvarchar(100),
    @Descrizione nvarchar(254)
AS
BEGIN
    SET NOCOUNT ON
    UPDATE [dbo].[PELBEVO_PROP] SET [Valore] = @Descrizione
    WHERE [Application] = 'CESPITI' AND [WhsCode] = @WhsCode AND [Chiave] = @Codice
    INSERT INTO [dbo].[PELBEVO_PROP] ([Application], [WhsCode], [Chiave], [Valore])
    SELECT 'CESPITI', @WhsCode, @Codice, @Descrizione
    WHERE NOT EXISTS (SELECT 1 FROM [dbo].[PELBEVO_PROP]
                      WHERE [Application] = 'CESPITI' AND [WhsCode] = @WhsCode AND [Chiave] = @Codice)
END
