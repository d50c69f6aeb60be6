-- Demo data of the loyalty area, as a store enters it before the jobs (runs again without harm):
-- the fidelity configuration (points per euro come with the add-on, a point is worth one euro; here the levels, the
-- voucher validity and the payment methods that earn points), a card type with its standard credit limit,
-- the card 1000001 of customer C00001 (head of a family) and the linked card 1000002, one discount card of
-- store 02 (type SCONTO10) and the Crystal layout of the loyalty voucher. The balance of business partner
-- C00001 stands for the SAP accounting that the demo lacks.
IF NOT EXISTS (SELECT 1 FROM SYS_FIDELITY_CFG WHERE Code = 'DURATA_BUONI')
    INSERT INTO SYS_FIDELITY_CFG (Code, Descrizione, Valore) VALUES
        ('DURATA', 'Mesi di validita della card fidelity', '12'),
        ('DATA_ATTIVAZIONE_CLIENTE', 'I punti contano dalla data di attivazione del cliente', 'N'),
        ('ACCREDITA_PUNTI_BENVENUTO', 'Accredita punti di benvenuto', 'N'),
        ('PUNTI_BENVENUTO', 'Punti di benvenuto', '0'),
        ('DURATA_BUONI', 'Giorni di validita di un buono fidelity', '90'),
        ('LIVELLO_1', 'Livello base: soglia;percentuale sconto', '0;0'),
        ('LIVELLO_2', 'Livello argento: soglia;percentuale sconto', '300;5'),
        ('LIVELLO_3', 'Livello oro: soglia;percentuale sconto', '1000;10')
UPDATE PELBEVO_CONDPAG SET Fidelity = 'Y' WHERE CODPAG IN ('CONT', 'BANC', 'CARTA') AND ISNULL(Fidelity, 'N') = 'N'
IF NOT EXISTS (SELECT 1 FROM PELBEVO_CARD_TIPO WHERE CODICE = 'STD')
    INSERT INTO PELBEVO_CARD_TIPO (CODICE, nome, stato, FIDO) VALUES ('STD', 'Card standard', 'A', 500)
IF NOT EXISTS (SELECT 1 FROM PELBEVO_CARD WHERE numCard = 1000001)
    INSERT INTO PELBEVO_CARD (numCard, CardCode, tipoCard, nome, cognome, via, NumCivico, cap, localita, CodeProvincia, CodeNazione,
        email, telefono, CoFi, PIva, PersonaFisica, WhsCode, linkedCard, Fido, FidoStandard, FidelityAttiva, ScontoRaggiunto,
        dataRegistrazione, dataAttivazione, toSync, OnServer, DataInserimento, DataAggiornamento) VALUES
        (1000001, 'C00001', 'STD', 'Mario', 'Rossi', 'Via Roma', '5', '20121', 'Milano', 'MI', 'IT',
         'mario.rossi@example.com', '02 1234567', 'RSSMRA80A01F205X', '', 'Y', '02', 0, 1000, 'N', 'Y', 5,
         GETDATE(), GETDATE(), 'N', 1, GETDATE(), GETDATE())
IF NOT EXISTS (SELECT 1 FROM PELBEVO_CARD WHERE numCard = 1000002)
    INSERT INTO PELBEVO_CARD (numCard, CardCode, tipoCard, nome, cognome, CoFi, PIva, PersonaFisica, WhsCode, linkedCard, Fido,
        FidoStandard, FidelityAttiva, ScontoRaggiunto, dataRegistrazione, dataAttivazione, toSync, OnServer, DataInserimento, DataAggiornamento) VALUES
        (1000002, '', 'STD', 'Anna', 'Rossi', 'RSSNNA82B41F205K', '', 'Y', '02', 1000001, 0, 'Y', 'Y', 0,
         GETDATE(), GETDATE(), 'N', 1, GETDATE(), GETDATE())
UPDATE OCRD SET Balance = 150, CreditLine = 1000 WHERE CardCode = 'C00001' AND Balance IS NULL
IF NOT EXISTS (SELECT 1 FROM SYS_TESSERE_CFG WHERE Code = 'SCONTO10')
    INSERT INTO SYS_TESSERE_CFG (Code, Descrizione, Sconto, Soglia, Durata, Validita, DatiObbligatori)
    VALUES ('SCONTO10', 'Tessera sconto 10%', 10, 2000, 1, 1, 'N')
IF NOT EXISTS (SELECT 1 FROM SYS_TESSERE WHERE NumTessera = 'TS0200000001')
    INSERT INTO SYS_TESSERE (NumTessera, Tipo, NumCard, DataEmissione, Attiva, WhsCode)
    VALUES ('TS0200000001', 'SCONTO10', NULL, '2026-01-01', 'Y', '02')
IF NOT EXISTS (SELECT 1 FROM PELBEVO_LAYOUT WHERE Nome = 'BuonoFidelity' AND TipoLayout = 'C')
    INSERT INTO PELBEVO_LAYOUT (Descrizione, Nome, tipo, TipoLayout, Layout)
    VALUES ('Buono fidelity', 'BuonoFidelity', 'FID', 'C', 0x5469746C653D42756F6E6F20666964656C6974790A5461626C653D50454C4245564F5F464944454C4954595F4D4F560A4669656C64733D426172636F64652C4E756D436172642C50756E74692C446174612C46696E6556616C69646974612C4E6F74650A506172616D65746572733D49445F4C4F43414C450A53656C656374696F6E3D7B50454C4245564F5F464944454C4954595F4D4F562E49445F4C4F43414C457D203D207B3F49445F4C4F43414C457D0A)
