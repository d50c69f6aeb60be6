/*
 * Reconciles goods arriving at a shop: SAP stock transfers into the shop's arrival warehouse (or
 * its consignment in-transit warehouse), and open purchase orders and B2C documents. Each transfer
 * list call copies the matching OWTR documents into [4S_DA_RISCONTRARE] under a fresh tick, then
 * reads back only that batch, split by whether a matching key exists in [4S_RISCONTRATI]. The ID
 * of a prepared row is the docEntry that the client passes back to the detail, write and delete
 * methods, so a list call must come first. Writing a reconciliation moves the goods with a stock
 * transfer, records the key in [4S_RISCONTRATI], removes the prepared row and turns quantity
 * differences into unapproved transfer orders. Purchase and B2C documents are read through a table
 * prefix from TabellaDocumento and written as SAP documents based on the original lines.
 */
using System;
using System.Data;
using System.Data.Common;
using BelvaTro.BusinessObjects;
using BelvaTro.Common.Business;
using BelvaTro.Common.Data;
using BelvaTro.Common.Logging;
using SAPbobsCOM;

namespace BelvaTro.BusinessLayer.Server
{
    /// <summary>
    /// Riscontro merce: trasferimenti in arrivo al negozio (anche nel conto vendita), ordini d'acquisto e ordini/resi B2C.
    /// I trasferimenti da riscontrare sono preparati in [4S_DA_RISCONTRARE] (un gruppo per chiamata, col tick) e quelli
    /// riscontrati sono registrati in [4S_RISCONTRATI]; il layer cliente ne cambia solo la fonte.
    /// </summary>
    public partial class WarehousesBL
    {
        #region Trasferimenti in arrivo

        /// <summary>
        /// Trasferimenti SAP arrivati al magazzino di destinazione del negozio e non ancora riscontrati.
        /// </summary>
        public virtual DataTable GetDocumentiDaRiscontrare(int SOAID)
        {
            // Arrival warehouse of the shop, all dates, only documents not yet reconciled, no type
            // columns.
            return PreparaTrasferimenti(MagazzinoArrivo(SOAID, false), null, false, false);
        }

        /// <summary>
        /// Come GetDocumentiDaRiscontrare, con il tipo documento (ObjType, Tipo) di ogni riga.
        /// </summary>
        public virtual DataTable GetAllDocumentiDaRiscontrare(int SOAID)
        {
            // Same batch as GetDocumentiDaRiscontrare; conTipo true adds the ObjType column and
            // the fixed label 'Trasf. Stock' as Tipo.
            return PreparaTrasferimenti(MagazzinoArrivo(SOAID, false), null, false, true);
        }

        /// <summary>
        /// Trasferimenti della data già riscontrati dal negozio.
        /// </summary>
        public virtual DataTable GetAllDocRiscontrati(int SOAID, DateTime docDate, AddOnType addonType)
        {
            // Restricts the batch to transfers whose DocDate equals docDate and keeps only those
            // whose key is already in [4S_RISCONTRATI].
            return PreparaTrasferimenti(MagazzinoArrivo(SOAID, false), docDate, true, true);
        }

        /// <summary>
        /// Consignment variant: transfers are looked for in the shop's MagViaggContoVendita instead
        /// of its arrival warehouse.
        /// </summary>
        public virtual DataTable GetDocumentiDaRiscontrareCV(int SOAID)
        {
            return PreparaTrasferimenti(MagazzinoArrivo(SOAID, true), null, false, false);
        }

        /// <summary>
        /// Consignment variant with the ObjType and Tipo columns.
        /// </summary>
        public virtual DataTable GetAllDocumentiDaRiscontrareCV(int SOAID)
        {
            return PreparaTrasferimenti(MagazzinoArrivo(SOAID, true), null, false, true);
        }

        /// <summary>
        /// Righe del trasferimento da riscontrare (docEntry = riga di [4S_DA_RISCONTRARE]).
        /// </summary>
        public virtual DataTable GetDettaglioDocDaRiscontrare(int SOAID, int docEntry, AddOnType addonType)
        {
            // docEntry is the ID of the prepared row, not the SAP DocEntry; the ObjType column is
            // filled with the stock transfer object type.
            return RigheTrasferimento(docEntry, ((int)BoObjectTypes.oStockTransfer).ToString());
        }

