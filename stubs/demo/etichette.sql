-- Demo data for shelf labels: the size grids as the add-on's label query reads them (header, options, sizes),
-- a goods receipt of store 02 with its lines broken down by size (PELBEVO_DOCMIS), and a label layout "ETI_DEMO".
IF NOT EXISTS (SELECT 1 FROM PELBEVO_TAG_TES WHERE CODTAG = 'ABB')
    INSERT INTO PELBEVO_TAG_TES (CODNAZ, CODTAG, DesTag, LunTag) VALUES ('IT', 'ABB', 'Abbigliamento S-XL', 4), ('IT', 'JNS', 'Jeans 44-48', 3)
IF NOT EXISTS (SELECT 1 FROM PELBEVO_TAG_OPT WHERE CODTAGOPE = 'ABB')
    INSERT INTO PELBEVO_TAG_OPT (CODNAZ, CODTAG, CODTAGOPE, DESTAGOPE, DatCre) VALUES
        ('IT', 'ABB', 'ABB', 'Abbigliamento', GETDATE()), ('IT', 'JNS', 'JNS', 'Jeans', GETDATE())
IF NOT EXISTS (SELECT 1 FROM PELBEVO_TAG_RIG WHERE CODTAG = 'ABB')
    INSERT INTO PELBEVO_TAG_RIG (CODNAZ, CODTAG, INDTAG, MISURA) VALUES
        ('IT', 'ABB', 1, 'S'), ('IT', 'ABB', 2, 'M'), ('IT', 'ABB', 3, 'L'), ('IT', 'ABB', 4, 'XL'),
        ('IT', 'JNS', 1, '44'), ('IT', 'JNS', 2, '46'), ('IT', 'JNS', 3, '48')

IF NOT EXISTS (SELECT 1 FROM OPDN WHERE DocEntry = 1)
    INSERT INTO OPDN (DocEntry, DocNum, DocDate, DocDueDate, TaxDate, CardCode, CardName, DocCur, DocRate, DocTotal, Filler, Comments, CreateDate)
    VALUES (1, 1, GETDATE(), GETDATE(), GETDATE(), 'F00001', 'Tessuti Lombardi S.p.A.', 'EUR', 1, 87.50, '02', 'Entrata merce dimostrativa', GETDATE())
IF NOT EXISTS (SELECT 1 FROM PDN1 WHERE DocEntry = 1)
    INSERT INTO PDN1 (DocEntry, LineNum, ItemCode, Dscription, Quantity, OpenQty, Price, LineTotal, Currency, Rate, WhsCode, VatGroup) VALUES
        (1, 0, '100003', 'Maglia girocollo cotone blu', 3, 3, 12.50, 37.50, 'EUR', 1, '02', 'A22'),
        (1, 1, '100004', 'Jeans slim denim', 2, 2, 25.00, 50.00, 'EUR', 1, '02', 'A22')
IF NOT EXISTS (SELECT 1 FROM PELBEVO_DOCMIS WHERE ObjType = 20 AND DOCENTRY = 1)
    INSERT INTO PELBEVO_DOCMIS (DOCENTRY, ObjType, LineNum, ID, ItemCode, INDTAG, Quantity, QtaNum, Price, VatGroup) VALUES
        (1, 20, 0, 1, '100003', 2, 2, 2, 12.50, 'A22'), (1, 20, 0, 2, '100003', 3, 1, 1, 12.50, 'A22'),
        (1, 20, 1, 3, '100004', 2, 2, 2, 25.00, 'A22')

IF NOT EXISTS (SELECT 1 FROM PELBEVO_REPORT_LAYOUT WHERE CodeReport = 'ETI_DEMO')
    INSERT INTO PELBEVO_REPORT_LAYOUT (CodeReport, Descrizione, Sistema, Layout) VALUES ('ETI_DEMO', 'Etichetta da scaffale', 'N',
        CAST('<XtraReportsLayoutSerializer Landscape="false" DataMember="DS1BarCode1"><Items><Item1 ControlType="DetailBand"><Controls><Item1 ControlType="XRLabel" Text="[BARCODE] [ITEMCODE] [ITEMNAME] [MISURA_ITA] [PREZZO]" /></Controls></Item1></Items></XtraReportsLayoutSerializer>' AS varbinary(max)))
