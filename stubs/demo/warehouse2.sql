-- Demo data of the warehouse jobs of part 2 (supplier documents, customer orders, payments) as the head office and
-- the store would have entered them: a purchase campaign (second half of 2026), an open order to the supplier F00001
-- for store 02 (SAP purchase order 900001), a card customer of store 02 with a credit limit, and the size grids ABB
-- (S-XL) and JNS (44-48) with their sizes in the add-on's size tables (PELBEVO_TAG_*), which the inventory report reads.
-- Runs again without harm.
IF NOT EXISTS (SELECT 1 FROM PELBEVO_CAMPACQU WHERE CODE = 'AI2026')
    INSERT INTO PELBEVO_CAMPACQU (CODE, NAME, DESCRIZIONE, ANNO, PERIODO, DAL, AL, ID) VALUES
        ('AI2026', 'Autunno-Inverno 2026', 'Campagna acquisti autunno-inverno 2026', 2026, 'AI', '20260701', '20261231', 1)

IF NOT EXISTS (SELECT 1 FROM OPOR WHERE DocEntry = 900001)
BEGIN
    INSERT INTO OPOR (DocEntry, DocNum, ObjType, DocStatus, DocDate, DocDueDate, TaxDate, CardCode, CardName, DocTotal, Comments, CreateDate)
        VALUES (900001, 900001, '22', 'O', '20261201', '20261231', '20261201', 'F00001', 'Tessuti Lombardi S.p.A.', 540.00, 'Riassortimento negozio 02', '20261201')
    INSERT INTO POR1 (DocEntry, LineNum, ObjType, LineStatus, ItemCode, Dscription, Quantity, OpenQty, Price, PriceBefDi, LineTotal, WhsCode, DocDate)
        VALUES (900001, 0, '22', 'O', '100001', 'Maglia scollo V lana grigia', 10, 10, 18.00, 18.00, 180.00, '02', '20261201'),
               (900001, 1, '22', 'O', '100002', 'Jeans regular denim chiaro', 12, 12, 30.00, 30.00, 360.00, '02', '20261201')
END

IF NOT EXISTS (SELECT 1 FROM PELBEVO_CARD WHERE numCard = 2000000001)
    INSERT INTO PELBEVO_CARD (numCard, CardCode, tipoCard, nome, cognome, email, cellulare, dataRegistrazione, dataScadenza, WhsCode, Fido, FidoStandard, FidelityAttiva)
        VALUES (2000000001, 'C00001', 'STD', 'Mario', 'Rossi', 'mario.rossi@example.com', '333 1234567', '20250101', '20271231', '02', 500, 'N', 'Y')

IF NOT EXISTS (SELECT 1 FROM PELBEVO_TAG_OPT WHERE CODTAGOPE = 'ABB')
    INSERT INTO PELBEVO_TAG_OPT (CODNAZ, CODTAG, CODTAGOPE, DESTAGOPE, DatCre) VALUES
        ('IT', 'ABB', 'ABB', 'Abbigliamento S-XL', GETDATE()), ('IT', 'JNS', 'JNS', 'Jeans 44-48', GETDATE())
IF NOT EXISTS (SELECT 1 FROM PELBEVO_TAG_OPR WHERE CODTAGOPE = 'ABB')
    INSERT INTO PELBEVO_TAG_OPR (CODNAZ, CODTAGOPE, INDTAG, MISURAOPE) VALUES
        ('IT', 'ABB', 1, 'S'), ('IT', 'ABB', 2, 'M'), ('IT', 'ABB', 3, 'L'), ('IT', 'ABB', 4, 'XL'),
        ('IT', 'JNS', 1, '44'), ('IT', 'JNS', 2, '46'), ('IT', 'JNS', 3, '48')
IF NOT EXISTS (SELECT 1 FROM PELBEVO_TAG_RIG WHERE CODTAG = 'ABB')
    INSERT INTO PELBEVO_TAG_RIG (CODNAZ, CODTAG, INDTAG, MISURA) VALUES
        ('IT', 'ABB', 1, 'S'), ('IT', 'ABB', 2, 'M'), ('IT', 'ABB', 3, 'L'), ('IT', 'ABB', 4, 'XL'),
        ('IT', 'JNS', 1, '44'), ('IT', 'JNS', 2, '46'), ('IT', 'JNS', 3, '48')
