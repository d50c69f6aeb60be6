/*
 * Writes SAP Business One documents through the DI API for the store-side flows, and reads the
 * open quantities that feed them. Every Write method ends in ScriviDocumentoSAP, passing a
 * document type, an optional default warehouse, a borrowed flag and a purchase campaign. The
 * repair variants first fill blank line warehouses with the store warehouse and then delegate.
 * ScriviDocumentoSAP borrows a Company from CompanyManager, builds the document from the first
 * header row and every line row, adds it and releases the Company, then reads the DocNum back by
 * SQL and inserts an extension row. The list methods run parameterised queries through
 * LeggiTabella and return the result compressed by DataUtils.GetZipFromTable.
 */
using System;
using System.Data;
using System.Data.Common;
using SAPbobsCOM;
using BelvaTro.BusinessLayer;
using BelvaTro.BusinessObjects;
using BelvaTro.Common.Business;
using BelvaTro.Common.Data;
using BelvaTro.Common.Logging;
using BelvaTro.Common.SAP;

namespace BelvaTro.BusinessLayer.Server
{
    /// <summary>
    /// Documenti SAP scritti dai negozi tramite DI API: fattura pro-forma, nota di credito, consegna, entrata merce
    /// da fornitore, reso a fornitore, carico e scarico generico, ordine cliente; merce da consegnare e righe ordini fornitore.
    /// Ogni scrittura restituisce il DocEntry del documento (-1 in errore, con l'errore in ValidationErrors) e in uscita il DocNum.
    /// </summary>
    public partial class WarehousesBL
    {
        /// <summary>
        /// No default warehouse is passed, so a line without its own WhsCode is sent with no
        /// warehouse code, and the borrowed flag has no effect because it is applied only to
        /// delivery notes.
        /// </summary>
        public int WriteFatturaProForma(DataTable testata, DataTable righe, string azienda, out int outDocEntry, AddOnType addonType)
        {
            return ScriviDocumentoSAP(BoObjectTypes.oInvoices, testata, righe, azienda, null, BoYesNoEnum.tNO, null, out outDocEntry);
        }

        public int WriteNotaCreditoVendita(DataTable testata, DataTable righe, string azienda, out int outDocEntry, AddOnType addonType)
        {
            return ScriviDocumentoSAP(BoObjectTypes.oCreditNotes, testata, righe, azienda, null, BoYesNoEnum.tNO, null, out outDocEntry);
        }

        public int WriteConsegna(DataTable testata, DataTable righe, string azienda, out int outDocEntry, AddOnType addonType)
        {
            // This is the only plain writer whose document type makes ScriviDocumentoSAP set
            // Borrowed, here always to tNO.
            return ScriviDocumentoSAP(BoObjectTypes.oDeliveryNotes, testata, righe, azienda, null, BoYesNoEnum.tNO, null, out outDocEntry);
        }

        /// <summary>
        /// Entrata merce da fornitore (documento 20); le righe possono riferire l'ordine fornitore (BaseType 22).
        /// </summary>
        public int WriteCarico(DataTable testata, DataTable righe, string azienda, out int outDocEntry, AddOnType addonType)
        {
            // Lines with BaseEntry > 0 are linked to the order line; once stored, those PDN1 lines
            // are what GetListRigheOrdiniFornitore subtracts from the ordered quantity.
            return ScriviDocumentoSAP(BoObjectTypes.oPurchaseDeliveryNotes, testata, righe, azienda, null, BoYesNoEnum.tNO, null, out outDocEntry);
        }

        public int WriteResoFornitore(DataTable testata, DataTable righe, string azienda, out int outDocEntry, AddOnType addonType)
        {
            return ScriviDocumentoSAP(BoObjectTypes.oPurchaseReturns, testata, righe, azienda, null, BoYesNoEnum.tNO, null, out outDocEntry);
        }

