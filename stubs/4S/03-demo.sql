-- 4S stand-in (not the product): the 4S stock of the demo items in the stores 01, 02 and 03, agreeing with SAP's
-- (OITW), entered as opening movements (MagCapMov, Cd_TipDoc 'GI', 1 January 2026) from which MagCap is made, so
-- that the stock and the movements agree. Sizes in Tg1..Tg30 by their position in the item's size grid (ABB: S M L
-- XL; JNS: 44 46 48); an item without sizes (100005 belt, 100007 perfume, 100008 watch) in Tg1. Store 01 also holds
-- the jeans 100002 that 04-riscontri.sql ships to store 02.
-- Run on master by the demo setup with -v db=<company db>; runs again without harm.
USE MINEZO_$(db)
GO
IF NOT EXISTS (SELECT 1 FROM MagCapMov WHERE Cd_TipDoc = 'GI')
BEGIN
    INSERT INTO MagCapMov (Cd_MagCap, Cd_MagNeg, Id_BarCode, segno, Cd_TipDoc, DesCau, NumDoc, DataDoc, DataMov, Tg1, Tg2, Tg3, Tg4, TotaleCapi) VALUES
        ('01', '01', 100001, '+', 'GI', 'Giacenza iniziale', 'GI2026', '2026-01-01', '2026-01-01', 10, 10, 10, 10, 40),
        ('02', '02', 100001, '+', 'GI', 'Giacenza iniziale', 'GI2026', '2026-01-01', '2026-01-01', 3, 5, 4, 2, 14),
        ('03', '03', 100001, '+', 'GI', 'Giacenza iniziale', 'GI2026', '2026-01-01', '2026-01-01', 1, 2, 0, 0, 3),
        ('01', '01', 100002, '+', 'GI', 'Giacenza iniziale', 'GI2026', '2026-01-01', '2026-01-01', 8, 11, 6, 0, 25),
        ('02', '02', 100002, '+', 'GI', 'Giacenza iniziale', 'GI2026', '2026-01-01', '2026-01-01', 2, 3, 1, 0, 6),
        ('03', '03', 100002, '+', 'GI', 'Giacenza iniziale', 'GI2026', '2026-01-01', '2026-01-01', 0, 1, 1, 0, 2),
        ('01', '01', 100003, '+', 'GI', 'Giacenza iniziale', 'GI2026', '2026-01-01', '2026-01-01', 15, 15, 15, 15, 60),
        ('02', '02', 100003, '+', 'GI', 'Giacenza iniziale', 'GI2026', '2026-01-01', '2026-01-01', 3, 4, 3, 2, 12),
        ('03', '03', 100003, '+', 'GI', 'Giacenza iniziale', 'GI2026', '2026-01-01', '2026-01-01', 2, 2, 2, 2, 8),
        ('01', '01', 100004, '+', 'GI', 'Giacenza iniziale', 'GI2026', '2026-01-01', '2026-01-01', 14, 13, 13, 0, 40),
        ('02', '02', 100004, '+', 'GI', 'Giacenza iniziale', 'GI2026', '2026-01-01', '2026-01-01', 2, 2, 2, 0, 6),
        ('03', '03', 100004, '+', 'GI', 'Giacenza iniziale', 'GI2026', '2026-01-01', '2026-01-01', 1, 2, 1, 0, 4),
        ('01', '01', 100005, '+', 'GI', 'Giacenza iniziale', 'GI2026', '2026-01-01', '2026-01-01', 30, 0, 0, 0, 30),
        ('02', '02', 100005, '+', 'GI', 'Giacenza iniziale', 'GI2026', '2026-01-01', '2026-01-01', 5, 0, 0, 0, 5),
        ('03', '03', 100005, '+', 'GI', 'Giacenza iniziale', 'GI2026', '2026-01-01', '2026-01-01', 5, 0, 0, 0, 5),
        ('02', '02', 100007, '+', 'GI', 'Giacenza iniziale', 'GI2026', '2026-01-01', '2026-01-01', 9, 0, 0, 0, 9),
        ('01', '01', 100008, '+', 'GI', 'Giacenza iniziale', 'GI2026', '2026-01-01', '2026-01-01', 1, 0, 0, 0, 1),
        ('02', '02', 100008, '+', 'GI', 'Giacenza iniziale', 'GI2026', '2026-01-01', '2026-01-01', 2, 0, 0, 0, 2)
    INSERT INTO MagCap (Id_BarCode, Cd_MagCap, Tg1, Tg2, Tg3, Tg4, TotaleCapi)
    SELECT Id_BarCode, Cd_MagCap, SUM(Tg1), SUM(Tg2), SUM(Tg3), SUM(Tg4), SUM(TotaleCapi)
    FROM MagCapMov WHERE Cd_TipDoc = 'GI' GROUP BY Id_BarCode, Cd_MagCap
END
GO
