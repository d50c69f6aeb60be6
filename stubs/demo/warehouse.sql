-- Demo data of the warehouse jobs (goods-in checks, transfers, requests, intercompany) as the store's staff would
-- have entered it: the business partners of the stores, the store settings (BP, type, consignment warehouses),
-- reasons, a carrier, the warehouses a user may use, items kept in the 4S stock system (numeric codes) and the
-- intercompany configuration. Runs again without harm.
IF NOT EXISTS (SELECT 1 FROM OCRD WHERE CardCode = 'NEG01')
    INSERT INTO OCRD (CardCode, CardName, CardType, GroupCode, City, Country, Currency, CreateDate) VALUES
        ('NEG01', 'BelvaTro Sede Milano', 'C', 120, 'Milano', 'IT', 'EUR', GETDATE()),
        ('NEG02', 'BelvaTro Negozio Milano Centro', 'C', 120, 'Milano', 'IT', 'EUR', GETDATE()),
        ('NEG03', 'BelvaTro Negozio Roma', 'C', 120, 'Roma', 'IT', 'EUR', GETDATE()),
        ('V00001', 'Corriere Espresso Nord S.r.l.', 'S', 110, 'Milano', 'IT', 'EUR', GETDATE()),
        ('IC0001', 'BelvaTro Retail Roma S.r.l.', 'C', 120, 'Roma', 'IT', 'EUR', GETDATE())

IF NOT EXISTS (SELECT 1 FROM OWHS WHERE WhsCode = 'CV02')
    INSERT INTO OWHS (WhsCode, WhsName, City, Country, FedTaxID) VALUES
        ('CV02', 'Conto vendita Milano Centro', 'Milano', 'IT', '01234567890'),
        ('VCV02', 'Viaggiante conto vendita Milano Centro', 'Milano', 'IT', '01234567890'),
        ('TRIC', 'Transito intercompany', 'Milano', 'IT', '01234567890')
IF NOT EXISTS (SELECT 1 FROM PELBEVO_OWHS_S1 WHERE WhsCode = 'CV02')
    INSERT INTO PELBEVO_OWHS_S1 (WhsCode, BpAssociato, TipoMagazzino, ListPrezzi, ListPrezzi2, MainCurncy, CodeNazione, Priority) VALUES
        ('CV02', 'NEG02', 5, 1, 2, 'EUR', 'IT', 3), ('VCV02', 'NEG02', 3, 1, 2, 'EUR', 'IT', 4)
UPDATE PELBEVO_OWHS_S1 SET BpAssociato = 'NEG01', TipoMagazzino = 9 WHERE WhsCode = '01' AND BpAssociato IS NULL
UPDATE PELBEVO_OWHS_S1 SET BpAssociato = 'NEG02', TipoMagazzino = 1, MagContoVend = 'CV02', MagViaggContoVend = 'VCV02'
    WHERE WhsCode = '02' AND BpAssociato IS NULL
UPDATE PELBEVO_OWHS_S1 SET BpAssociato = 'NEG03', TipoMagazzino = 1 WHERE WhsCode = '03' AND BpAssociato IS NULL

IF NOT EXISTS (SELECT 1 FROM PELBEVO_CAUSALI_DOC WHERE CAUSALECOD = 'TF')
    INSERT INTO PELBEVO_CAUSALI_DOC (CAUSALECOD, CAUSALEDES, IMPONI) VALUES
        ('TF', 'Trasferimento tra negozi', 'N'), ('RF', 'Reso a fornitore', 'N'), ('RR', 'Riassortimento', 'N')
IF NOT EXISTS (SELECT 1 FROM PELBEVO_CAUSALI_TRASF WHERE Code = 'TF')
    INSERT INTO PELBEVO_CAUSALI_TRASF (Code, Descrizione, Attivo) VALUES
        ('TF', 'Trasferimento tra negozi', 'Y'), ('RR', 'Riassortimento', 'Y'), ('XX', 'Causale dismessa', 'N')
IF NOT EXISTS (SELECT 1 FROM PELBEVO_RIPARAZIONI_CFG WHERE PDV = '02')
    INSERT INTO PELBEVO_RIPARAZIONI_CFG (PDV, grpvet) VALUES ('02', 110)
