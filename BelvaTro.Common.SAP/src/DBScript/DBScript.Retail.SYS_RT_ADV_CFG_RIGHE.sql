INSERT INTO [dbo].[SYS_RT_ADV_CFG] ([Code], [Descrizione], [Valore])
SELECT N'ATTIVO', N'Configurazione avanzata registratori telematici attiva', N'N'
WHERE NOT EXISTS (SELECT 1 FROM [dbo].[SYS_RT_ADV_CFG] WHERE [Code] = N'ATTIVO')