        /// <summary>
        /// Reso al fornitore della merce rientrata da riparazione: è un reso fornitore (documento 21).
        /// </summary>
        public int WriteResoFornitoreDaRiparazione(DataTable testata, DataTable righe, string azienda, out int outDocEntry, AddOnType addonType)
        {
            // It delegates instead of calling ScriviDocumentoSAP directly, so it writes exactly
            // the same document type as WriteResoFornitore.
            return WriteResoFornitore(testata, righe, azienda, out outDocEntry, addonType);
        }

        /// <summary>
        /// Virtual, and the repair variant calls it through the virtual method, so an override here
        /// also changes WriteCaricoGenericoPerRiparazione.
        /// </summary>
        public virtual int WriteCaricoGenerico(DataTable testata, DataTable righe, string azienda, out int docNum, AddOnType addonType)
        {
            return ScriviDocumentoSAP(BoObjectTypes.oInventoryGenEntry, testata, righe, azienda, null, BoYesNoEnum.tNO, null, out docNum);
        }

        public virtual int WriteUscitaGenerica(DataTable testata, DataTable righe, string azienda, out int docNum, AddOnType addonType)
        {
            return ScriviDocumentoSAP(BoObjectTypes.oInventoryGenExit, testata, righe, azienda, null, BoYesNoEnum.tNO, null, out docNum);
        }

        /// <summary>
        /// Carico generico della merce rientrata da riparazione nel magazzino del negozio (righe senza magazzino).
        /// </summary>
        public int WriteCaricoGenericoPerRiparazione(int soaid, DataTable testata, DataTable righe, string azienda, out int outDocEntry, AddOnType addonType)
        {
            // This mutates the caller's righe table: blank or missing WhsCode values are filled
            // before the write, and an added WhsCode column stays on the table afterwards.
            ImpostaMagazzinoRighe(righe, GetMagazzino(soaid));
            return WriteCaricoGenerico(testata, righe, azienda, out outDocEntry, addonType);
        }

        /// <summary>
        /// Uscita generica della merce inviata in riparazione dal magazzino del negozio (righe senza magazzino).
        /// </summary>
        public int WriteUscitaGenericaPerRiparazione(int soaid, DataTable testata, DataTable righe, string azienda, out int outDocEntry, AddOnType addonType)
        {
            // Same step as the load variant: lines that already name a warehouse keep it, and only
            // empty ones take the store warehouse.
            ImpostaMagazzinoRighe(righe, GetMagazzino(soaid));
            return WriteUscitaGenerica(testata, righe, azienda, out outDocEntry, addonType);
        }

        /// <summary>
        /// Ordine cliente (17) o, se objTypeDoc è la consegna, consegna in prestito (borrowed): cliente, commenti e
        /// magazzino del negozio; la campagna acquisti (se data) va sull'estensione del documento.
        /// </summary>
        public int WriteOrdineCliente(BoYesNoEnum borrowed, string cardCode, string commenti, string whsCode, DataTable righe, string azienda, AddOnType addonType, string numAtCard, string campacq, out int outDocEntry, BoObjectTypes objTypeDoc)
        {
            // The one-row header carries only CardCode, Comments and NumAtCard, so
            // ScriviDocumentoSAP leaves TaxDate, DocDueDate, SlpCode and Causale unset, because
            // Valore returns null for missing columns.
            DataTable testata = new DataTable("PELBEVO_DOCUMENT");
            testata.Columns.Add("CardCode", typeof(string));
            testata.Columns.Add("Comments", typeof(string));
            testata.Columns.Add("NumAtCard", typeof(string));
            testata.Rows.Add(cardCode, commenti, numAtCard);
            // whsCode is only the fallback for lines without a warehouse, borrowed takes effect
            // only when objTypeDoc is oDeliveryNotes, and a non-empty campacq is stored in
            // PELBEVO_DOC_S1.
            return ScriviDocumentoSAP(objTypeDoc, testata, righe, azienda, whsCode, borrowed, campacq, out outDocEntry);
        }

