-- Demo data of the stock area (company database): two more items with sizes, with the numeric codes the 4S stock
-- system knows them by (100001 sweater with the ABB sizes, 100002 jeans with the JNS sizes), with prices, SAP stock,
-- the add-on's retail data and barcodes (series 1, the one shelf labels print); a perfume managed by batches (100007,
-- two batches in store 02) and a watch managed by serial numbers (100008, two serials in store 02, one in store 01);
-- a store user MAGAZZINO enabled on stores 02 and 03. Runs again without harm.
IF NOT EXISTS (SELECT 1 FROM OITM WHERE ItemCode = '100001')
    INSERT INTO OITM (ItemCode, ItemName, ItmsGrpCod, CardCode, FirmCode, VatGourpSa, VatGroupPu, InvntItem, SalUnitMsr, InvntryUom, CreateDate) VALUES
        ('100001', 'Maglia scollo V lana grigia', 100, 'F00001', 1, 'S22', 'A22', 'Y', 'PZ', 'PZ', GETDATE()),
        ('100002', 'Jeans regular denim chiaro', 100, 'F00001', 1, 'S22', 'A22', 'Y', 'PZ', 'PZ', GETDATE())
IF NOT EXISTS (SELECT 1 FROM ITM1 WHERE ItemCode = '100001')
    INSERT INTO ITM1 (ItemCode, PriceList, Price, Currency, Factor, BasePLNum) VALUES
        ('100001', 1, 59.00, 'EUR', 1, 1), ('100001', 2, 18.00, 'EUR', 1, 2),
        ('100002', 1, 89.00, 'EUR', 1, 1), ('100002', 2, 28.00, 'EUR', 1, 2)
IF NOT EXISTS (SELECT 1 FROM OITW WHERE ItemCode = '100001')
    INSERT INTO OITW (ItemCode, WhsCode, OnHand, AvgPrice) VALUES
        ('100001', '01', 40, 18.00), ('100001', '02', 14, 18.00), ('100001', '03', 3, 18.00),
        ('100002', '01', 18, 28.00), ('100002', '02', 6, 28.00), ('100002', '03', 2, 28.00)
UPDATE OITM SET OnHand = (SELECT SUM(w.OnHand) FROM OITW w WHERE w.ItemCode = OITM.ItemCode) WHERE ItemCode IN ('100001', '100002')
IF NOT EXISTS (SELECT 1 FROM PELBEVO_OITM_S1 WHERE ItemCode = '100001')
    INSERT INTO PELBEVO_OITM_S1 (ItemCode, Articolo, name, CodTagOpe, COLORE, VARIANTE, REFERENZA, stato, Basico, Autoupdt) VALUES
        ('100001', '100001', 'Maglia scollo V lana grigia', 'ABB', 'GRIGIO', 'GRIGIO', 'MAGLIAV', 'A', 'N', 'Y'),
        ('100002', '100002', 'Jeans regular denim chiaro', 'JNS', 'DENIM', 'DENIM', 'JEANSR', 'A', 'N', 'Y')
IF NOT EXISTS (SELECT 1 FROM PELBEVO_BARCODE WHERE ITEMCODE = '100001')
    INSERT INTO PELBEVO_BARCODE (BARCODE, ITEMCODE, INDTAG, QTA, SERBAR) VALUES
        ('8001234100011', '100001', 1, 1, 1), ('8001234100028', '100001', 2, 1, 1), ('8001234100035', '100001', 3, 1, 1),
        ('8001234100042', '100001', 4, 1, 1), ('8001234100103', '100002', 1, 1, 1), ('8001234100110', '100002', 2, 1, 1),
        ('8001234100127', '100002', 3, 1, 1)
IF NOT EXISTS (SELECT 1 FROM OITM WHERE ItemCode = '100007')
    INSERT INTO OITM (ItemCode, ItemName, ItmsGrpCod, CardCode, FirmCode, VatGourpSa, VatGroupPu, InvntItem, ManBtchNum, ManSerNum, SalUnitMsr, InvntryUom, CreateDate) VALUES
        ('100007', 'Profumo 50 ml', 101, 'F00001', 1, 'S22', 'A22', 'Y', 'Y', 'N', 'PZ', 'PZ', GETDATE()),
        ('100008', 'Orologio acciaio', 101, 'F00001', 1, 'S22', 'A22', 'Y', 'N', 'Y', 'PZ', 'PZ', GETDATE())
IF NOT EXISTS (SELECT 1 FROM OITW WHERE ItemCode = '100007')
    INSERT INTO OITW (ItemCode, WhsCode, OnHand, AvgPrice) VALUES
        ('100007', '02', 9, 20.00), ('100008', '01', 1, 90.00), ('100008', '02', 2, 90.00)
IF NOT EXISTS (SELECT 1 FROM OIBT WHERE ItemCode = '100007')
    INSERT INTO OIBT (ItemCode, BatchNum, WhsCode, Quantity, InDate, ExpDate, CreateDate) VALUES
        ('100007', 'L2026A', '02', 4, '20260110', '20280110', '20260110'),
        ('100007', 'L2026B', '02', 5, '20260610', '20280610', '20260610')
IF NOT EXISTS (SELECT 1 FROM OSRN WHERE ItemCode = '100008')
    INSERT INTO OSRN (ItemCode, SysNumber, DistNumber, CreateDate) VALUES
        ('100008', 1, 'SN-0001', '20260301'), ('100008', 2, 'SN-0002', '20260301'), ('100008', 3, 'SN-0003', '20260301')
IF NOT EXISTS (SELECT 1 FROM OSRQ WHERE ItemCode = '100008')
    INSERT INTO OSRQ (ItemCode, SysNumber, WhsCode, Quantity) VALUES
        ('100008', 1, '02', 1), ('100008', 2, '02', 1), ('100008', 3, '01', 1)
IF NOT EXISTS (SELECT 1 FROM PELBEVO_RETAIL_WHS WHERE UserCode = 'MAGAZZINO')
    INSERT INTO PELBEVO_RETAIL_WHS (UserCode, WhsCode) VALUES ('MAGAZZINO', '02'), ('MAGAZZINO', '03')
