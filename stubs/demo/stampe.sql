-- Demo data of the prints (reports, shelf labels, back-office documents) on the company database.
-- Layouts: pelbevo_layout holds the Crystal Reports layouts (TipoLayout 'C'), as text placeholders read by the
-- Crystal Reports stand-in (stubs/CrystalReports): one per report, found by Nome ('SituazioneArticoli' is also
-- listed to the client, tipo 'I'), one shelf-label format 'SCAFFALE_STPETI', the loyalty voucher, and one
-- document layout for delivery notes (tipo 'CONSEGNA'). PELBEVO_REPORT_LAYOUT holds the DevExpress label format
-- 'ETICHETTA_PREZZO' (a .repx placeholder read by the DevExpress stand-in).
-- Data: the SAP warehouse journal (OINM) of store 02 (a goods receipt and a sale), one repair document.
-- Each block runs only when its rows are missing.
IF NOT EXISTS (SELECT 1 FROM pelbevo_layout WHERE Nome = 'SituazioneArticoli')
    INSERT INTO pelbevo_layout (Nome, Descrizione, tipo, TipoLayout, Group15, Layout) VALUES
    ('SituazioneArticoli', 'Situazione articoli', 'I', 'C', 'True', CAST('Title=Situazione articoli
Table=PELBEVO_Tmp_Rep_ARTICOLI
Fields=Magazzino,ItemCode,ItemName,Giac1,Giac2,QtaForn,QtaVend
Parameters=ticks
Selection={PELBEVO_Tmp_Rep_ARTICOLI.TICKS} = {?ticks}
Order=Magazzino,ItemCode' AS varbinary(max)))
IF NOT EXISTS (SELECT 1 FROM pelbevo_layout WHERE Nome = 'Giacenza')
    INSERT INTO pelbevo_layout (Nome, Descrizione, tipo, TipoLayout, Group15, Layout) VALUES
    ('Giacenza', 'Giacenza di magazzino', 'R', 'C', 'False', CAST('Title=Giacenza di magazzino
Table=PELBEVO_Tmp_Rep_VENDETT
Fields=CodMagazzino,ItemCode,ItemName,Misura,QtaGiacenza
Parameters=ticks,WhsCode,SoloNegative
Selection={PELBEVO_Tmp_Rep_VENDETT.TICK} = {?ticks}
Order=CodMagazzino,ItemCode,IndTag' AS varbinary(max)))
IF NOT EXISTS (SELECT 1 FROM pelbevo_layout WHERE Nome = 'Movimenti')
    INSERT INTO pelbevo_layout (Nome, Descrizione, tipo, TipoLayout, Group15, Layout) VALUES
    ('Movimenti', 'Movimenti di magazzino', 'R', 'C', 'False', CAST('Title=Movimenti di magazzino
Table=PELBEVO_Tmp_Rep_VENDETT
Fields=CodMagazzino,ID,ItemCode,ItemName,Qta
Parameters=ticks
Selection={PELBEVO_Tmp_Rep_VENDETT.TICK} = {?ticks}
Order=CodMagazzino,ItemCode,ID' AS varbinary(max)))
IF NOT EXISTS (SELECT 1 FROM pelbevo_layout WHERE Nome = 'GiacenzaCRiparazione')
    INSERT INTO pelbevo_layout (Nome, Descrizione, tipo, TipoLayout, Group15, Layout) VALUES
    ('GiacenzaCRiparazione', 'Giacenza conto riparazione', 'R', 'C', 'False', CAST('Title=Giacenza conto riparazione
Table=PELBEVO_Tmp_Rep_VENDETT
Fields=ID,ID_Riga,ItemCode,ItemName,IndTag,QtaGiacenza
Parameters=ticks,Magazzino
Selection={PELBEVO_Tmp_Rep_VENDETT.TICK} = {?ticks}
Order=ID,ID_Riga' AS varbinary(max)))
IF NOT EXISTS (SELECT 1 FROM pelbevo_layout WHERE Nome = 'AvanzamentoCRiparazione')
    INSERT INTO pelbevo_layout (Nome, Descrizione, tipo, TipoLayout, Group15, Layout) VALUES
    ('AvanzamentoCRiparazione', 'Stato avanzamento riparazioni', 'R', 'C', 'False', CAST('Title=Stato avanzamento riparazioni
Table=PELBEVO_Tmp_Rep_VENDETT
Fields=ID,ID_Riga,ItemCode,ItemName,IndTag,Qta
Parameters=ticks,Magazzino,NumCard
Selection={PELBEVO_Tmp_Rep_VENDETT.TICK} = {?ticks}
Order=ID,ID_Riga' AS varbinary(max)))
IF NOT EXISTS (SELECT 1 FROM pelbevo_layout WHERE Nome = 'BuonoFidelity')
    INSERT INTO pelbevo_layout (Nome, Descrizione, tipo, TipoLayout, Group15, Layout) VALUES
    ('BuonoFidelity', 'Buono fidelity', 'R', 'C', 'False', CAST('Title=Buono fidelity
Table=PELBEVO_FIDELITY_MOV
Fields=ID_LOCALE,NumCard,Data,Punti,Valore
Parameters=ID_LOCALE,WhsCode
Selection={PELBEVO_FIDELITY_MOV.ID_LOCALE} = {?ID_LOCALE}' AS varbinary(max)))
IF NOT EXISTS (SELECT 1 FROM pelbevo_layout WHERE Nome = 'SCAFFALE_STPETI')
    INSERT INTO pelbevo_layout (Nome, Descrizione, tipo, TipoLayout, Group15, Layout) VALUES
    ('SCAFFALE_STPETI', 'Etichette da scaffale', 'E', 'C', 'False', CAST('Title=Etichette da scaffale
Table=PELBEVO_TmpBcode
Fields=BARCODE,ITEMCODE,ITEMNAME,MISURA_ITA,PREZZO
Parameters=ticks
Selection={PELBEVO_TmpBcode.TICKS} = {?ticks}
Order=CHIAVE' AS varbinary(max)))
IF NOT EXISTS (SELECT 1 FROM pelbevo_layout WHERE tipo = 'CONSEGNA')
    INSERT INTO pelbevo_layout (Nome, Descrizione, tipo, TipoLayout, Group15, Layout) VALUES
    ('DDT consegna', 'Documento di trasporto', 'CONSEGNA', 'C', 'False', CAST('Title=Documento di trasporto
Table=DLN1
Fields=DocEntry,LineNum,ItemCode,Dscription,Quantity,WhsCode
Parameters=DocKey@
Selection={DLN1.DocEntry} = {?DocKey@}
Order=LineNum' AS varbinary(max)))

IF NOT EXISTS (SELECT 1 FROM PELBEVO_REPORT_LAYOUT WHERE CodeReport = 'ETICHETTA_PREZZO')
    INSERT INTO PELBEVO_REPORT_LAYOUT (CodeReport, Descrizione, Sistema, Layout) VALUES
    ('ETICHETTA_PREZZO', 'Etichetta prezzo', 'N', CAST('<XtraReportsLayoutSerializer Name="ETICHETTA_PREZZO" DataMember="DS1BarCode1">
  <Parameters><Item1 Name="showprice" ValueInfo="False" /></Parameters>
  <Bands><Item1 ControlType="DetailBand" Name="Detail"><Controls>
    <Item1 ControlType="XRBarCode" Name="barcode" Expression="[BARCODE]" />
    <Item2 ControlType="XRLabel" Name="articolo" Expression="[ITEMCODE]" />
    <Item3 ControlType="XRLabel" Name="descrizione" Expression="[ITEMNAME]" />
    <Item4 ControlType="XRLabel" Name="prezzo" Expression="[PREZZO]" />
  </Controls></Item1></Bands>
</XtraReportsLayoutSerializer>' AS varbinary(max)))

IF NOT EXISTS (SELECT 1 FROM OINM WHERE TransNum = 9001)
    INSERT INTO OINM (TransNum, TransType, CreatedBy, BASE_REF, DocLineNum, DocDate, ItemCode, Dscription, InQty, OutQty, Price, Currency, TransValue, Warehouse, CardCode, CreateDate) VALUES
    (9001, 20, 501, '501', 0, '20261102', '100003', 'Maglia girocollo cotone blu', 10, 0, 12.5, 'EUR', 125, '02', 'F00001', '20261102'),
    (9002, 20, 501, '501', 1, '20261102', '100004', 'Jeans slim denim', 6, 0, 25, 'EUR', 150, '02', 'F00001', '20261102'),
    (9003, 15, 601, '601', 0, '20261105', '100003', 'Maglia girocollo cotone blu', 0, 2, 39.9, 'EUR', -25, '02', 'C00001', '20261105'),
    (9004, 20, 502, '502', 0, '20261103', '100005', 'Cintura in pelle nera', 5, 0, 8, 'EUR', 40, '03', 'F00001', '20261103')

IF NOT EXISTS (SELECT 1 FROM PELBEVO_RIPARAZIONI_T WHERE DOCENTRY = 701)
    INSERT INTO PELBEVO_RIPARAZIONI_T (DOCENTRY, DocDate, DocNum, U_PELBEVO_FORN_RESO) VALUES (701, '20261106', 701, 'F00001')
IF NOT EXISTS (SELECT 1 FROM PELBEVO_RIPARAZIONI_R WHERE DOCENTRY = 701)
    INSERT INTO PELBEVO_RIPARAZIONI_R (DOCENTRY, LineNum, ItemCode, INDTAG, Quantity) VALUES
    (701, 0, '100004', 2, 1), (701, 1, '100005', 0, 1)
