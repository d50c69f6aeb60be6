-- Demo data of the warehouse jobs (goods-in checks, transfers, requests, intercompany) as the store's staff would
-- have entered it: the business partners of the stores, the store settings (BP, type, arrival, consignment and
-- consignment-visit warehouses of store 02),
-- reasons, a carrier, the warehouses a user may use and the intercompany configuration. Runs again without harm.
IF NOT EXISTS (SELECT 1 FROM OCRD WHERE CardCode = 'NEG01')
    INSERT INTO OCRD (CardCode, CardName, CardType, GroupCode, City, Country, Currency, CreateDate) VALUES
        ('NEG01', 'BelvaTro Sede Milano', 'C', 120, 'Milano', 'IT', 'EUR', GETDATE()),
        ('NEG02', 'BelvaTro Negozio Milano Centro', 'C', 120, 'Milano', 'IT', 'EUR', GETDATE()),
        ('NEG03', 'BelvaTro Negozio Roma', 'C', 120, 'Roma', 'IT', 'EUR', GETDATE()),
        ('V00001', 'Corriere Espresso Nord S.r.l.', 'S', 110, 'Milano', 'IT', 'EUR', GETDATE()),
        ('IC0001', 'BelvaTro Retail Roma S.r.l.', 'C', 120, 'Roma', 'IT', 'EUR', GETDATE()),
        ('NEG02CV', 'BelvaTro Milano Centro (conto vendita)', 'C', 120, 'Milano', 'IT', 'EUR', GETDATE()),
        ('NEG02VCV', 'BelvaTro Milano Centro (viaggiante c/vendita)', 'C', 120, 'Milano', 'IT', 'EUR', GETDATE())

IF NOT EXISTS (SELECT 1 FROM OWHS WHERE WhsCode = 'CV02')
    INSERT INTO OWHS (WhsCode, WhsName, City, Country, FedTaxID) VALUES
        ('CV02', 'Conto vendita Milano Centro', 'Milano', 'IT', '01234567890'),
        ('VCV02', 'Viaggiante conto vendita Milano Centro', 'Milano', 'IT', '01234567890'),
        ('TRIC', 'Transito intercompany', 'Milano', 'IT', '01234567890')
IF NOT EXISTS (SELECT 1 FROM OWHS WHERE WhsCode = 'VI02')
    INSERT INTO OWHS (WhsCode, WhsName, City, Country, FedTaxID) VALUES ('VI02', 'Viaggiante Milano Centro', 'Milano', 'IT', '01234567890')
IF NOT EXISTS (SELECT 1 FROM OWHS WHERE WhsCode = 'VIS02')
    INSERT INTO OWHS (WhsCode, WhsName, City, Country, FedTaxID) VALUES ('VIS02', 'Conto visione Milano Centro', 'Milano', 'IT', '01234567890')
-- The add-on's trigger on OWHS gives each new warehouse an empty settings row: the settings are filled in.
INSERT INTO PELBEVO_OWHS_S1 (WhsCode) SELECT WhsCode FROM OWHS w
    WHERE w.WhsCode IN ('CV02', 'VCV02', 'VI02', 'TRIC', 'VIS02') AND NOT EXISTS (SELECT 1 FROM PELBEVO_OWHS_S1 s WHERE s.WhsCode = w.WhsCode)
UPDATE PELBEVO_OWHS_S1 SET BpAssociato = 'NEG02CV', TipoMagazzino = 5, ListPrezzi = 1, ListPrezzi2 = 2, MainCurncy = 'EUR', CodeNazione = 'IT', Priority = 3
    WHERE WhsCode = 'CV02' AND BpAssociato IS NULL
UPDATE PELBEVO_OWHS_S1 SET BpAssociato = 'NEG02VCV', TipoMagazzino = 3, ListPrezzi = 1, ListPrezzi2 = 2, MainCurncy = 'EUR', CodeNazione = 'IT', Priority = 4
    WHERE WhsCode = 'VCV02' AND BpAssociato IS NULL
UPDATE PELBEVO_OWHS_S1 SET BpAssociato = 'NEG02VI', TipoMagazzino = 3, ListPrezzi = 1, ListPrezzi2 = 2, MainCurncy = 'EUR', CodeNazione = 'IT', Priority = 5
    WHERE WhsCode = 'VI02' AND BpAssociato IS NULL
UPDATE PELBEVO_OWHS_S1 SET BpAssociato = 'IC0001', TipoMagazzino = 3, ListPrezzi = 1, ListPrezzi2 = 2, MainCurncy = 'EUR', CodeNazione = 'IT', Priority = 6
    WHERE WhsCode = 'TRIC' AND BpAssociato IS NULL
UPDATE PELBEVO_OWHS_S1 SET BpAssociato = 'NEG01', TipoMagazzino = 9 WHERE WhsCode = '01' AND BpAssociato IS NULL
UPDATE PELBEVO_OWHS_S1 SET BpAssociato = 'NEG02', TipoMagazzino = 1, MagContoVend = 'CV02', MagViaggContoVend = 'VCV02'
    WHERE WhsCode = '02' AND BpAssociato IS NULL
UPDATE PELBEVO_OWHS_S1 SET MagArrivo = 'VI02' WHERE WhsCode = '02' AND MagArrivo IS NULL
UPDATE PELBEVO_OWHS_S1 SET TipoMagazzino = 5, ListPrezzi = 1, ListPrezzi2 = 2, MainCurncy = 'EUR', CodeNazione = 'IT', Priority = 7
    WHERE WhsCode = 'VIS02' AND TipoMagazzino IS NULL
UPDATE PELBEVO_OWHS_S1 SET MagContoVis = 'VIS02' WHERE WhsCode = '02' AND MagContoVis IS NULL
UPDATE PELBEVO_OWHS_S1 SET BpAssociato = 'NEG03', TipoMagazzino = 1 WHERE WhsCode = '03' AND BpAssociato IS NULL

IF NOT EXISTS (SELECT 1 FROM OCRD WHERE CardCode = 'NEG02VI')
    INSERT INTO OCRD (CardCode, CardName, CardType, GroupCode, City, Country, Currency, CreateDate) VALUES
        ('NEG02VI', 'BelvaTro Milano Centro (viaggiante)', 'C', 120, 'Milano', 'IT', 'EUR', GETDATE())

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

-- Intercompany: a warehouse of the group's other company and the transit warehouse its goods go through.
IF NOT EXISTS (SELECT 1 FROM SYS_INTERCOMPANY WHERE DBSAP = 'SBODEMO2')
    INSERT INTO SYS_INTERCOMPANY (DBSAP, CardCode, WhsCode, Attivo) VALUES ('SBODEMO2', 'IC0001', 'TRIC', 'Y')
IF NOT EXISTS (SELECT 1 FROM BELVATRO_COMMON..SYS_AZIEINTERCOMP WHERE DBSAP = 'SBODEMO2')
    INSERT INTO BELVATRO_COMMON..SYS_AZIEINTERCOMP (DBSAP, Descrizione, CardCode, Attivo) VALUES ('SBODEMO2', 'BelvaTro Retail Roma', 'IC0001', 'Y')
IF NOT EXISTS (SELECT 1 FROM BELVATRO_COMMON..SYS_WHSINTERCOMP WHERE DBSAP = 'SBODEMO2')
    INSERT INTO BELVATRO_COMMON..SYS_WHSINTERCOMP (DBSAP, WhsCode, Descrizione) VALUES ('SBODEMO2', 'R01', 'Negozio Roma Termini')