        /// <summary>
        /// Codice della campagna acquisti che comprende la data (PELBEVO_CAMPACQU, DAL..AL); "" se nessuna.
        /// </summary>
        public string GetCampAcquisti(DateTime taxdate)
        {
            // A date matches when DAL <= date <= AL, with both ends inclusive; if ranges overlap,
            // ORDER BY DAL DESC makes the campaign that started latest win.
            string query = "SELECT TOP 1 CODE FROM PELBEVO_CAMPACQU WHERE DAL <= @data AND AL >= @data ORDER BY DAL DESC";
            using (DbCommand cmd = database.GetSqlStringCommand(query))
            {
                // Only the date part is bound, so a taxdate carrying a time of day still matches a
                // campaign whose AL is that same day at midnight.
                database.AddInParameter(cmd, "data", DbType.DateTime, taxdate.Date);
                // When ReadString yields null, for example because no campaign matches, the result
                // becomes an empty string, so callers can test it with string.IsNullOrEmpty.
                return DataUtils.ReadString(database.ExecuteScalar(cmd), false, true) ?? "";
            }
        }

        /// <summary>
        /// Righe delle fatture pro-forma del cliente non ancora consegnate (quantità fatturata meno quella già
        /// consegnata con consegne che le riferiscono).
        /// </summary>
        public byte[] GetListMerceDaConsegnareDaProforma(int soaid, string cardCode)
        {
            // The correlated subquery sums the DLN1 lines with BaseType 13 whose BaseEntry and
            // BaseLine point to this invoice line; ISNULL makes it 0 when nothing was delivered.
            // Example: 5 invoiced and 2 delivered give QtaDaConsegnare 3, while 5 delivered give 0
            // and the WHERE drops the line.
            string query = @"SELECT T.DocEntry, T.DocNum, T.DocDate, T.CardCode, T.CardName, R.LineNum, R.ItemCode, R.Dscription, R.WhsCode,
                                    R.Price, R.Quantity, R.Quantity - ISNULL((SELECT SUM(D.Quantity) FROM DLN1 D WHERE D.BaseType = 13 AND D.BaseEntry = R.DocEntry AND D.BaseLine = R.LineNum), 0) AS QtaDaConsegnare
                             FROM OINV T INNER JOIN INV1 R ON R.DocEntry = T.DocEntry
                             WHERE T.CardCode = @cardCode AND T.CANCELED = 'N'
                               AND R.Quantity - ISNULL((SELECT SUM(D.Quantity) FROM DLN1 D WHERE D.BaseType = 13 AND D.BaseEntry = R.DocEntry AND D.BaseLine = R.LineNum), 0) > 0
                             ORDER BY T.DocEntry, R.LineNum";
            // Parameters go in name/value pairs, so @cardCode is bound as a string.
            return LeggiTabellaZip(query, "MERCE_DA_CONSEGNARE", "cardCode", cardCode);
        }

        /// <summary>
        /// Righe aperte degli ordini al fornitore (quantità ordinata meno quella già entrata con entrate merce che le riferiscono).
        /// </summary>
        public byte[] GetListRigheOrdiniFornitore(int soaid, string codiceFornitore, AddOnType addonType)
        {
            // Same pattern on purchase orders: PDN1 lines with BaseType 22 that reference the
            // order line are subtracted, only open (DocStatus 'O') and not cancelled orders count,
            // and exhausted lines are dropped. Example: 10 ordered and 4 received give QtaAperta
            // 6.
            string query = @"SELECT T.DocEntry, T.DocNum, T.DocDate, T.DocDueDate, T.CardCode, T.CardName, R.LineNum, R.ItemCode, R.Dscription, R.WhsCode,
                                    R.Price, R.Quantity, R.Quantity - ISNULL((SELECT SUM(P.Quantity) FROM PDN1 P WHERE P.BaseType = 22 AND P.BaseEntry = R.DocEntry AND P.BaseLine = R.LineNum), 0) AS QtaAperta
                             FROM OPOR T INNER JOIN POR1 R ON R.DocEntry = T.DocEntry
                             WHERE T.CardCode = @cardCode AND T.CANCELED = 'N' AND T.DocStatus = 'O'
                               AND R.Quantity - ISNULL((SELECT SUM(P.Quantity) FROM PDN1 P WHERE P.BaseType = 22 AND P.BaseEntry = R.DocEntry AND P.BaseLine = R.LineNum), 0) > 0
                             ORDER BY T.DocEntry, R.LineNum";
            return LeggiTabellaZip(query, "RIGHE_ORDINI_FORNITORE", "cardCode", codiceFornitore);
        }

