INSERT INTO [dbo].[SYS_FIDELITY_CFG] ([Code], [Descrizione], [Valore])
SELECT N'PUNTI_PER_EURO', N'Punti assegnati per ogni euro speso', N'1'
WHERE NOT EXISTS (SELECT 1 FROM [dbo].[SYS_FIDELITY_CFG] WHERE [Code] = N'PUNTI_PER_EURO')
