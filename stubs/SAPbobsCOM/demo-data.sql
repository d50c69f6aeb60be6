-- Stand-in for SAP Business One DI API (SAPbobsCOM): the data of the demo company SBODEMO that SAP would hold:
-- administration, countries, VAT groups, item groups, manufacturers, two price lists, three warehouses, a
-- customer and a supplier, items (clothes sold in sizes, accessories without) with prices and stock; item codes are
-- numbers, as the customer's 4S stock system knows the items.
-- Each block runs only when its rows are missing, so the script can run again.
IF NOT EXISTS (SELECT 1 FROM OADM)
    INSERT INTO OADM (CompnyName, MainCurncy, DecSep, ThousSep) VALUES ('BelvaTro Demo S.r.l.', 'EUR', ',', '.')

IF NOT EXISTS (SELECT 1 FROM OCRY WHERE Code = 'IT')
    INSERT INTO OCRY (Code, Name, AddrFormat, IsEC, TaxIdDigts) VALUES
        ('IT', 'Italia', 1, 'Y', 11), ('FR', 'Francia', 1, 'Y', 13), ('DE', 'Germania', 1, 'Y', 11), ('CH', 'Svizzera', 1, 'N', 12)
IF NOT EXISTS (SELECT 1 FROM OCST WHERE Country = 'IT')
    INSERT INTO OCST (Code, Country, Name) VALUES ('MI', 'IT', 'Milano'), ('RM', 'IT', 'Roma'), ('TO', 'IT', 'Torino')
IF NOT EXISTS (SELECT 1 FROM OADF)
    INSERT INTO OADF (Code, Name, Format) VALUES (1, 'Italia', '$1$N$3$2$5[U]')

IF NOT EXISTS (SELECT 1 FROM OVTG WHERE Code = 'S22')
    INSERT INTO OVTG (Code, Name, Category, Rate, Inactive, TaxCtgr) VALUES
        ('S22', 'IVA vendite 22%', 'O', 22, 'N', 'S'), ('S10', 'IVA vendite 10%', 'O', 10, 'N', 'S'),
        ('A22', 'IVA acquisti 22%', 'I', 22, 'N', 'A')
IF NOT EXISTS (SELECT 1 FROM OITB WHERE ItmsGrpCod = 100)
    INSERT INTO OITB (ItmsGrpCod, ItmsGrpNam) VALUES (100, 'Abbigliamento'), (101, 'Accessori')
IF NOT EXISTS (SELECT 1 FROM OMRC WHERE FirmCode = -1)
    INSERT INTO OMRC (FirmCode, FirmName) VALUES (-1, '- Nessun produttore -'), (1, 'BelvaTro Lab')

IF NOT EXISTS (SELECT 1 FROM OPLN WHERE ListNum = 1)
    INSERT INTO OPLN (ListNum, ListName, BASE_NUM, Factor, IsGrossPrc, PrimCurr, ValidFor, U_SYS_LisMas) VALUES
        (1, 'Listino vendita', 1, 1, 'Y', 'EUR', 'Y', 'Y'), (2, 'Listino acquisto', 2, 1, 'N', 'EUR', 'Y', 'N')

IF NOT EXISTS (SELECT 1 FROM OWHS WHERE WhsCode = '01')
    INSERT INTO OWHS (WhsCode, WhsName, Street, ZipCode, City, Country, State, FedTaxID) VALUES
        ('01', 'Sede Milano', 'Via Tortona 1', '20144', 'Milano', 'IT', 'MI', '01234567890'),
        ('02', 'Negozio Milano Centro', 'Corso Vittorio Emanuele 10', '20122', 'Milano', 'IT', 'MI', '01234567890'),
        ('03', 'Negozio Roma', 'Via del Corso 200', '00186', 'Roma', 'IT', 'RM', '01234567890')

