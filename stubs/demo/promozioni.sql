-- Demo data of the promotions area, as a store enters it before the jobs (runs again without harm):
-- the promotion BUONI02 (coupons of store 02, valid through 2030) and its two coupons PROMO02-0001 (10 euro on a
-- receipt of at least 50) and PROMO02-0002 (20 euro on a receipt of at least 100, only on items not in promotion).
IF NOT EXISTS (SELECT 1 FROM PROMOZIONE WHERE Codice = 'BUONI02')
    INSERT INTO PROMOZIONE (Codice, Descrizione, DataUpdate, DataIni, DataFin, TipoPromo, Attiva, AutoApplica)
    VALUES ('BUONI02', 'Buoni sconto del negozio 02', GETDATE(), '2026-01-01', '2030-12-31', 'BUONO', 'Y', 'N')
IF NOT EXISTS (SELECT 1 FROM PELBEVO_PROMO_BUONI WHERE BarCode = 'PROMO02-0001')
    INSERT INTO PELBEVO_PROMO_BUONI (ID_PROMO, BarCode, Importo, DataEmissione, Id_locale_Emissione, Mag_Emissione, UtilizzabileDa,
        UtilizzabileA, NumCard, Stato, CodPromo, ItemCodeUtilizzoBuono, ValMinimoScontrApplicazione, ApplicaSoloSuArtNonPromo, TipoPromo)
    SELECT ID, 'PROMO02-0001', 10, '2026-01-01', 0, '02', '2026-01-01', '2030-12-31', 0, 'A', 'BUONI02', NULL, 50, 'N', 'BUONO'
    FROM PROMOZIONE WHERE Codice = 'BUONI02'
IF NOT EXISTS (SELECT 1 FROM PELBEVO_PROMO_BUONI WHERE BarCode = 'PROMO02-0002')
    INSERT INTO PELBEVO_PROMO_BUONI (ID_PROMO, BarCode, Importo, DataEmissione, Id_locale_Emissione, Mag_Emissione, UtilizzabileDa,
        UtilizzabileA, NumCard, Stato, CodPromo, ItemCodeUtilizzoBuono, ValMinimoScontrApplicazione, ApplicaSoloSuArtNonPromo, TipoPromo)
    SELECT ID, 'PROMO02-0002', 20, '2026-01-01', 0, '02', '2026-01-01', '2030-12-31', 0, 'A', 'BUONI02', NULL, 100, 'Y', 'BUONO'
    FROM PROMOZIONE WHERE Codice = 'BUONI02'