        /// <summary>
        /// Esegue la query con i parametri stringa (nome, valore, ...) e restituisce la tabella zippata.
        /// </summary>
        protected byte[] LeggiTabellaZip(string query, string nomeTabella, params object[] parametri)
        {
            // The table name given here is the name the compressed payload carries, for example
            // MERCE_DA_CONSEGNARE.
            DataTable dt = LeggiTabella(query, nomeTabella, parametri);
            return DataUtils.GetZipFromTable(dt);
        }

        protected DataTable LeggiTabella(string query, string nomeTabella, params object[] parametri)
        {
            DataTable dt = new DataTable(nomeTabella);
            using (DbCommand cmd = database.GetSqlStringCommand(query))
            {
                // Reads parametri in pairs (name, value), and the i + 1 bound ignores a trailing
                // name with no value. Example: ("IDInv", 5, "Itemcode", "A1") binds @IDInv as
                // Int32 5 and @Itemcode as String "A1".
                for (int i = 0; i + 1 < parametri.Length; i += 2)
                {
                    object valore = parametri[i + 1];
                    // The DbType comes from the runtime type of the value: int, long and DateTime
                    // map directly, and everything else, including decimal, bool and null, is
                    // bound as String.
                    DbType tipo = valore is int ? DbType.Int32 : valore is long ? DbType.Int64 : valore is DateTime ? DbType.DateTime : DbType.String;
                    // Names must be strings or the cast throws InvalidCastException; a null value
                    // is sent as DBNull, so the SQL sees NULL.
                    database.AddInParameter(cmd, (string)parametri[i], tipo, valore ?? DBNull.Value);
                }
                using (IDataReader reader = database.ExecuteReader(cmd))
                {
                    dt.Load(reader);
                }
            }
            // The name is set again after Load so the returned table always carries the requested
            // name.
            dt.TableName = nomeTabella;
            return dt;
        }

        private static void ImpostaMagazzinoRighe(DataTable righe, string whsCode)
        {
            // Adding the column when it is missing lets the loop below index it without throwing.
            if (!righe.Columns.Contains("WhsCode"))
                righe.Columns.Add("WhsCode", typeof(string));
            foreach (DataRow riga in righe.Rows)
            {
                // Only DBNull or whitespace-only values are replaced; a row that already names a
                // warehouse keeps it.
                if (riga["WhsCode"] == DBNull.Value || riga["WhsCode"].ToString().Trim().Equals(""))
                    riga["WhsCode"] = whsCode;
            }
        }

        private static object Valore(DataRow riga, string colonna)
        {
            // A null row, a missing column and DBNull all collapse into one null result, so
            // callers can chain ?? for fallbacks and treat every input column as optional.
            if (riga == null || !riga.Table.Columns.Contains(colonna) || riga[colonna] == DBNull.Value)
                return null;
            return riga[colonna];
        }