        public virtual DataTable GetDettaglioDocDaRiscontrareWithObjType(int SOAID, int docEntry, AddOnType addonType, string ObjType)
        {
            // ObjType is only echoed into the result column; the lines are still read from WTR1.
            return RigheTrasferimento(docEntry, ObjType);
        }

        public virtual DataTable GetDettaglioDocDaRiscontrareCV(int SOAID, int docEntry, AddOnType addonType)
        {
            // Same lines as the normal variant, because the prepared row already holds the
            // in-transit warehouse as cd_magcap.
            return RigheTrasferimento(docEntry, ((int)BoObjectTypes.oStockTransfer).ToString());
        }

        public virtual DataTable GetDettaglioDocDaRiscontrareCVWithObjType(int SOAID, int docEntry, AddOnType addonType, string ObjType)
        {
            return RigheTrasferimento(docEntry, ObjType);
        }

        /// <summary>
        /// Scrive il riscontro: TESTATA(ArrivoWhsCode, Documento[, Note]) e RIGHE(ItemCode, INDTAG, Qta, QtaRiscontro).
        /// La merce passa dal magazzino d'arrivo al negozio, il documento va tra i riscontrati e le differenze
        /// diventano ordini di trasferimento da approvare.
        /// </summary>
        public virtual bool WriteRiscontro(DataTable testata, DataTable righe, int SOAID, string azienda, AddOnType addonType)
        {
            // contoVendita false sends the goods to the shop's own WhsCode.
            return ScriviRiscontro(testata, righe, SOAID, azienda, addonType, false);
        }

        public virtual bool WriteRiscontroWithObjType(DataTable testata, DataTable righe, int SOAID, string azienda, AddOnType addonType)
        {
            // Follows exactly the same path as WriteRiscontro.
            return ScriviRiscontro(testata, righe, SOAID, azienda, addonType, false);
        }

        public virtual bool WriteRiscontroCV(DataTable testata, DataTable righe, int SOAID, string azienda, AddOnType addonType)
        {
            // contoVendita true sends the goods to the shop's MagContoVendita.
            return ScriviRiscontro(testata, righe, SOAID, azienda, addonType, true);
        }

        public virtual bool WriteRiscontroCVWithObjType(DataTable testata, DataTable righe, int SOAID, string azienda, AddOnType addonType)
        {
            return ScriviRiscontro(testata, righe, SOAID, azienda, addonType, true);
        }

        /// <summary>
        /// Annulla il riscontro del documento (docEntry = riga di [4S_DA_RISCONTRARE] data dalle liste): il documento
        /// torna tra quelli da riscontrare.
        /// </summary>
        public bool EliminaRiscontro(int soaid, int docEntry, AddOnType addonType)
        {
            // The reconciled record is matched to the prepared row on all five key columns, so
            // this delete must run while the prepared row still exists.
            string query = @"DELETE FROM [4S_RISCONTRATI]
                             WHERE EXISTS (SELECT * FROM [4S_DA_RISCONTRARE] a
                                           WHERE a.ID = @docentry AND [4S_RISCONTRATI].cd_magcap = a.cd_magcap AND [4S_RISCONTRATI].cd_tipdoc = a.cd_tipdoc
                                                 AND [4S_RISCONTRATI].numdoc = a.numdoc AND [4S_RISCONTRATI].Collo = a.Collo
                                                 AND [4S_RISCONTRATI].datadoc = a.datadoc)";
            // The count returned here is the only one that decides the result.
            int eliminati = EseguiComando(query, "docentry", docEntry);
            // Removes the prepared row's lines and then the row itself; the next list call inserts
            // the transfer again from OWTR, and with no key in [4S_RISCONTRATI] it shows up as to
            // be reconciled.
            EseguiComando("DELETE FROM [4S_DARISCONTRARE_R] WHERE DocEntry = @docentry", "docentry", docEntry);
            EseguiComando("DELETE FROM [4S_DA_RISCONTRARE] WHERE ID = @docentry", "docentry", docEntry);
            // Returns false when no reconciled record matched, even though the prepared rows have
            // been deleted anyway.
            return eliminati > 0;
        }

