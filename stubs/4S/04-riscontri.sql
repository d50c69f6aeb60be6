-- 4S stand-in (not the product): what the warehouse jobs of the customer layer 004 use beyond the stock files before
-- it: the reasons "RR" (restocking transfer) and "RF" (return to supplier) as store movement types; the movements
-- read by their document row ("<NumDoc>|<RifRiga>", as CheckTransfRecordExists looks them up); and the demo goods on
-- their way to store 02 - one incoming transfer from 01 to its arrival warehouse VI02 (package 1), one to its
-- consignment travelling warehouse VCV02, both out of 01's stock - and one supplier order to store 02. Run on master by the demo setup with -v db=<company db>,
-- after the other 4S files; runs again without harm.
USE MINEZO_$(db)
GO
IF NOT EXISTS (SELECT 1 FROM TipiMovRetail WHERE Cd_MovR = 'RR')
    INSERT INTO TipiMovRetail (Cd_MovR, DesCau, Segno, ConDestinazione) VALUES ('RR', 'Riassortimento', '-', 1)
IF NOT EXISTS (SELECT 1 FROM TipiMovRetail WHERE Cd_MovR = 'RF')
    INSERT INTO TipiMovRetail (Cd_MovR, DesCau, Segno, ConDestinazione) VALUES ('RF', 'Reso a fornitore', '-', 1)
GO
IF OBJECT_ID('VS_MagCapMovB1') IS NOT NULL DROP VIEW VS_MagCapMovB1
GO
CREATE VIEW VS_MagCapMovB1 AS
SELECT ID, Id_BarCode, Cd_MagCap, Cd_MagNeg, Cd_TipDoc, DesCau,
    CASE WHEN RifRiga IS NULL THEN NumDoc ELSE NumDoc + '|' + RifRiga END AS NumDoc, DataDoc, segno, Tg1, Tg2, Tg3, Tg4,
    Tg5, Tg6, Tg7, Tg8, Tg9, Tg10, Tg11, Tg12, Tg13, Tg14, Tg15, Tg16, Tg17, Tg18, Tg19, Tg20, Tg21, Tg22, Tg23, Tg24,
    Tg25, Tg26, Tg27, Tg28, Tg29, Tg30, TotaleCapi
FROM MagCapMov
GO
IF NOT EXISTS (SELECT 1 FROM MagCapMov WHERE NumDoc = 'SV1001')
BEGIN
    INSERT INTO MagCapMov (Cd_MagCap, Cd_MagNeg, Id_BarCode, segno, Cd_TipDoc, DesCau, NumDoc, RifRiga, DataDoc, DataMov, Collo,
        abTrasfNeg, NoteRetail, Tg1, Tg2, Tg3, TotaleCapi) VALUES
        ('01', '01', 100002, '-', 'SV', 'Spedizione al negozio', 'SV1001', '1', '2026-12-01', '2026-12-01', 1, 0, '01', 2, 3, 0, 5),
        ('VI02', '01', 100002, '+', 'SV', 'Spedizione al negozio', 'SV1001', '1', '2026-12-01', '2026-12-01', 1, 1, '01', 2, 3, 0, 5),
        ('01', '01', 100002, '-', 'SV', 'Spedizione al negozio', 'SV1002', '1', '2026-12-01', '2026-12-01', 1, 0, '01', 0, 2, 0, 2),
        ('VCV02', '01', 100002, '+', 'SV', 'Spedizione al negozio', 'SV1002', '1', '2026-12-01', '2026-12-01', 1, 1, '01', 0, 2, 0, 2)
    INSERT INTO MagCap (Id_BarCode, Cd_MagCap, Tg1, Tg2, Tg3, TotaleCapi) VALUES (100002, 'VI02', 2, 3, 0, 5), (100002, 'VCV02', 0, 2, 0, 2)
    UPDATE MagCap SET Tg1 = Tg1 - 2, Tg2 = Tg2 - 5, TotaleCapi = TotaleCapi - 7 WHERE Id_BarCode = 100002 AND Cd_MagCap = '01'
END
GO
IF NOT EXISTS (SELECT 1 FROM OrdAfo WHERE NumOrd = 5001)
    INSERT INTO OrdAfo (NumOrd, NRiga, Frazio, DataOrd, Cd_ana, RagSoc, Cd_MagCap, Id_Barcode, Tg1, Tg2, Tg3, TotaleCapi) VALUES
        (5001, 1, 0, '2026-12-01', 'F00001', 'Tessuti Lombardi S.p.A.', '02', 100002, 2, 2, 1, 5)
GO
