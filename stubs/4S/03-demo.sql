-- 4S stand-in (not the product): a little 4S stock of the demo items with numeric codes (100001 sweater, sizes
-- S M L XL in Tg1..Tg4; 100002 jeans, sizes 44 46 48 in Tg1..Tg3) in the stores 01, 02 and 03.
-- Run on master by the demo setup with -v db=<company db>; runs again without harm.
USE MINEZO_$(db)
GO
IF NOT EXISTS (SELECT 1 FROM MagCap WHERE Id_BarCode IN (100001, 100002))
    INSERT INTO MagCap (Id_BarCode, Cd_MagCap, Tg1, Tg2, Tg3, Tg4, TotaleCapi) VALUES
        (100001, '01', 10, 10, 10, 10, 40), (100001, '02', 3, 5, 4, 2, 14), (100001, '03', 1, 2, 0, 0, 3),
        (100002, '01', 6, 6, 6, 0, 18), (100002, '02', 2, 3, 1, 0, 6), (100002, '03', 0, 1, 1, 0, 2)
GO