        /// <summary>
        /// Magazzino in cui arrivano i trasferimenti del negozio: quello di arrivo, o il viaggiante del conto vendita.
        /// </summary>
        protected string MagazzinoArrivo(int soaid, bool contoVendita)
        {
            WareHouseExtBL whExtBL = BLManager.GetInstance().GetBusinessManager<WareHouseExtBL>();
            // Points the helper at this object's database, so lookups read the same company.
            whExtBL.SetDatabase(database);
            string negozio = GetMagazzino(soaid);
            // Both lookups are dereferenced directly, so the shop needs its extended warehouse
            // record (and its destination record) configured.
            return contoVendita ? whExtBL.GetWarehouseExt(negozio).MagViaggContoVendita : whExtBL.GetWarehouseExtDestinazione(negozio).WhsCode;
        }

        /// <summary>
        /// Prepara in [4S_DA_RISCONTRARE] i trasferimenti SAP verso il magazzino (della data, se data) e restituisce
        /// quelli già riscontrati o no.
        /// </summary>
        private DataTable PreparaTrasferimenti(string whsCode, DateTime? data, bool riscontrati, bool conTipo)
        {
            // The tick tags every row this call inserts, so the following select reads only this
            // batch; rows from earlier calls stay in the table under other ticks.
            long tick = DateTime.Now.Ticks;
            // One row per non-canceled transfer into the warehouse: numdoc holds the SAP DocEntry
            // as text, Collo is always 0, cd_magDes is the source warehouse (Filler) and
            // TotaleCapi sums the line quantities, e.g. lines of 3 and 2 give 5. Already
            // reconciled transfers are inserted too; the select filters them.
            string prepara = @"INSERT INTO [4S_DA_RISCONTRARE] (cd_magcap, cd_tipdoc, numdoc, collo, datadoc, cd_magDes, tick, TotaleCapi)
                               SELECT h.ToWhsCode, h.ObjType, CAST(h.DocEntry AS nvarchar(50)), 0, h.DocDate, h.Filler, @tick, SUM(r.Quantity)
                               FROM OWTR h JOIN WTR1 r ON r.DocEntry = h.DocEntry
                               WHERE h.ToWhsCode = @whscode AND h.CANCELED = 'N'" + (data.HasValue ? " AND h.DocDate = @datadoc" : "") + @"
                               GROUP BY h.DocEntry, h.ObjType, h.ToWhsCode, h.DocDate, h.Filler";
            using (DbCommand cmd = database.GetSqlStringCommand(prepara))
            {
                database.AddInParameter(cmd, "tick", DbType.Int64, tick);
                // A null warehouse becomes an empty string, which matches only transfers with an
                // empty ToWhsCode.
                database.AddInParameter(cmd, "whscode", DbType.String, whsCode ?? "");
                if (data.HasValue)
                {
                    database.AddInParameter(cmd, "datadoc", DbType.DateTime, data.Value);
                }
                database.ExecuteNonQuery(cmd);
            }

            // The prepared row's ID is exposed as DocEntry and numdoc (the SAP DocEntry text) as
            // DocNum; riscontrati switches between EXISTS and NOT EXISTS on the same five-column
            // key used when reconciling and deleting.
            string query = @"SELECT a.ID AS DocEntry, a.numdoc AS DocNum, ISNULL(a.Collo, 0) AS Collo, a.datadoc AS DocDate, a.cd_magDes AS WhsFrom,
                                    ISNULL(c.WhsName, '') AS WhsName, a.TotaleCapi AS TotQta" + (conTipo ? ", a.cd_tipdoc AS ObjType, 'Trasf. Stock' AS Tipo" : "") + @"
                             FROM [4S_DA_RISCONTRARE] a LEFT JOIN OWHS c ON a.cd_magDes = c.WhsCode
                             WHERE a.tick = @tick AND " + (riscontrati ? "" : "NOT ") + @"EXISTS (SELECT * FROM [4S_RISCONTRATI] b
                                   WHERE a.cd_magcap = b.cd_magcap AND a.cd_tipdoc = b.cd_tipdoc AND a.numdoc = b.numdoc
                                         AND a.datadoc = b.datadoc AND a.Collo = b.Collo)
                             ORDER BY a.datadoc, a.ID";
            DataTable dt = new DataTable("TESTATE");
            using (DbCommand cmd = database.GetSqlStringCommand(query))
            {
                database.AddInParameter(cmd, "tick", DbType.Int64, tick);
                using (IDataReader dr = database.ExecuteReader(cmd))
                {
                    dt.Load(dr);
                }
            }
            dt.TableName = "TESTATE";
            return dt;
        }