IF NOT EXISTS (SELECT 1 FROM PELBEVO_RETAIL_WHS WHERE UserCode = 'demo')
    INSERT INTO PELBEVO_RETAIL_WHS (UserCode, WhsCode) VALUES ('demo', '02'), ('demo', '03')
IF NOT EXISTS (SELECT 1 FROM PELBEVO_RETAIL_WHSGIAC WHERE WhsCode = '02')
    INSERT INTO PELBEVO_RETAIL_WHSGIAC (WhsCode, WhsGiac) VALUES ('02', '01'), ('02', '02'), ('03', '03')

-- Items kept in the 4S stock system (4S identifies an item by a numeric barcode id, used as the SAP item code).
IF NOT EXISTS (SELECT 1 FROM OITM WHERE ItemCode = '100001')
    INSERT INTO OITM (ItemCode, ItemName, ItmsGrpCod, CardCode, FirmCode, VatGourpSa, VatGroupPu, InvntItem, SalUnitMsr, InvntryUom, CreateDate) VALUES
        ('100001', 'Polo piquet bianca', 100, 'F00001', 1, 'S22', 'A22', 'Y', 'PZ', 'PZ', GETDATE()),
        ('100002', 'Pantalone chino beige', 100, 'F00001', 1, 'S22', 'A22', 'Y', 'PZ', 'PZ', GETDATE())
IF NOT EXISTS (SELECT 1 FROM PELBEVO_OITM_S1 WHERE ItemCode = '100001')
    INSERT INTO PELBEVO_OITM_S1 (ItemCode, Articolo, name, CodTagOpe, COLORE, VARIANTE, REFERENZA, stato, Basico, Autoupdt) VALUES
        ('100001', 'POLO01', 'Polo piquet bianca', 'ABB', 'BIANCO', 'BIANCO', 'POLO', 'A', 'N', 'Y'),
        ('100002', 'CHINO01', 'Pantalone chino beige', 'JNS', 'BEIGE', 'BEIGE', 'CHINO', 'A', 'N', 'Y')
IF NOT EXISTS (SELECT 1 FROM ITM1 WHERE ItemCode = '100001')
    INSERT INTO ITM1 (ItemCode, PriceList, Price, Currency, Factor, BasePLNum) VALUES
        ('100001', 1, 49.00, 'EUR', 1, 1), ('100001', 2, 15.00, 'EUR', 1, 2),
        ('100002', 1, 69.00, 'EUR', 1, 1), ('100002', 2, 21.00, 'EUR', 1, 2)
IF NOT EXISTS (SELECT 1 FROM OITW WHERE ItemCode = '100001')
    INSERT INTO OITW (ItemCode, WhsCode, OnHand, AvgPrice) VALUES
        ('100001', '01', 40, 15.00), ('100001', '02', 6, 15.00), ('100001', '03', 4, 15.00),
        ('100002', '01', 30, 21.00), ('100002', '02', 3, 21.00), ('100002', '03', 2, 21.00)

-- Intercompany: a warehouse of the group's other company and the transit warehouse its goods go through.
IF NOT EXISTS (SELECT 1 FROM SYS_INTERCOMPANY WHERE DBSAP = 'SBODEMO2')
    INSERT INTO SYS_INTERCOMPANY (DBSAP, CardCode, WhsCode, Attivo) VALUES ('SBODEMO2', 'IC0001', 'TRIC', 'Y')
IF NOT EXISTS (SELECT 1 FROM BELVATRO_COMMON..SYS_AZIEINTERCOMP WHERE DBSAP = 'SBODEMO2')
    INSERT INTO BELVATRO_COMMON..SYS_AZIEINTERCOMP (DBSAP, Descrizione, CardCode, Attivo) VALUES ('SBODEMO2', 'BelvaTro Retail Roma', 'IC0001', 'Y')
IF NOT EXISTS (SELECT 1 FROM BELVATRO_COMMON..SYS_WHSINTERCOMP WHERE DBSAP = 'SBODEMO2')
    INSERT INTO BELVATRO_COMMON..SYS_WHSINTERCOMP (DBSAP, WhsCode, Descrizione) VALUES ('SBODEMO2', 'R01', 'Negozio Roma Termini')