IF NOT EXISTS (SELECT 1 FROM OCRD WHERE CardCode = 'C00001')
    INSERT INTO OCRD (CardCode, CardName, CardType, GroupCode, Address, ZipCode, City, Country, State1, Phone1, E_Mail, LicTradNum, AddID, Currency, GroupNum, VatGroup, ListNum, CreateDate) VALUES
        ('C00001', 'Mario Rossi', 'C', 100, 'Via Roma 5', '20121', 'Milano', 'IT', 'MI', '02 1234567', 'mario.rossi@example.com', '', 'RSSMRA80A01F205X', 'EUR', 1, 'S22', 1, GETDATE()),
        ('F00001', 'Tessuti Lombardi S.p.A.', 'S', 101, 'Via Lecco 20', '22100', 'Como', 'IT', 'CO', '031 765432', 'ordini@example.com', '09876543210', '', 'EUR', 1, 'A22', 2, GETDATE())
IF NOT EXISTS (SELECT 1 FROM CRD1 WHERE CardCode = 'C00001')
    INSERT INTO CRD1 (CardCode, Address, AdresType, LineNum, Street, StreetNo, ZipCode, City, Country, State) VALUES
        ('C00001', 'Casa', 'B', 0, 'Via Roma', '5', '20121', 'Milano', 'IT', 'MI'),
        ('C00001', 'Casa', 'S', 0, 'Via Roma', '5', '20121', 'Milano', 'IT', 'MI'),
        ('F00001', 'Sede', 'B', 0, 'Via Lecco', '20', '22100', 'Como', 'IT', 'CO')

IF NOT EXISTS (SELECT 1 FROM OITM WHERE ItemCode = '100003')
    INSERT INTO OITM (ItemCode, ItemName, ItmsGrpCod, CardCode, FirmCode, VatGourpSa, VatGroupPu, InvntItem, SalUnitMsr, InvntryUom, CreateDate) VALUES
        ('100003', 'Maglia girocollo cotone blu', 100, 'F00001', 1, 'S22', 'A22', 'Y', 'PZ', 'PZ', GETDATE()),
        ('100004', 'Jeans slim denim', 100, 'F00001', 1, 'S22', 'A22', 'Y', 'PZ', 'PZ', GETDATE()),
        ('100005', 'Cintura in pelle nera', 101, 'F00001', 1, 'S22', 'A22', 'Y', 'PZ', 'PZ', GETDATE()),
        ('100006', 'Shopper in carta', 101, NULL, -1, 'S22', 'A22', 'N', 'PZ', 'PZ', GETDATE())
IF NOT EXISTS (SELECT 1 FROM ITM1 WHERE ItemCode = '100003')
    INSERT INTO ITM1 (ItemCode, PriceList, Price, Currency, Factor, BasePLNum) VALUES
        ('100003', 1, 39.90, 'EUR', 1, 1), ('100003', 2, 12.50, 'EUR', 1, 2),
        ('100004', 1, 79.00, 'EUR', 1, 1), ('100004', 2, 25.00, 'EUR', 1, 2),
        ('100005', 1, 29.90, 'EUR', 1, 1), ('100005', 2, 8.00, 'EUR', 1, 2),
        ('100006', 1, 0.10, 'EUR', 1, 1), ('100006', 2, 0.02, 'EUR', 1, 2)
IF NOT EXISTS (SELECT 1 FROM OITW WHERE ItemCode = '100003')
    INSERT INTO OITW (ItemCode, WhsCode, OnHand, AvgPrice) VALUES
        ('100003', '01', 60, 12.50), ('100003', '02', 12, 12.50), ('100003', '03', 8, 12.50),
        ('100004', '01', 40, 25.00), ('100004', '02', 6, 25.00), ('100004', '03', 4, 25.00),
        ('100005', '01', 30, 8.00), ('100005', '02', 5, 8.00), ('100005', '03', 5, 8.00),
        ('100006', '01', 0, 0), ('100006', '02', 0, 0), ('100006', '03', 0, 0)
UPDATE OITM SET OnHand = (SELECT SUM(w.OnHand) FROM OITW w WHERE w.ItemCode = OITM.ItemCode)