        /// <summary>
        /// Righe SAP del trasferimento preparato, con i dati d'articolo e la misura della taglia.
        /// </summary>
        private DataTable RigheTrasferimento(int docEntry, string objType)
        {
            // numdoc gives back the SAP DocEntry of the transfer and cd_magcap the arrival
            // warehouse whose lines are wanted.
            DataTable preparato = LeggiTabella("SELECT numdoc, cd_magcap FROM [4S_DA_RISCONTRARE] WHERE ID = @id", "DOC", "id", docEntry);
            if (preparato.Rows.Count == 0)
            {
                // Thrown when the ID is no longer prepared, for example after it has been
                // reconciled and its row deleted.
                throw new Exception("Documento da riscontrare " + docEntry + " non trovato");
            }
            // Only lines delivered to the arrival warehouse are read; the size measure comes from
            // PELBEVO_TAGLIE through the item's CodTagOpe and the line's U_INDTAG, and CAST to int
            // drops any fractional quantity, e.g. 2.5 becomes 2.
            string query = @"SELECT r.WhsCode AS whscode, @objtype AS ObjType, @docentry AS docentry, r.LineNum, r.ItemCode, ISNULL(i.ItemName, r.Dscription) AS ItemName,
                                    CAST(r.Quantity AS int) AS Qta, ISNULL(t.Misura, '') AS Misura, ISNULL(r.U_INDTAG, 0) AS INDTAG, ISNULL(t.CODTAG, '') AS CODTAG,
                                    ISNULL(s1.REFERENZA, '') AS REFERENZA, ISNULL(s1.COLORE, '') AS COLORE, ISNULL(s1.VARIANTE, '') AS VARIANTE,
                                    r.FromWhsCod AS FromWhsCode, 'Ok' AS Messaggio
                             FROM WTR1 r
                             LEFT JOIN OITM i ON i.ItemCode = r.ItemCode
                             LEFT JOIN PELBEVO_OITM_S1 s1 ON s1.ItemCode = r.ItemCode
                             LEFT JOIN PELBEVO_TAGLIE t ON t.CodTagOpe = s1.CodTagOpe AND t.IndTag = r.U_INDTAG
                             WHERE r.DocEntry = @sapentry AND r.WhsCode = @whscode
                             ORDER BY r.LineNum";
            // The prepared ID is returned as docentry so the client can pass it to the write call;
            // numdoc is parsed back to the SAP DocEntry it was cast from.
            return LeggiTabella(query, "RIGHE", "objtype", objType ?? "", "docentry", docEntry,
                "sapentry", int.Parse((string)preparato.Rows[0]["numdoc"]), "whscode", (string)preparato.Rows[0]["cd_magcap"]);
        }

