INSERT INTO [dbo].[PELBEVO_CONDPAG] ([CODPAG], [DescPag], [ExtCode], [TIPPAG], [Attivo], [Ordine], [Standard], [Fidelity], [NumRate], [CAMDIV], [CodDiv], [SCONTOATTIVO], [SCONTO])
SELECT N'CONT', N'Contanti', N'CONT', N'C', N'Y', 1, N'Y', N'N', 1, 1, N'EUR', N'N', 0
WHERE NOT EXISTS (SELECT 1 FROM [dbo].[PELBEVO_CONDPAG] WHERE [CODPAG] = N'CONT')
INSERT INTO [dbo].[PELBEVO_CONDPAG] ([CODPAG], [DescPag], [ExtCode], [TIPPAG], [Attivo], [Ordine], [Standard], [Fidelity], [NumRate], [CAMDIV], [CodDiv], [SCONTOATTIVO], [SCONTO])
SELECT N'ASS', N'Assegno', N'ASS', N'A', N'Y', 2, N'N', N'N', 1, 1, N'EUR', N'N', 0
WHERE NOT EXISTS (SELECT 1 FROM [dbo].[PELBEVO_CONDPAG] WHERE [CODPAG] = N'ASS')
INSERT INTO [dbo].[PELBEVO_CONDPAG] ([CODPAG], [DescPag], [ExtCode], [TIPPAG], [Attivo], [Ordine], [Standard], [Fidelity], [NumRate], [CAMDIV], [CodDiv], [SCONTOATTIVO], [SCONTO])
SELECT N'BANC', N'Bancomat', N'BANC', N'B', N'Y', 3, N'N', N'N', 1, 1, N'EUR', N'N', 0
WHERE NOT EXISTS (SELECT 1 FROM [dbo].[PELBEVO_CONDPAG] WHERE [CODPAG] = N'BANC')
INSERT INTO [dbo].[PELBEVO_CONDPAG] ([CODPAG], [DescPag], [ExtCode], [TIPPAG], [Attivo], [Ordine], [Standard], [Fidelity], [NumRate], [CAMDIV], [CodDiv], [SCONTOATTIVO], [SCONTO])
SELECT N'CARTA', N'Carta di credito', N'CARTA', N'R', N'Y', 4, N'N', N'N', 1, 1, N'EUR', N'N', 0
WHERE NOT EXISTS (SELECT 1 FROM [dbo].[PELBEVO_CONDPAG] WHERE [CODPAG] = N'CARTA')
INSERT INTO [dbo].[PELBEVO_CONDPAG] ([CODPAG], [DescPag], [ExtCode], [TIPPAG], [Attivo], [Ordine], [Standard], [Fidelity], [NumRate], [CAMDIV], [CodDiv], [SCONTOATTIVO], [SCONTO])
SELECT N'FIDO', N'Pagamento su fido card', N'FIDO', N'X', N'Y', 5, N'N', N'N', 1, 1, N'EUR', N'N', 0
WHERE NOT EXISTS (SELECT 1 FROM [dbo].[PELBEVO_CONDPAG] WHERE [CODPAG] = N'FIDO')
