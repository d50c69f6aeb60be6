/*
 * Writes SAP Business One warehouse transfers and transfer requests through the DI API, and reads
 * or updates the same SAP tables with parameterised SQL. The public entry points (the wrapper
 * overload, order fulfilment and intercompany moves) resolve the source and destination warehouses
 * and then call the core WrtiteStockTransfer. The core method builds the document inside
 * EseguiSuCompany, which borrows a Company for the azienda and always releases it. It then reads
 * back DocNum and adds a row to a side table. The query methods return zipped DataTables through
 * DataUtils. All of them share ValidationErrors and the class's database.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Linq;
using BelvaTro.BusinessObjects;
using BelvaTro.Common.Business;
using BelvaTro.Common.Data;
using BelvaTro.Common.Logging;
using BelvaTro.Common.SAP;
using Microsoft.Practices.EnterpriseLibrary.Common.Configuration;
using Microsoft.Practices.EnterpriseLibrary.Data;
using SAPbobsCOM;

namespace BelvaTro.BusinessLayer.Server
{
    /// <summary>
    /// Trasferimenti tra magazzini (SAP oStockTransfer), ordini di trasferimento (richieste di trasferimento SAP,
    /// oInventoryTransferRequest), articoli richiesti e movimenti intercompany.
    /// </summary>
    public partial class WarehousesBL
    {
        /// <summary>
        /// Object type code that order fulfilment passes to the core writer as its base object type
        /// argument.
        /// </summary>
        private const string ObjTypeOrdineTrasferimento = "1250000001";

        /// <summary>
        /// Trasferimento dal magazzino wExt al magazzino whsCode (cliente bpAssociato). Restituisce il DocEntry del
        /// trasferimento (o l'esito del sistema esterno con il layer cliente), -1 se non è stato scritto.
        /// </summary>
        public int WrtiteStockTransfer(WarehouseExt wExt, string bpAssociato, string whsCode, DataTable testata, DataTable righe, string azienda,
            ref int outDocEntry, AddOnType addonType, ref Dictionary<string, int> listIndtag)
        {
            // The core overload reads WExtFrom.WhsCode, so a null source warehouse is rejected
            // here with a readable message.
            if (wExt == null)
            {
                throw new Exception("Nessuna informazione estesa trovata per il magazzino di partenza");
            }
            int docNum;
            Dictionary<string, int> righeScritte;
            // outDocEntry receives the SAP DocNum that the core method reads back. The return
            // value is the DocEntry, or -1 on failure.
            int res = WrtiteStockTransfer(wExt, bpAssociato, whsCode, testata, righe, azienda, out docNum, addonType, out righeScritte, "", "", "", -1);
            outDocEntry = docNum;
            listIndtag = righeScritte;
            return res;
        }

        /// <summary>
        /// Scrive in SAP il trasferimento da WExtFrom a WhsTo con le righe (ItemCode, INDTAG, Qta). Con la colonna
        /// CONTROLLOGIACENZA in testata controlla prima la giacenza del magazzino di partenza. docNum è il numero del
        /// documento SAP, outLineNum la riga SAP di ogni articolo/taglia ("ItemCode|INDTAG").
        /// </summary>
        public virtual int WrtiteStockTransfer(WarehouseExt WExtFrom, string cardCode, string WhsTo, DataTable testata, DataTable righe, string azienda,
            out int docNum, AddOnType addonType, out Dictionary<string, int> outLineNum, string brand, string campAcquisti, string td1BaseObjType,
            int td1BaseDocEntry)
        {
            // Calls that share locker are serialised, so the stock check, the SAP add and the
            // follow-up SQL do not interleave with another write.
            lock (locker)
            {
                // The outputs are set first, so a failed write leaves docNum at -1 and an empty
                // dictionary.
                docNum = -1;
                outLineNum = new Dictionary<string, int>();
                ValidationErrors.Clear();

                // Only the presence of the column turns the check on; its value is never read.
                // Each row is compared alone against the full stock, so with stock 5, two rows of
                // 3 for the same item both pass.
                if (testata.Columns.Contains("CONTROLLOGIACENZA"))
                {
                    foreach (DataRow row in righe.Rows)
                    {
                        string itemCode = (string)row["ItemCode"];
                        decimal giacenza = GetGiacenzaMagazzino(itemCode, WExtFrom.WhsCode);
                        if (giacenza < Convert.ToDecimal(row["Qta"]))
                        {
                            throw new Exception("Giacenza mancante: Prodotto " + itemCode + ", taglia " + row["INDTAG"]);
                        }
                    }
                }

                // Missing header columns become empty strings, and a missing or DBNull DataDoc
                // becomes today.
                string causale = LeggiTestata(testata, "Causale");
                string numDocRetail = LeggiTestata(testata, "DocNum");
                DateTime dataDoc = testata.Columns.Contains("DataDoc") && testata.Rows[0]["DataDoc"] != DBNull.Value ? (DateTime)testata.Rows[0]["DataDoc"] : DateTime.Today;

                int docEntry = -1;
                List<string> chiavi = new List<string>();
                // The lambda runs inside EseguiSuCompany and fills the captured docEntry and
                // chiavi. An exception thrown in it reaches the caller after the Company is
                // released.
                string errore = EseguiSuCompany(azienda, company =>
                {
                    StockTransfer st = (StockTransfer)company.GetBusinessObject(BoObjectTypes.oStockTransfer);
                    st.CardCode = cardCode ?? "";
                    st.FromWarehouse = WExtFrom.WhsCode;
                    st.ToWarehouse = WhsTo;
                    st.DocDate = dataDoc;
                    st.Comments = causale;
                    st.UserFields.Fields.Item("U_NumDocRetail").Value = numDocRetail;
                    st.UserFields.Fields.Item("U_Causale").Value = causale;
                    // A new SAP document already holds one current line, so Lines.Add is called
                    // only before the second and later filled lines. If every quantity is zero,
                    // st.Add runs with no filled line and SAP decides the outcome.
                    bool prima = true;
                    foreach (DataRow row in righe.Rows)
                    {
                        decimal qta = Convert.ToDecimal(row["Qta"]);
                        // Skipped rows get no entry in chiavi, so chiavi keeps the same order as
                        // the lines actually added.
                        if (qta == 0)
                        {
                            continue;
                        }
                        if (!prima)
                        {
                            st.Lines.Add();
                        }
                        prima = false;
                        // A missing INDTAG column or a DBNull value gives size index 0. This is
                        // the same 0 that the chiavi key and U_INDTAG receive.
                        int indTag = righe.Columns.Contains("INDTAG") && row["INDTAG"] != DBNull.Value ? Convert.ToInt32(row["INDTAG"]) : 0;
                        st.Lines.ItemCode = (string)row["ItemCode"];
                        // The sign is dropped, so -4 is written as 4 and goods always move from
                        // FromWarehouse to WhsTo.
                        st.Lines.Quantity = (double)Math.Abs(qta);
                        st.Lines.FromWarehouseCode = WExtFrom.WhsCode;
                        st.Lines.WarehouseCode = WhsTo;
                        st.Lines.UserFields.Fields.Item("U_INDTAG").Value = indTag;
                        // The key is the item code and size joined by a bar, for example "A100|3".
                        chiavi.Add(row["ItemCode"] + "|" + indTag);
                    }
                    int ret = st.Add();
                    if (ret == 0)
                    {
                        // GetNewObjectKey returns the key of the document just added, which here
                        // is its DocEntry as a string.
                        docEntry = int.Parse(company.GetNewObjectKey());
                    }
                    return ret;
                });
                // On failure the SAP message is kept in ValidationErrors and -1 is returned. No
                // side-table row is written.
                if (errore != null)
                {
                    ValidationErrors.Add(new ValidationError("SAP", "Errore nella scrittura del trasferimento: " + errore));
                    return -1;
                }

                // Each key maps to its zero-based position among the added lines. For duplicate
                // keys the last one wins: with rows A|1, B|2, A|1 the result is A|1→2 and B|2→1.
                for (int i = 0; i < chiavi.Count; i++)
                {
                    outLineNum[chiavi[i]] = i;
                }
                // DocNum is the user-visible number and can differ from DocEntry, which is the
                // internal key returned below.
                docNum = Convert.ToInt32(EseguiScalare("SELECT DocNum FROM OWTR WHERE DocEntry = @docentry", "docentry", docEntry));
                // Dati aggiuntivi del documento (campagna acquisti; la provenienza la scrive il servizio).
                EseguiComando("INSERT INTO PELBEVO_DOC_S1 (DocEntry, ObjType, CAMPACQU) VALUES (@docentry, @objtype, @campacqu)",
                    "docentry", docEntry, "objtype", (int)BoObjectTypes.oStockTransfer, "campacqu", campAcquisti ?? "");
                // The caller gets the DocEntry. docNum holds the document number.
                return docEntry;
            }
        }

        /// <summary>
        /// Vero se il trasferimento descritto dalla tabella (Causale, DataDoc, DocNum, WhsTo) dal magazzino WhsFrom è già
        /// stato scritto.
        /// </summary>
        public virtual bool CheckTransfRecordExists(DataTable dt, string WhsFrom)
        {
            // WhsTo is the destination code as given in the table. It is turned into the actual
            // destination warehouse before matching.
            string whsTo = LeggiTestata(dt, "WhsTo");
            WareHouseExtBL whExtBL = BLManager.GetInstance().GetBusinessManager<WareHouseExtBL>();
            whExtBL.SetDatabase(database);
            // If GetWarehouseExtDestinazione returns null, the read of destinazione.WhsCode below
            // throws.
            WarehouseExt destinazione = whExtBL.GetWarehouseExtDestinazione(whsTo);
            // Matches the fields the core writer stores: source in Filler, destination,
            // U_NumDocRetail, U_Causale and DocDate. A repeated header is therefore detected.
            string query = @"SELECT COUNT(*) FROM OWTR
                             WHERE Filler = @whsfrom AND ToWhsCode = @whsto AND ISNULL(U_NumDocRetail, '') = @docnum
                                   AND ISNULL(U_Causale, '') = @causale AND DocDate = @datadoc";
            // DataDoc is cast directly here, so a DBNull in that column throws instead of falling
            // back to today.
            object n = EseguiScalare(query, "whsfrom", WhsFrom, "whsto", destinazione.WhsCode, "docnum", LeggiTestata(dt, "DocNum"),
                "causale", LeggiTestata(dt, "Causale"), "datadoc", dt.Columns.Contains("DataDoc") ? (DateTime)dt.Rows[0]["DataDoc"] : DateTime.Today);
            return Convert.ToInt32(n) > 0;
        }

        /// <summary>
        /// Scrive un ordine di trasferimento (richiesta di trasferimento SAP) dal magazzino whsCode al negozio del
        /// cliente bpAssociato. approvato: ordine già approvato; richiesta: chiesto dal negozio (non da un riscontro).
        /// Le righe hanno ItemCode, Quantity o Qta, U_INDTAG o INDTAG ed eventualmente WhsCode (magazzino di partenza).
        /// </summary>
        public bool WriteOrdineTrasferimento(BoYesNoEnum approvato, string bpAssociato, string commenti, string whsCode, DataRow[] rows, string azienda,
            AddOnType addonType, string brand, string campAcquisti, string baseObjType, int baseEntry, bool richiesta)
        {
            ValidationErrors.Clear();
            // Empty input fails before any SAP company is borrowed.
            if (rows == null || rows.Length == 0)
            {
                ValidationErrors.Add(new ValidationError("WHSSRV", "Nessuna riga da trasferire"));
                return false;
            }
            WareHouseExtBL whExtBL = BLManager.GetInstance().GetBusinessManager<WareHouseExtBL>();
            whExtBL.SetDatabase(database);
            // The destination is the warehouse linked to the customer. Without one, nothing is
            // written.
            WarehouseExt destinazione = whExtBL.GetWarehouseExtFromBP(bpAssociato);
            if (destinazione == null)
            {
                ValidationErrors.Add(new ValidationError("WHSSRV", "Nessun magazzino associato al cliente " + bpAssociato));
                return false;
            }

            string errore = EseguiSuCompany(azienda, company =>
            {
                // The transfer request object is handled through the StockTransfer interface, so
                // it shares the header and line properties used by the core writer.
                StockTransfer ordine = (StockTransfer)company.GetBusinessObject(BoObjectTypes.oInventoryTransferRequest);
                ordine.CardCode = bpAssociato;
                ordine.FromWarehouse = whsCode;
                ordine.ToWarehouse = destinazione.WhsCode;
                ordine.DocDate = DateTime.Today;
                ordine.Comments = commenti ?? "";
                // The journal memo records whether the store asked for the goods or a count
                // difference created the request.
                ordine.JournalMemo = richiesta ? "Richiesta articoli" : "Differenze riscontro";
                // GetOrdiniTrasferimento filters on this Y/N flag and treats NULL as N.
                ordine.UserFields.Fields.Item("U_Approvato").Value = approvato == BoYesNoEnum.tYES ? "Y" : "N";
                ordine.UserFields.Fields.Item("U_BaseType").Value = baseObjType ?? "";
                ordine.UserFields.Fields.Item("U_BaseEntry").Value = baseEntry;
                // Unlike the core writer, rows with zero quantity are not skipped here. Every row
                // becomes a line.
                for (int i = 0; i < rows.Length; i++)
                {
                    DataRow row = rows[i];
                    if (i > 0)
                    {
                        ordine.Lines.Add();
                    }
                    // A non-empty string WhsCode on the row overrides the header source. Any other
                    // value falls back to whsCode.
                    string daMagazzino = row.Table.Columns.Contains("WhsCode") && !string.IsNullOrEmpty(row["WhsCode"] as string) ? (string)row["WhsCode"] : whsCode;
                    ordine.Lines.ItemCode = (string)row["ItemCode"];
                    // LeggiQuantita prefers Quantity over Qta. The sign is dropped, as in the core
                    // writer.
                    ordine.Lines.Quantity = (double)Math.Abs(LeggiQuantita(row));
                    ordine.Lines.FromWarehouseCode = daMagazzino;
                    ordine.Lines.WarehouseCode = destinazione.WhsCode;
                    ordine.Lines.UserFields.Fields.Item("U_INDTAG").Value = LeggiTaglia(row);
                }
                return ordine.Add();
            });
            if (errore != null)
            {
                ValidationErrors.Add(new ValidationError("SAP", "Errore nella scrittura dell'ordine di trasferimento: " + errore));
                return false;
            }
            // Success returns only true. The new document key is not returned.
            return true;
        }

        /// <summary>
        /// Ordini di trasferimento aperti che il negozio deve spedire, approvati o da approvare.
        /// </summary>
        public byte[] GetOrdiniTrasferimento(int soaid, bool approvati)
        {
            // Lines are filtered by their own FromWhsCod, so an order with lines from several
            // warehouses is listed for each one. TotQta sums only that warehouse's open
            // quantities, while WhsFrom shows the header's Filler.
            string query = @"SELECT o.DocEntry, o.DocNum, o.DocDate, o.CardCode, o.CardName, o.Filler AS WhsFrom, o.ToWhsCode AS WhsTo,
                                    ISNULL(w.WhsName, '') AS WhsName, ISNULL(o.Comments, '') AS Comments, SUM(r.OpenQty) AS TotQta
                             FROM OWTQ o JOIN WTQ1 r ON r.DocEntry = o.DocEntry
                             LEFT JOIN OWHS w ON w.WhsCode = o.ToWhsCode
                             WHERE o.DocStatus = 'O' AND r.FromWhsCod = @whscode AND ISNULL(o.U_Approvato, 'N') = @approvato AND r.OpenQty > 0
                             GROUP BY o.DocEntry, o.DocNum, o.DocDate, o.CardCode, o.CardName, o.Filler, o.ToWhsCode, w.WhsName, o.Comments
                             ORDER BY o.DocEntry";
            // A null warehouse becomes an empty string, so the parameter is never null. The
            // approved flag uses the same Y/N values that WriteOrdineTrasferimento writes.
            return DataUtils.GetZipFromTable(LeggiTabella(query, "TESTATE", "whscode", GetMagazzino(soaid) ?? "", "approvato", approvati ? "Y" : "N"));
        }

        /// <summary>
        /// Righe ancora da spedire dell'ordine di trasferimento, con la misura della taglia.
        /// </summary>
        public byte[] GetDettaglioOrdiniTrasferimento(int docEntry, int soaid)
        {
            // The size label comes from the item's size group (CodTagOpe) and the line's INDTAG.
            // The LEFT JOINs keep lines with no match, giving empty Misura and INDTAG 0.
            string query = @"SELECT r.DocEntry, r.LineNum, r.ItemCode, ISNULL(i.ItemName, r.Dscription) AS ItemName, ISNULL(r.U_INDTAG, 0) AS INDTAG,
                                    ISNULL(t.Misura, '') AS Misura, r.OpenQty AS Qta, r.FromWhsCod AS WhsFrom, r.WhsCode AS WhsTo
                             FROM WTQ1 r
                             LEFT JOIN OITM i ON i.ItemCode = r.ItemCode
                             LEFT JOIN PELBEVO_OITM_S1 s1 ON s1.ItemCode = r.ItemCode
                             LEFT JOIN PELBEVO_TAGLIE t ON t.CodTagOpe = s1.CodTagOpe AND t.IndTag = r.U_INDTAG
                             WHERE r.DocEntry = @docentry AND r.FromWhsCod = @whscode AND r.OpenQty > 0
                             ORDER BY r.LineNum";
            // Even for a known DocEntry, only lines shipped from this store's warehouse are
            // returned.
            return DataUtils.GetZipFromTable(LeggiTabella(query, "RIGHE", "docentry", docEntry, "whscode", GetMagazzino(soaid) ?? ""));
        }

        /// <summary>
        /// Merce richiesta dal negozio del cliente bpAssociato e non ancora arrivata (ordini di trasferimento aperti).
        /// </summary>
        public byte[] GetListaMerceRichiesta(string bpAssociato)
        {
            // Returns both approved and unapproved open lines, and the Approvato column tells them
            // apart. Each line shows its own source warehouse name.
            string query = @"SELECT o.DocEntry, o.DocNum, o.DocDate, r.LineNum, r.ItemCode, ISNULL(i.ItemName, r.Dscription) AS ItemName,
                                    ISNULL(r.U_INDTAG, 0) AS INDTAG, ISNULL(t.Misura, '') AS Misura, r.OpenQty AS Qta,
                                    r.FromWhsCod AS WhsFrom, ISNULL(w.WhsName, '') AS WhsName, ISNULL(o.U_Approvato, 'N') AS Approvato
                             FROM OWTQ o JOIN WTQ1 r ON r.DocEntry = o.DocEntry
                             LEFT JOIN OWHS w ON w.WhsCode = r.FromWhsCod
                             LEFT JOIN OITM i ON i.ItemCode = r.ItemCode
                             LEFT JOIN PELBEVO_OITM_S1 s1 ON s1.ItemCode = r.ItemCode
                             LEFT JOIN PELBEVO_TAGLIE t ON t.CodTagOpe = s1.CodTagOpe AND t.IndTag = r.U_INDTAG
                             WHERE o.CardCode = @cardcode AND o.DocStatus = 'O' AND r.OpenQty > 0
                             ORDER BY o.DocEntry, r.LineNum";
            return DataUtils.GetZipFromTable(LeggiTabella(query, "MERCE", "cardcode", bpAssociato ?? ""));
        }

        /// <summary>
        /// Evade un ordine di trasferimento: dati = TESTATA(DocEntry dell'ordine[, Causale, DataDoc]) e RIGHE(ItemCode, INDTAG, Qta).
        /// Trasferisce la merce dal proprio negozio al magazzino dell'ordine e scala le quantità aperte dell'ordine.
        /// </summary>
        public int WriteStockTransferDaOrdine(byte[] dati, int soaid, string azienda, AddOnType addonType, out int outDocEntry)
        {
            // Preset so that an exception before the write leaves -1.
            outDocEntry = -1;
            // The zip must contain TESTATA and RIGHE tables. A missing one is null and fails on
            // first use.
            DataSet ds = DataUtils.GetDSFromZipBytes(dati);
            DataTable testata = ds.Tables["TESTATA"];
            DataTable righe = ds.Tables["RIGHE"];
            int ordine = Convert.ToInt32(testata.Rows[0]["DocEntry"]);

            // The order is read again from SAP, so fulfilling an order that is closed or unknown
            // throws before anything is written.
            DataTable intestazione = LeggiTabella("SELECT DocNum, CardCode, ToWhsCode, DocStatus FROM OWTQ WHERE DocEntry = @docentry", "OWTQ", "docentry", ordine);
            if (intestazione.Rows.Count == 0 || (string)intestazione.Rows[0]["DocStatus"] != "O")
            {
                throw new Exception("Ordine di trasferimento " + ordine + " non trovato o già evaso");
            }
            WareHouseExtBL whExtBL = BLManager.GetInstance().GetBusinessManager<WareHouseExtBL>();
            whExtBL.SetDatabase(database);
            // The goods leave the warehouse of the calling store (soaid), not the order's header
            // source.
            WarehouseExt negozio = whExtBL.GetWarehouseExtFromSOAID(soaid);

            // Without a caller DocNum, the order's DocNum is stored as U_NumDocRetail, which lets
            // CheckTransfRecordExists match the transfer later.
            if (!testata.Columns.Contains("DocNum"))
            {
                testata.Columns.Add("DocNum", typeof(string));
                testata.Rows[0]["DocNum"] = intestazione.Rows[0]["DocNum"].ToString();
            }
            Dictionary<string, int> righeScritte;
            // Customer and destination come from the order header, and the base entry passed is 0.
            int res = WrtiteStockTransfer(negozio, (string)intestazione.Rows[0]["CardCode"], (string)intestazione.Rows[0]["ToWhsCode"], testata, righe,
                azienda, out outDocEntry, addonType, out righeScritte, "", "", ObjTypeOrdineTrasferimento, 0);
            // The order is reduced only when a document was written. These updates run after the
            // SAP add, so if one fails the transfer still exists.
            if (res > 0)
            {
                foreach (DataRow row in righe.Rows)
                {
                    // Open quantity never goes below zero: 5 minus 3 leaves 2, and 5 minus 7
                    // leaves 0. Every order line with the same item and size is reduced by the
                    // full quantity.
                    EseguiComando(@"UPDATE WTQ1 SET OpenQty = CASE WHEN OpenQty > @qta THEN OpenQty - @qta ELSE 0 END
                                    WHERE DocEntry = @docentry AND ItemCode = @itemcode AND ISNULL(U_INDTAG, 0) = @indtag",
                        "qta", Math.Abs(LeggiQuantita(row)), "docentry", ordine, "itemcode", (string)row["ItemCode"], "indtag", LeggiTaglia(row));
                }
                // Lines are closed first, so the header check below sees their final open
                // quantities.
                EseguiComando("UPDATE WTQ1 SET LineStatus = 'C' WHERE DocEntry = @docentry AND OpenQty <= 0", "docentry", ordine);
                // The header closes only when no line of the order has any open quantity left.
                EseguiComando("UPDATE OWTQ SET DocStatus = 'C' WHERE DocEntry = @docentry AND NOT EXISTS (SELECT 1 FROM WTQ1 WHERE DocEntry = @docentry AND OpenQty > 0)",
                    "docentry", ordine);
            }
            return res;
        }

        /// <summary>
        /// Movimento intercompany dal magazzino whsCode al magazzino whsTo di un'altra azienda del gruppo: un
        /// trasferimento verso il magazzino di transito dell'azienda (SYS_INTERCOMPANY) intestato al suo cliente
        /// intercompany. inter_Compagny riceve il tipo oggetto del documento scritto.
        /// </summary>
        public int WriteMovIntercompany(string whsCode, string whsTo, DataTable testata, DataTable righe, string azienda, ref int outDocEntry,
            ref string inter_Compagny, AddOnType addonType)
        {
            ValidationErrors.Clear();
            // SYS_WHSINTERCOMP and SYS_INTERCOMPANY are read from the named common database, not
            // the company database.
            Database common = EnterpriseLibraryContainer.Current.GetInstance<Database>("BELVATRO_COMMON");
            string dbDestinazione;
            // Finds which other company database owns whsTo. If the warehouse belongs to the
            // current azienda, or to none, it throws.
            using (DbCommand cmd = common.GetSqlStringCommand("SELECT DBSAP FROM SYS_WHSINTERCOMP WHERE WhsCode = @whscode AND DBSAP <> @azienda"))
            {
                common.AddInParameter(cmd, "whscode", DbType.String, whsTo);
                common.AddInParameter(cmd, "azienda", DbType.String, azienda);
                dbDestinazione = common.ExecuteScalar(cmd) as string;
            }
            if (dbDestinazione == null)
            {
                throw new Exception("Il magazzino " + whsTo + " non appartiene ad un'altra azienda del gruppo");
            }
            // Attivo NULL counts as active. With several rows, only the first is used.
            DataTable transito = LeggiTabella("SELECT CardCode, WhsCode FROM SYS_INTERCOMPANY WHERE DBSAP = @db AND ISNULL(Attivo, 'Y') = 'Y'",
                "SYS_INTERCOMPANY", "db", dbDestinazione);
            if (transito.Rows.Count == 0)
            {
                throw new Exception("Nessun magazzino di transito configurato per l'azienda " + dbDestinazione);
            }

            WareHouseExtBL whExtBL = BLManager.GetInstance().GetBusinessManager<WareHouseExtBL>();
            whExtBL.SetDatabase(database);
            // A null partenza surfaces as an exception from the core writer.
            WarehouseExt partenza = whExtBL.GetWarehouseExt(whsCode);
            Dictionary<string, int> righeScritte;
            int docNum;
            // The SAP document goes to the transit warehouse, not to whsTo itself.
            int res = WrtiteStockTransfer(partenza, transito.Rows[0]["CardCode"] as string, (string)transito.Rows[0]["WhsCode"], testata, righe, azienda,
                out docNum, addonType, out righeScritte, "", "", "", -1);
            if (res > 0)
            {
                // Both ref outputs stay unchanged on failure. On success outDocEntry gets the
                // document number and inter_Compagny the numeric object type as text.
                outDocEntry = docNum;
                inter_Compagny = ((int)BoObjectTypes.oStockTransfer).ToString();
            }
            return res;
        }

        /// <summary>
        /// Esegue la scrittura SAP sulla company dell'azienda; restituisce null se riuscita, altrimenti il messaggio di errore.
        /// </summary>
        protected string EseguiSuCompany(string azienda, Func<Company, int> scrittura)
        {
            // With no company available, nothing is borrowed, so there is nothing to release.
            CompanyManager.CompanyBean bean = CompanyManager.GetInstance().GetCompany(azienda);
            if (bean == null)
            {
                return "Company " + azienda + " non disponibile";
            }
            try
            {
                // The delegate returns the SAP result code, and 0 means success.
                if (scrittura(bean.Company) == 0)
                {
                    return null;
                }
                int codice;
                string messaggio;
                // GetLastError is read on the same Company before it is released. The result is
                // logged and returned as "code message".
                bean.Company.GetLastError(out codice, out messaggio);
                Logger.Error("Errore SAP " + codice + ": " + messaggio);
                return codice + " " + messaggio;
            }
            finally
            {
                // The Company is released even when the delegate throws. The exception still
                // propagates, because it is not turned into a message.
                CompanyManager.GetInstance().ReleaseCompany(bean);
            }
        }

        /// <summary>
        /// Giacenza dell'articolo nel magazzino (OITW).
        /// </summary>
        protected decimal GetGiacenzaMagazzino(string itemCode, string whsCode)
        {
            // Sums OnHand over matching rows, and ISNULL turns no rows into 0.
            object giacenza = EseguiScalare("SELECT ISNULL(SUM(OnHand), 0) FROM OITW WHERE ItemCode = @itemcode AND WhsCode = @whscode",
                "itemcode", itemCode, "whscode", whsCode);
            return Convert.ToDecimal(giacenza);
        }

        /// <summary>
        /// Reads only the first row. A missing column or DBNull gives "", and an empty table throws
        /// on Rows[0].
        /// </summary>
        private static string LeggiTestata(DataTable testata, string colonna)
        {
            return testata.Columns.Contains(colonna) && testata.Rows[0][colonna] != DBNull.Value ? testata.Rows[0][colonna].ToString() : "";
        }

        /// <summary>
        /// Quantity wins when present and not DBNull. Otherwise Qta is required, and its absence
        /// throws.
        /// </summary>
        private static decimal LeggiQuantita(DataRow row)
        {
            if (row.Table.Columns.Contains("Quantity") && row["Quantity"] != DBNull.Value)
            {
                return Convert.ToDecimal(row["Quantity"]);
            }
            return Convert.ToDecimal(row["Qta"]);
        }

        /// <summary>
        /// U_INDTAG is tried before INDTAG, and 0 is returned when neither has a value.
        /// </summary>
        private static int LeggiTaglia(DataRow row)
        {
            foreach (string colonna in new[] { "U_INDTAG", "INDTAG" })
            {
                if (row.Table.Columns.Contains(colonna) && row[colonna] != DBNull.Value)
                {
                    return Convert.ToInt32(row[colonna]);
                }
            }
            return 0;
        }

        /// <summary>
        /// parametri alternates names and values, for example "docentry", 12.
        /// </summary>
        protected object EseguiScalare(string query, params object[] parametri)
        {
            using (DbCommand cmd = database.GetSqlStringCommand(query))
            {
                AggiungiParametri(cmd, parametri);
                return database.ExecuteScalar(cmd);
            }
        }

        protected int EseguiComando(string query, params object[] parametri)
        {
            using (DbCommand cmd = database.GetSqlStringCommand(query))
            {
                AggiungiParametri(cmd, parametri);
                return database.ExecuteNonQuery(cmd);
            }
        }

        private void AggiungiParametri(DbCommand cmd, object[] parametri)
        {
            // Pairs are read two at a time, and a trailing odd element is ignored: ("a", 1, "b")
            // adds only a.
            for (int i = 0; i + 1 < parametri.Length; i += 2)
            {
                object valore = parametri[i + 1];
                // int, DateTime and decimal keep their DbType, and everything else, including
                // null, is sent as String. Null values are passed as DBNull.
                DbType tipo = valore is int ? DbType.Int32 : valore is DateTime ? DbType.DateTime : valore is decimal ? DbType.Decimal : DbType.String;
                database.AddInParameter(cmd, (string)parametri[i], tipo, valore ?? DBNull.Value);
            }
        }
    }
}