        /// <summary>
        /// Scrive un documento SAP dalle tabelle PELBEVO_DOCUMENT / PELBEVO_DOCUMENT_LINE e ne registra l'estensione
        /// (PELBEVO_DOC_S1, con la campagna acquisti). Restituisce il DocEntry, -1 in errore.
        /// </summary>
        protected int ScriviDocumentoSAP(BoObjectTypes tipo, DataTable testata, DataTable righe, string azienda, string whsCode, BoYesNoEnum borrowed, string campacq, out int docNum)
        {
            // The out value starts at -1, so every early return reports failure the same way.
            docNum = -1;
            this.ValidationErrors.Clear();

            // This check runs before taking a Company, so a document with no lines never borrows
            // one.
            if (righe == null || righe.Rows.Count == 0)
            {
                this.ValidationErrors.Add(new ValidationError("WHSDOC01", "Il documento non ha righe"));
                return -1;
            }

            // The Company is shared through CompanyManager and must be handed back with
            // ReleaseCompany, which the finally below does on every path once the try is entered.
            CompanyManager.CompanyBean bean = CompanyManager.GetInstance().GetCompany(azienda);
            if (bean == null)
            {
                this.ValidationErrors.Add(new ValidationError("WHSDOC02", "Company SAP " + azienda + " non disponibile"));
                return -1;
            }

            int docEntry = -1;
            try
            {
                Documents doc = (Documents)bean.Company.GetBusinessObject(tipo);
                // Only the first header row is used; with no header table or no rows, t is null
                // and every header field is skipped, so the document is built from the lines
                // alone.
                DataRow t = testata != null && testata.Rows.Count > 0 ? testata.Rows[0] : null;

                object v;
                if ((v = Valore(t, "CardCode")) != null) doc.CardCode = v.ToString();
                // TaxDate and DocDueDate are cast directly, so those columns must hold DateTime
                // values, while SlpCode goes through Convert.ToInt32.
                if ((v = Valore(t, "TaxDate")) != null) doc.TaxDate = (DateTime)v;
                if ((v = Valore(t, "DocDueDate")) != null) doc.DocDueDate = (DateTime)v;
                if ((v = Valore(t, "NumAtCard")) != null) doc.NumAtCard = v.ToString();
                if ((v = Valore(t, "SlpCode")) != null) doc.SalesPersonCode = Convert.ToInt32(v);
                if ((v = Valore(t, "Comments")) != null) doc.Comments = v.ToString();
                if ((v = Valore(t, "Causale")) != null) doc.JournalMemo = v.ToString();
                if (tipo == BoObjectTypes.oDeliveryNotes) doc.Borrowed = borrowed;
                // An explicit campacq argument wins; the header's U_CAMPACQU is read only when the
                // argument is null or empty.
                if (string.IsNullOrEmpty(campacq) && (v = Valore(t, "U_CAMPACQU")) != null) campacq = v.ToString();

                for (int i = 0; i < righe.Rows.Count; i++)
                {
                    DataRow r = righe.Rows[i];
                    // The DI API Lines object starts positioned on one line, so Add is called only
                    // from the second row on.
                    if (i > 0) doc.Lines.Add();
                    // ItemCode is the only line column read with a plain indexer, so the righe
                    // table must contain it.
                    doc.Lines.ItemCode = DataUtils.ReadString(r["ItemCode"], false, true);
                    // Dscription is preferred, and ItemName is the fallback column for the
                    // description.
                    if ((v = Valore(r, "Dscription") ?? Valore(r, "ItemName")) != null) doc.Lines.ItemDescription = v.ToString();
                    v = Valore(r, "Quantity") ?? Valore(r, "Qta");
                    // The quantity comes from Quantity, or from Qta when Quantity is absent or
                    // DBNull; with neither it is 0. Example: a row with only Qta = 3 sends 3.0.
                    doc.Lines.Quantity = v != null ? Convert.ToDouble(v) : 0;
                    if ((v = Valore(r, "UnitePrice")) != null) doc.Lines.UnitPrice = Convert.ToDouble(v);
                    if ((v = Valore(r, "PriceAfVat")) != null) doc.Lines.PriceAfterVAT = Convert.ToDouble(v);
                    if ((v = Valore(r, "DiscPrcnt")) != null) doc.Lines.DiscountPercent = Convert.ToDouble(v);
                    if ((v = Valore(r, "VatGroup")) != null) doc.Lines.VatGroup = v.ToString();
                    v = Valore(r, "WhsCode");
                    // The line's own WhsCode wins unless it is blank; otherwise the whsCode
                    // argument is used, and when both are empty no warehouse code is set.
                    string magRiga = v != null && !v.ToString().Trim().Equals("") ? v.ToString() : whsCode;
                    if (!string.IsNullOrEmpty(magRiga)) doc.Lines.WarehouseCode = magRiga;
                    if ((v = Valore(r, "BaseEntry")) != null && Convert.ToInt32(v) > 0)
                    {
                        doc.Lines.BaseType = Convert.ToInt32(Valore(r, "BaseType") ?? -1);
                        doc.Lines.BaseEntry = Convert.ToInt32(v);
                        doc.Lines.BaseLine = Convert.ToInt32(Valore(r, "BaseLine") ?? 0);
                    }
                    if ((v = Valore(r, "Text")) != null) doc.Lines.FreeText = v.ToString();
                }

                // Add returns 0 on success; any other value means the document was not added, and
                // GetLastError gives the code and message.
                if (doc.Add() != 0)
                {
                    int errCode;
                    string errMsg;
                    bean.Company.GetLastError(out errCode, out errMsg);
                    // The SAP error code becomes part of the validation code; for example, errCode
                    // -10 gives WHSDOC-10.
                    this.ValidationErrors.Add(new ValidationError("WHSDOC" + errCode.ToString(), errMsg));
                    return -1;
                }

                // GetNewObjectKey returns the key of the document just added as a string, and
                // parsing it gives the DocEntry.
                docEntry = int.Parse(bean.Company.GetNewObjectKey());
            }
            catch (Exception ex)
            {
                // Exceptions raised while building or adding the document are logged and turned
                // into WHSDOC03 instead of propagating.
                Logger.Error("WarehousesBL --> scrittura documento " + tipo.ToString() + ": " + ex.Message);
                this.ValidationErrors.Add(new ValidationError("WHSDOC03", ex.Message));
                return -1;
            }
            finally
            {
                // This runs on success, on the failed-Add return and after a caught exception, so
                // the Company is always handed back.
                CompanyManager.GetInstance().ReleaseCompany(bean);
            }

            // The header table name is "O" followed by what EtichetteBL.GetDBFromObjType returns
            // for the type. This read and the insert below run outside the try, after the release,
            // so an exception here reaches the caller although the document already exists in SAP.
            string tabella = "O" + EtichetteBL.GetDBFromObjType((int)tipo);
            using (DbCommand cmd = database.GetSqlStringCommand("SELECT DocNum FROM " + tabella + " WHERE DocEntry = @docEntry"))
            {
                database.AddInParameter(cmd, "docEntry", DbType.Int32, docEntry);
                docNum = DataUtils.ReadInt(database.ExecuteScalar(cmd));
            }

            // estensione del documento: provenienza (aggiornata dal servizio) e campagna acquisti
            string ins = "INSERT INTO PELBEVO_DOC_S1 (DocEntry, ObjType, CAMPACQU) VALUES (@docEntry, @objType, @campacq)";
            using (DbCommand cmd = database.GetSqlStringCommand(ins))
            {
                database.AddInParameter(cmd, "docEntry", DbType.Int32, docEntry);
                database.AddInParameter(cmd, "objType", DbType.Int32, (int)tipo);
                // A null or empty campaign is stored as NULL rather than as an empty string.
                database.AddInParameter(cmd, "campacq", DbType.String, string.IsNullOrEmpty(campacq) ? (object)DBNull.Value : campacq);
                database.ExecuteNonQuery(cmd);
            }

            // The return value is the DocEntry; the DocNum reaches the caller only through the out
            // parameter.
            return docEntry;
        }
    }
}