        /// <summary>
        /// Riscontro di un trasferimento preparato: trasferimento dal magazzino d'arrivo al negozio (o al suo conto
        /// vendita), documento tra i riscontrati, differenze come ordini di trasferimento non approvati.
        /// </summary>
        private bool ScriviRiscontro(DataTable testata, DataTable righe, int soaid, string azienda, AddOnType addonType, bool contoVendita)
        {
            WareHouseExtBL whExtBL = BLManager.GetInstance().GetBusinessManager<WareHouseExtBL>();
            whExtBL.SetDatabase(database);
            // The shop comes from the client's SOAID; the arrival warehouse from
            // TESTATA.ArrivoWhsCode.
            WarehouseExt negozio = whExtBL.GetWarehouseExtFromSOAID(soaid);
            WarehouseExt arrivo = whExtBL.GetWarehouseExt(testata.Rows[0]["ArrivoWhsCode"].ToString());
            if (arrivo == null)
            {
                throw new Exception("Nessuna informazione estesa trovata per il magazzino " + testata.Rows[0]["ArrivoWhsCode"]);
            }
            // Note is optional: a missing column or a DBNull value both give an empty string.
            string note = testata.Columns.Contains("Note") && testata.Rows[0]["Note"] != DBNull.Value ? (string)testata.Rows[0]["Note"] : "";
            // Documento is the prepared row ID; the direct cast needs the column to hold an Int32.
            int documento = (int)testata.Rows[0]["Documento"];
            string destinazione = contoVendita ? negozio.MagContoVendita : negozio.WhsCode;

            // The prepared row is flagged as handled before the SAP write and reset to 'N' if that
            // write fails.
            EseguiComando("UPDATE [4S_DA_RISCONTRARE] SET TRATTATO = 'Y' WHERE ID = @id", "id", documento);
            bool ok = true;
            // When goods already sit in the destination no transfer is written and ok stays true,
            // so the document is still registered below.
            if (arrivo.WhsCode != destinazione)
            {
                int docNum;
                System.Collections.Generic.Dictionary<string, int> righeScritte;
                // A result above zero counts as success; the stock transfer object type and the
                // prepared ID are passed as base type and base entry.
                ok = WrtiteStockTransfer(arrivo, negozio.BpAssociato, destinazione, testata, righe, azienda, out docNum, addonType, out righeScritte,
                    "", "", ((int)BoObjectTypes.oStockTransfer).ToString(), documento) > 0;
            }
            if (!ok)
            {
                // On failure nothing is registered or deleted, so the document stays available to
                // be reconciled again.
                EseguiComando("UPDATE [4S_DA_RISCONTRARE] SET TRATTATO = 'N' WHERE ID = @id", "id", documento);
                return false;
            }

            // This key copy is what hides the transfer from later to-reconcile lists; it selects
            // from the prepared row, so it must run before that row is deleted.
            int registrati = EseguiComando(@"INSERT INTO [4S_RISCONTRATI] (cd_magcap, cd_tipdoc, numdoc, Collo, datadoc, cd_magDes)
                                             SELECT cd_magcap, cd_tipdoc, numdoc, Collo, datadoc, cd_magDes FROM [4S_DA_RISCONTRARE] WHERE ID = @id", "id", documento);
            if (registrati <= 0)
            {
                // A missing registration is only logged; the prepared rows are deleted all the
                // same.
                Logger.Log("Il riscontro numero " + documento + " non è stato registrato");
            }
            EseguiComando("DELETE FROM [4S_DARISCONTRARE_R] WHERE DocEntry = @id", "id", documento);
            EseguiComando("DELETE FROM [4S_DA_RISCONTRARE] WHERE ID = @id", "id", documento);

            // Merce mancante: torna dal negozio al magazzino d'arrivo; merce in più: va dal magazzino d'arrivo al negozio.
            DataRow[] mancanti = righe.Select("Qta > QtaRiscontro", "ItemCode");
            // Both selections are taken on the original quantities; the arrays hold the same row
            // objects, so they see the differences written below.
            DataRow[] eccedenti = righe.Select("Qta < QtaRiscontro", "ItemCode");
            foreach (DataRow row in righe.Rows)
            {
                // Qta becomes the absolute difference, e.g. Qta 5 and QtaRiscontro 3 give a
                // missing 2, Qta 2 and QtaRiscontro 4 an excess 2; equal rows become 0 but are in
                // neither array.
                row["Qta"] = Math.Abs(Convert.ToDecimal(row["QtaRiscontro"]) - Convert.ToDecimal(row["Qta"]));
            }
            string baseType = ((int)BoObjectTypes.oStockTransfer).ToString();
            if (mancanti.Length > 0)
            {
                // Both orders are written unapproved and linked to the prepared ID; a failure here
                // makes the method return false although the transfer and the registration are
                // already done.
                ok &= WriteOrdineTrasferimento(BoYesNoEnum.tNO, arrivo.BpAssociato, note, destinazione, mancanti, azienda, addonType, "", "", baseType, documento, false);
            }
            if (eccedenti.Length > 0)
            {
                ok &= WriteOrdineTrasferimento(BoYesNoEnum.tNO, negozio.BpAssociato, note, arrivo.WhsCode, eccedenti, azienda, addonType, "", "", baseType, documento, false);
            }
            return ok;
        }

        #endregion

        #region Ordini d'acquisto e B2C

        /// <summary>
        /// Ordini d'acquisto aperti con righe da ricevere nel negozio.
        /// </summary>
        public virtual DataTable GetAllOrdDaRiscontrare(int SOAID, string ObjType)
        {
            // With no ObjType given, purchase orders are listed under the label Ordine.
            return DocumentiAperti(string.IsNullOrEmpty(ObjType) ? ((int)BoObjectTypes.oPurchaseOrders).ToString() : ObjType, SOAID, "Ordine");
        }

        /// <summary>
        /// Righe aperte dell'ordine d'acquisto per il negozio.
        /// </summary>
        public virtual DataTable GetDettaglioOrdDaRiscontrareWithObjType(int SOAID, int docEntry, AddOnType addonType, string ObjType)
        {
            // Lines come from the document's own table, with no size data.
            return RigheAperte(ObjType, docEntry, SOAID);
        }

        /// <summary>
        /// Righe di una lista logistica (ObjType 10005) da ricevere nel negozio, per taglia.
        /// </summary>
        public DataTable GetDettaglioOrdDaRiscontrareFromListe(int soaid, int docEntry, AddOnType addonType, string objType)
        {
            // The warehouse column is the shop's, not one read from the list; size data come from
            // the list's INDTAG, Frazione is 0 and DocNum repeats DOCENTRY.
            string query = @"SELECT @whscode AS whscode, @objtype AS ObjType, l.DOCENTRY AS docentry, l.LineNum, l.ItemCode, ISNULL(i.ItemName, '') AS ItemName,
                                    CAST(l.Quantity AS int) AS Qta, ISNULL(t.Misura, '') AS Misura, ISNULL(l.INDTAG, 0) AS INDTAG, ISNULL(t.CODTAG, '') AS CODTAG,
                                    ISNULL(s1.REFERENZA, '') AS REFERENZA, ISNULL(s1.COLORE, '') AS COLORE, ISNULL(s1.VARIANTE, '') AS VARIANTE,
                                    0 AS Frazione, l.DOCENTRY AS DocNum, 'Ok' AS Messaggio, l.LineNum AS NumRiga, ISNULL(l.CodNum, '') AS Barcode,
                                    ISNULL(l.dalmagaz, '') AS FromWhsCode
                             FROM PELBEVO_DOCMIS_LISTE l
                             LEFT JOIN OITM i ON i.ItemCode = l.ItemCode
                             LEFT JOIN PELBEVO_OITM_S1 s1 ON s1.ItemCode = l.ItemCode
                             LEFT JOIN PELBEVO_TAGLIE t ON t.CodTagOpe = s1.CodTagOpe AND t.IndTag = l.INDTAG
                             WHERE l.DOCENTRY = @docentry AND l.ObjType = @tipo
                             ORDER BY l.LineNum, l.INDTAG";
            int tipo;
            // A non-numeric objType gives tipo 0, so only lists stored with ObjType 0 match.
            return LeggiTabella(query, "RIGHE", "whscode", GetMagazzino(soaid) ?? "", "objtype", objType ?? "", "docentry", docEntry,
                "tipo", int.TryParse(objType, out tipo) ? tipo : 0);
        }

        /// <summary>
        /// Ricevimento dell'ordine: TESTATA(Documento, ObjType) e RIGHE(ItemCode, QtaRiscontro, LineNum...) diventano
        /// un'entrata merci da fornitore sulle righe dell'ordine. Restituisce il DocEntry dell'entrata.
        /// </summary>
        public virtual int WriteRiscontroOrdWithObjType(DataTable testata, DataTable righe, int SOAID, out int docNum, string azienda, AddOnType addonType)
        {
            // The base lines become a purchase delivery note in the shop's warehouse.
            return ScriviDaDocumento(testata, righe, SOAID, azienda, BoObjectTypes.oPurchaseDeliveryNotes, out docNum);
        }

        /// <summary>
        /// Ordini B2C (ordini cliente, o il tipo indicato) aperti con righe da consegnare nel negozio.
        /// </summary>
        public DataTable GetAllOrdB2C(int soaid, string objType)
        {
            // With no objType given, sales orders are listed under the label Ordine B2C.
            return DocumentiAperti(string.IsNullOrEmpty(objType) ? ((int)BoObjectTypes.oOrders).ToString() : objType, soaid, "Ordine B2C");
        }

        /// <summary>
        /// Consegne B2C (o il tipo indicato) fatte dal negozio e ancora rendibili.
        /// </summary>
        public DataTable GetAllResiB2C(int soaid, string objType)
        {
            // With no objType given, deliveries are listed under the label Reso B2C.
            return DocumentiAperti(string.IsNullOrEmpty(objType) ? ((int)BoObjectTypes.oDeliveryNotes).ToString() : objType, soaid, "Reso B2C");
        }

        public DataTable GetDettaglioOrdB2CDaRiscontrareWithObjType(int soaid, int docEntry, AddOnType addonType, string objType)
        {
            // Same line query as for purchase orders.
            return RigheAperte(objType, docEntry, soaid);
        }

        public DataTable GetDettaglioOrdB2CDaRiscontrareFromListe(int soaid, int docEntry, AddOnType addonType, string objType)
        {
            return GetDettaglioOrdDaRiscontrareFromListe(soaid, docEntry, addonType, objType);
        }

        /// <summary>
        /// Riscontro B2C: dall'ordine cliente la consegna, dalla consegna il reso, dalla fattura la nota di credito.
        /// </summary>
        public int WriteRiscontroOrdB2CWithObjType(DataTable testata, DataTable righe, int soaid, out int outDocEntry, string azienda, AddOnType addonType)
        {
            // The base document type decides what is created; any other type is rejected before
            // anything is written.
            string objType = testata.Rows[0]["ObjType"].ToString();
            BoObjectTypes destinazione;
            switch (objType)
            {
                case "17": destinazione = BoObjectTypes.oDeliveryNotes; break;
                case "15": destinazione = BoObjectTypes.oReturns; break;
                case "13": destinazione = BoObjectTypes.oCreditNotes; break;
                default: throw new Exception("Tipo documento B2C non gestito: " + objType);
            }
            int docNum;
            int docEntry = ScriviDaDocumento(testata, righe, soaid, azienda, destinazione, out docNum);
            // outDocEntry receives the number given back through docNum, while the method returns
            // ScriviDaDocumento's result.
            outDocEntry = docNum;
            return docEntry;
        }

        /// <summary>
        /// Documenti SAP aperti del tipo con righe aperte nel magazzino del negozio.
        /// </summary>
        private DataTable DocumentiAperti(string objType, int soaid, string tipo)
        {
            // The prefix builds both table names: a prefix P reads header OP and lines P1.
            string tabella = TabellaDocumento(objType);
            // One row per open document, with TotQta summing the OpenQty of its open lines in the
            // shop's warehouse only.
            string query = @"SELECT h.DocEntry, h.DocNum, h.CardCode, h.CardName, 0 AS Collo, h.DocDate, r.WhsCode AS WhsFrom, ISNULL(w.WhsName, '') AS WhsName,
                                    SUM(r.OpenQty) AS TotQta, @objtype AS ObjType, @tipo AS Tipo
                             FROM O" + tabella + " h JOIN " + tabella + @"1 r ON r.DocEntry = h.DocEntry
                             LEFT JOIN OWHS w ON w.WhsCode = r.WhsCode
                             WHERE h.DocStatus = 'O' AND r.WhsCode = @whscode AND r.OpenQty > 0
                             GROUP BY h.DocEntry, h.DocNum, h.CardCode, h.CardName, h.DocDate, r.WhsCode, w.WhsName
                             ORDER BY h.DocDate, h.DocEntry";
            return LeggiTabella(query, "TESTATE", "objtype", objType, "tipo", tipo, "whscode", GetMagazzino(soaid) ?? "");
        }

        /// <summary>
        /// Righe aperte del documento SAP nel magazzino del negozio.
        /// </summary>
        private DataTable RigheAperte(string objType, int docEntry, int soaid)
        {
            string tabella = TabellaDocumento(objType);
            // These documents carry no size, so Misura, INDTAG and CODTAG are fixed empty values.
            string query = @"SELECT r.WhsCode AS whscode, @objtype AS ObjType, r.DocEntry AS docentry, r.LineNum, r.ItemCode, ISNULL(i.ItemName, r.Dscription) AS ItemName,
                                    CAST(r.OpenQty AS int) AS Qta, '' AS Misura, 0 AS INDTAG, '' AS CODTAG, ISNULL(s1.REFERENZA, '') AS REFERENZA,
                                    ISNULL(s1.COLORE, '') AS COLORE, ISNULL(s1.VARIANTE, '') AS VARIANTE, 0 AS Frazione, h.DocNum, 'Ok' AS Messaggio,
                                    r.LineNum AS NumRiga, '' AS Barcode
                             FROM " + tabella + "1 r JOIN O" + tabella + @" h ON h.DocEntry = r.DocEntry
                             LEFT JOIN OITM i ON i.ItemCode = r.ItemCode
                             LEFT JOIN PELBEVO_OITM_S1 s1 ON s1.ItemCode = r.ItemCode
                             WHERE r.DocEntry = @docentry AND r.WhsCode = @whscode AND r.OpenQty > 0
                             ORDER BY r.LineNum";
            return LeggiTabella(query, "RIGHE", "objtype", objType, "docentry", docEntry, "whscode", GetMagazzino(soaid) ?? "");
        }

        /// <summary>
        /// Scrive il documento SAP di destinazione sulle righe del documento base (TESTATA.Documento, TESTATA.ObjType)
        /// con le quantità riscontrate (QtaRiscontro, o Qta) nel magazzino del negozio.
        /// </summary>
        private int ScriviDaDocumento(DataTable testata, DataTable righe, int soaid, string azienda, BoObjectTypes destinazione, out int docNum)
        {
            // Documento is the SAP DocEntry of the base document here, not a prepared row ID.
            int documento = Convert.ToInt32(testata.Rows[0]["Documento"]);
            string objType = testata.Rows[0]["ObjType"].ToString();
            // The new document takes the business partner of the base document; TabellaDocumento
            // also rejects a non-numeric ObjType before it is used below.
            DataTable intestazione = LeggiTabella("SELECT CardCode FROM O" + TabellaDocumento(objType) + " WHERE DocEntry = @docentry", "TESTATA", "docentry", documento);
            if (intestazione.Rows.Count == 0)
            {
                throw new Exception("Documento " + objType + "/" + documento + " non trovato");
            }
            // Each line carries BaseType, BaseEntry and BaseLine so the new document is built on
            // the original lines.
            DataTable righeDoc = new DataTable("PELBEVO_DOCUMENT_LINE");
            righeDoc.Columns.Add("ItemCode", typeof(string));
            righeDoc.Columns.Add("Quantity", typeof(decimal));
            righeDoc.Columns.Add("BaseType", typeof(int));
            righeDoc.Columns.Add("BaseEntry", typeof(int));
            righeDoc.Columns.Add("BaseLine", typeof(int));
            foreach (DataRow row in righe.Rows)
            {
                // QtaRiscontro is used when the column exists, otherwise Qta; lines with zero or
                // negative quantity are skipped, e.g. QtaRiscontro 0 leaves that line out.
                decimal qta = Convert.ToDecimal(righe.Columns.Contains("QtaRiscontro") ? row["QtaRiscontro"] : row["Qta"]);
                if (qta > 0)
                {
                    // int.Parse cannot fail here, because TabellaDocumento has already required
                    // objType to be numeric.
                    righeDoc.Rows.Add(row["ItemCode"], qta, int.Parse(objType), documento, Convert.ToInt32(row["LineNum"]));
                }
            }
            DataTable testataDoc = new DataTable("PELBEVO_DOCUMENT");
            testataDoc.Columns.Add("CardCode", typeof(string));
            testataDoc.Rows.Add(intestazione.Rows[0]["CardCode"]);
            // The document is written in the shop's warehouse with BoYesNoEnum.tNO.
            return ScriviDocumentoSAP(destinazione, testataDoc, righeDoc, azienda, GetMagazzino(soaid), BoYesNoEnum.tNO, "", out docNum);
        }

        private static string TabellaDocumento(string objType)
        {
            int tipo;
            // The table name is concatenated into SQL, so only prefixes returned by
            // GetDBFromObjType for a numeric type are accepted; anything else throws.
            string tabella = int.TryParse(objType, out tipo) ? EtichetteBL.GetDBFromObjType(tipo) : "";
            if (string.IsNullOrEmpty(tabella))
            {
                throw new Exception("Tipo documento non gestito: " + objType);
            }
            return tabella;
        }

        #endregion
    }
}
