/*
 * Posts shop sales and returns to SAP through the DI API, then marks the posted rows in the shop
 * database. CreaConsegne is the entry point. It calls BeforeCreaConsegne first, because that step
 * sets the _scrivi callback every other method uses. It then reads the pending rows once, groups
 * them, and hands each group to the virtual Add* steps, which all end in ScriviDocumento. That
 * method adds the document, may close it, then writes the per-size rows and stamps the sale rows
 * with the new DocEntry in one local transaction. The SAP Company is borrowed from CompanyManager
 * for the whole run and given back in a finally block.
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
using SAPbobsCOM;

namespace BelvaTro.BusinessLayer.Server
{
    /// <summary>
    /// Contabilizzazione in SAP delle vendite dei negozi (PELBEVO_VEN_T/_R): le righe non ancora
    /// riportate (AGGMAG -1) diventano consegne (15) e resi (16) attraverso la DI API; ogni riga riportata
    /// prende il DocEntry del documento (AGGMAG) e il suo tipo (AGGMAGOBJ), le taglie vanno in
    /// PELBEVO_DOCMIS. I conti visione passano al magazzino conto visione del negozio e ritornano.
    /// Lo scheduler la esegue con CreaConsegne.
    /// </summary>
    public class ContabilizzaVenBL : BaseBL
    {
        /// <summary>
        /// Message sink used by every step with (message, true). BeforeCreaConsegne must assign it
        /// before any other step runs.
        /// </summary>
        protected Scrivi _scrivi;

        #region Esecuzione

        /// <summary>
        /// Contabilizza le vendite non ancora contabilizzate della company: prima BeforeCreaConsegne, poi le
        /// vendite anonime raggruppate per negozio e giorno (consegna, reso, conto vendita, al cliente del
        /// negozio PELBEVO_OWHS_S1.BpAssociato, serie SerieCorr), le vendite a un cliente una per una
        /// (AddDocumento, AddResi), infine i conti visione (StockTransferDaCV). Torna quanti documenti SAP ha
        /// scritto.
        /// </summary>
        public int CreaConsegne(Scrivi metodo)
        {
            // Must come first: it assigns _scrivi, which the unavailable-company branch just below
            // already uses. Its bool result is ignored here.
            BeforeCreaConsegne(metodo);
            // The SAP company is looked up by the name of the database this layer is connected to.
            string azienda = new SqlConnectionStringBuilder(database.ConnectionString).InitialCatalog;
            int scritti = 0;
            CompanyManager.CompanyBean bean = CompanyManager.GetInstance().GetCompany(azienda);
            // No company for this database: nothing is posted and 0 is returned. The return comes
            // before the try, so there is nothing to release.
            if (bean == null)
            {
                _scrivi("Company SAP " + azienda + " non disponibile", true);
                return 0;
            }
            // An exception stops the remaining groups. Documents already added in SAP stay, and
            // scritti keeps counting them.
            try
            {
                Company compa = bean.Company;
                // Read once up front. The query orders rows by shop, day, header and line, so the
                // groups below come out in that order.
                List<RigaDaContabilizzare> righe = GetRigheDaContabilizzare();
                _scrivi("Righe di vendita da contabilizzare: " + righe.Count.ToString(), true);

                // vendite anonime: un documento per negozio, giorno e tipo
                foreach (var gruppo in righe.Where(r => r.CardCode == "").GroupBy(r => new { r.CodMag, Data = r.DatSco.Date }))
                {
                    // A shop missing from PELBEVO_OWHS_S1 gives an empty table. The customer is
                    // then empty and the group is skipped just below.
                    DataTable negozio = GetNegozio(gruppo.Key.CodMag);
                    string cliente = negozio.Rows.Count > 0 ? DataUtils.ReadString(negozio.Rows[0]["BpAssociato"], true) : "";
                    // A series of 0 makes ScriviDocumento leave the document series unset, so the
                    // DI API default applies.
                    int serie = negozio.Rows.Count > 0 ? DataUtils.ReadInt(negozio.Rows[0]["SerieCorr"]) : 0;
                    // Rows of a skipped group keep AGGMAG -1 and are read again on the next run.
                    if (cliente == "")
                    {
                        _scrivi("Negozio " + gruppo.Key.CodMag + ": manca il cliente dei corrispettivi (BpAssociato), vendite non contabilizzate", true);
                        continue;
                    }
                    // NumAtCard is the shop code, a space and the day in yyyyMMdd form. Every
                    // document of the group carries the same reference.
                    DocumentExt ext = new DocumentExt
                    {
                        CodMag = gruppo.Key.CodMag,
                        NumAtCard = gruppo.Key.CodMag + " " + gruppo.Key.Data.ToString("yyyyMMdd"),
                        Causale = negozio.Rows.Count > 0 ? DataUtils.ReadString(negozio.Rows[0]["CauConsegna"], true) : ""
                    };
                    // The four lists are disjoint: Reso (TipRiga R or negative quantity) crossed
                    // with ContoVendita (TipoArt "2"). Each row lands in exactly one list.
                    // Example: a shop day with two normal sales and one consignment return gives
                    // one delivery and one consignment return document.
                    List<RigaDaContabilizzare> vendite = gruppo.Where(r => !r.Reso && !r.ContoVendita).ToList();
                    List<RigaDaContabilizzare> resi = gruppo.Where(r => r.Reso && !r.ContoVendita).ToList();
                    List<RigaDaContabilizzare> cvVendite = gruppo.Where(r => !r.Reso && r.ContoVendita).ToList();
                    List<RigaDaContabilizzare> cvResi = gruppo.Where(r => r.Reso && r.ContoVendita).ToList();
                    // Short-circuit: an empty list neither calls the step nor logs. Esito reports
                    // the outcome, and only a DocEntry other than "-1" raises the count.
                    if (vendite.Count > 0 && Esito(AddConsegna(Righe(vendite), ext, Vendite(vendite), Bollette(vendite), cliente, gruppo.Key.Data, compa, serie, true, false), "Consegna", gruppo.Key.CodMag))
                        scritti++;
                    if (resi.Count > 0 && Esito(AddReso(Righe(resi), ext, Vendite(resi), Bollette(resi), cliente, gruppo.Key.Data, compa, serie, true, false), "Reso", gruppo.Key.CodMag))
                        scritti++;
                    // Both consignment calls pass serie as the delivery and the return series. The
                    // Contabilizzazione value decides delivery or return inside
                    // AddConsegnaContoVendita.
                    if (cvVendite.Count > 0 && Esito(AddConsegnaContoVendita(Righe(cvVendite), ext, Vendite(cvVendite), cliente, gruppo.Key.Data, compa, serie, serie, Contabilizzazione.ContoVisione), "Consegna conto vendita", gruppo.Key.CodMag))
                        scritti++;
                    if (cvResi.Count > 0 && Esito(AddConsegnaContoVendita(Righe(cvResi), ext, Vendite(cvResi), cliente, gruppo.Key.Data, compa, serie, serie, Contabilizzazione.Rientro), "Rientro conto vendita", gruppo.Key.CodMag))
                        scritti++;
                }

                // vendite a un cliente: un documento per vendita (ordine cliente se la merce si ritira dopo)
                foreach (var vendita in righe.Where(r => r.CardCode != "").GroupBy(r => r.ID_Testata))
                {
                    // Named-customer rows are grouped by header, so one receipt gives at most one
                    // sale document and one return document. Header fields are taken from its
                    // first row, since all rows of a header share them.
                    RigaDaContabilizzare t = vendita.First();
                    // The reference here uses the local receipt id instead of the day, e.g. shop
                    // 01 receipt 345 gives "01 345".
                    DocumentExt ext = new DocumentExt { CodMag = t.CodMag, NumAtCard = t.CodMag + " " + t.ID_Locale.ToString() };
                    // Both documents take their header data from t. An empty split gives a
                    // document with no rows, which is skipped below.
                    Documento venduto = NuovoDocumento(t, vendita.Where(r => !r.Reso));
                    Documento reso = NuovoDocumento(t, vendita.Where(r => r.Reso));
                    if (venduto.Righe.Count > 0)
                    {
                        // The sale becomes an open customer order (17), due on the delivery date,
                        // only when U_RitiroImmediato is exactly "N" and a delivery date exists.
                        // Otherwise it is a closed delivery (15) due on the receipt date. Example:
                        // "N" with no DataConsegna still gives a closed delivery.
                        bool ordine = t.RitiroImmediato == "N" && t.DataConsegna.HasValue;
                        if (Esito(AddDocumento(venduto, ext, compa, !ordine, ordine ? 17 : 15, ordine ? t.DataConsegna.Value : t.DatSco), ordine ? "Ordine cliente" : "Consegna", t.CodMag))
                            scritti++;
                    }
                    // Returns of a named sale are always a closed return document, even when the
                    // sold part became an order.
                    if (reso.Righe.Count > 0 && Esito(AddResi(reso, ext, compa, true), "Reso", t.CodMag))
                        scritti++;
                }

                // Runs after all sales, inside the same try. Errors of single accounts are caught
                // inside it and never change scritti.
                ContabilizzaContiVisione(compa);
            }
            catch (Exception ex)
            {
                Logger.Error("ContabilizzaVenBL --> CreaConsegne: " + ex.Message);
                _scrivi("Errore contabilizzazione: " + ex.Message, true);
            }
            finally
            {
                // Reached on every path past the null check, so the company is handed back whether
                // or not posting failed.
                CompanyManager.GetInstance().ReleaseCompany(bean);
            }
            _scrivi("Documenti SAP scritti: " + scritti.ToString(), true);
            return scritti;
        }

        /// <summary>
        /// Conti visione: le righe aperte non ancora uscite passano al magazzino conto visione, le righe chiuse
        /// dalla cassa (STATO 'C') già uscite ritornano al negozio.
        /// </summary>
        private void ContabilizzaContiVisione(Company compa)
        {
            // Two sets of rows are read. Open rows (A) still at -1 are due to go out to the
            // showroom warehouse. Rows closed by the till (C) that already went out (AGGMAG 1) are
            // due to come back. The ORDER BY keeps each account's rows together in line order.
            string sql = @"SELECT r.Id_Locale, r.Riga, r.CODMAG, r.ItemCode, r.INDTAG, r.Qta, r.UNITPRICE, r.STATO, t.DatSco
                           FROM PELBEVO_CVIS_R r JOIN PELBEVO_CVIS_T t ON t.Id_locale = r.Id_Locale
                           WHERE (r.STATO = 'A' AND ISNULL(r.AGGMAG, -1) = -1) OR (r.STATO = 'C' AND ISNULL(r.AGGMAG, -1) = 1)
                           ORDER BY r.Id_Locale, r.Riga";
            DataTable dt = new DataTable();
            using (IDataReader dr = database.ExecuteReader(CommandType.Text, sql))
            {
                dt.Load(dr);
            }
            // The key splits an account into an outgoing group and a returning group, so one
            // Id_Locale can produce two transfers in one run.
            foreach (var gruppo in dt.Rows.Cast<DataRow>().GroupBy(r => new { Id = DataUtils.ReadInt(r["Id_Locale"]), Rientro = DataUtils.ReadString(r["STATO"], true) == "C" }))
            {
                DataRow primo = gruppo.First();
                // ID_SCONTRINO and ID_LOCALE both hold the account id. StockTransferDaCV uses the
                // first for the updates and the second for the transfer comment.
                Documento doc = new Documento
                {
                    ID_SCONTRINO = gruppo.Key.Id,
                    ID_LOCALE = gruppo.Key.Id,
                    CodMag = DataUtils.ReadString(primo["CODMAG"], true),
                    DataDoc = primo["DatSco"] == DBNull.Value ? (object)DateTime.Today : primo["DatSco"]
                };
                foreach (DataRow r in gruppo)
                {
                    // The base StockTransferDaCV reads only ItemCode and Qta of these lines. The
                    // other fields are carried for overrides.
                    doc.Righe.Add(new RigaVenditaExt
                    {
                        ID_Locale = gruppo.Key.Id, ID_Riga = DataUtils.ReadInt(r["Riga"]), CodMag = doc.CodMag,
                        ItemCode = DataUtils.ReadString(r["ItemCode"], true), IndTag = DataUtils.ReadInt(r["INDTAG"]),
                        Qta = DataUtils.ReadDecimal(r["Qta"]), UnitPrice = DataUtils.ReadDecimal(r["UNITPRICE"]),
                        InmPrice = DataUtils.ReadDecimal(r["UNITPRICE"])
                    });
                }
                // Each account gets its own connection and transaction, so a failing account does
                // not undo the others.
                using (DbConnection conn = database.CreateConnection())
                {
                    conn.Open();
                    DbTransaction trans = conn.BeginTransaction();
                    try
                    {
                        // Cleared per account, so the message below reports only this account's
                        // first error.
                        this.ValidationErrors.Clear();
                        StockTransferDaCV(doc, compa, AddOnType.Retail, gruppo.Key.Rientro, trans, "C");
                        trans.Commit();
                        // The commit also runs when StockTransferDaCV only recorded a validation
                        // error. In that case no row was updated, so the account is selected again
                        // next run.
                        _scrivi((gruppo.Key.Rientro ? "Rientro conto visione " : "Conto visione ") + doc.ID_SCONTRINO.ToString()
                            + (this.ValidationErrors.Count > 0 ? ": " + this.ValidationErrors[0].ErrorDescription : " contabilizzato"), true);
                    }
                    catch (Exception ex)
                    {
                        // Undoes only this account's local AGGMAG or STATO update.
                        trans.Rollback();
                        _scrivi("Errore conto visione " + doc.ID_SCONTRINO.ToString() + ": " + ex.Message, true);
                    }
                }
            }
        }

        #endregion

        #region Passi (004 li estende)

        /// <summary>
        /// Prima delle consegne: tiene chi scrive i messaggi (_scrivi) e lo avvisa dell'inizio. Torna true
        /// se ha già contabilizzato qualcosa (la base nulla).
        /// </summary>
        public virtual bool BeforeCreaConsegne(Scrivi metodo)
        {
            // A null callback is replaced by one that writes to Logger, so _scrivi is set after
            // this call.
            _scrivi = metodo ?? new Scrivi((m, p) => Logger.Log(m));
            _scrivi("Contabilizzazione vendite del " + DateTime.Now.ToString("dd/MM/yyyy HH:mm"), true);
            // The base always returns false, and CreaConsegne ignores the value.
            return false;
        }

        /// <summary>
        /// Consegna (15) delle righe vendute di un negozio al cliente dato; torna il DocEntry, "-1" se non
        /// scritta.
        /// </summary>
        public virtual string AddConsegna(List<RigaVenditaExt> _tempScontrini, DocumentExt _docEtc, List<ID_TIPO> _ListaVendita, List<int> _ListaBollette, string cardcode, DateTime data, Company compa, int serie, bool chiudere, bool IvaNoVendita)
        {
            // Document and due date are both the sale day. magazzino is null, so each line keeps
            // its own warehouse.
            return ScriviDocumento(BoObjectTypes.oDeliveryNotes, _tempScontrini, _docEtc, _ListaVendita, _ListaBollette, cardcode, data, data, compa, serie, chiudere, IvaNoVendita, null);
        }

        /// <summary>
        /// Reso da cliente (16) delle righe rese di un negozio: le quantità (negative sulla cassa) entrano in
        /// positivo. Torna il DocEntry, "-1" se non scritto.
        /// </summary>
        public virtual string AddReso(List<RigaVenditaExt> _tempScontrini, DocumentExt _docEtc, List<ID_TIPO> _ListaVendita, List<int> _ListaBollette, string cardcode, DateTime data, Company compa, int serie, bool chiudere, bool IvaNoVendita)
        {
            // ScriviDocumento turns quantities positive with Math.Abs, so till rows with negative
            // quantities are passed as they are.
            return ScriviDocumento(BoObjectTypes.oReturns, _tempScontrini, _docEtc, _ListaVendita, _ListaBollette, cardcode, data, data, compa, serie, chiudere, IvaNoVendita, null);
        }

        /// <summary>
        /// Merce in conto vendita: ContoVisione e FondoRischio sono una consegna (15, serie) dal magazzino
        /// conto vendita del negozio (PELBEVO_OWHS_S1.MagContoVend), Rientro un reso (16, serieResi) in quel
        /// magazzino. Torna il DocEntry, "-1" se non scritto.
        /// </summary>
        public virtual string AddConsegnaContoVendita(List<RigaVenditaExt> _tempScontrini, DocumentExt _docEtc, List<ID_TIPO> _ListaVendita, string cardcode, DateTime data, Company compa, int serie, int serieResi, Contabilizzazione tipoCont)
        {
            // FondoRischio is handled like ContoVisione. Any other value, including Rientro,
            // writes a return.
            bool consegna = tipoCont == Contabilizzazione.ContoVisione || tipoCont == Contabilizzazione.FondoRischio;
            DataTable negozio = GetNegozio(_docEtc.CodMag);
            string magazzino = negozio.Rows.Count > 0 ? DataUtils.ReadString(negozio.Rows[0]["MagContoVend"], true) : "";
            // Without a consignment warehouse nothing is written, and the rows stay at AGGMAG -1.
            if (magazzino == "")
            {
                _scrivi("Negozio " + _docEtc.CodMag + ": manca il magazzino conto vendita (MagContoVend)", true);
                return "-1";
            }
            // No receipt numbers are passed, the document is always closed, and magazzino
            // overrides the warehouse of every line.
            return ScriviDocumento(consegna ? BoObjectTypes.oDeliveryNotes : BoObjectTypes.oReturns, _tempScontrini, _docEtc, _ListaVendita,
                new List<int>(), cardcode, data, data, compa, consegna ? serie : serieResi, true, false, magazzino);
        }

        /// <summary>
        /// Documento SAP di una sola vendita (ObjType 15 consegna, 17 ordine cliente, 13 fattura) al cliente
        /// della vendita, con scadenza DocDueDate. Torna il DocEntry, "-1" se non scritto.
        /// </summary>
        protected virtual string AddDocumento(Documento documento, DocumentExt docext, Company compa, bool chiudere, int ObjType, DateTime DocDueDate)
        {
            // ObjType is cast straight to BoObjectTypes, whose values are the SAP object type
            // numbers. Series 0 keeps the default, and the sale id is listed under type "V".
            return ScriviDocumento((BoObjectTypes)ObjType, documento.Righe, docext, new List<ID_TIPO> { new ID_TIPO(documento.ID_SCONTRINO, "V") },
                new List<int>(), documento.CardCode, DataDocumento(documento), DocDueDate, compa, 0, chiudere, false, null);
        }

        /// <summary>
        /// Reso da cliente (16) delle righe rese di una sola vendita. Torna il DocEntry, "-1" se non scritto.
        /// </summary>
        protected virtual string AddResi(Documento documento, DocumentExt docext, Company compa, bool chiudere)
        {
            DateTime data = DataDocumento(documento);
            // Same as AddDocumento, but always a return (16) due on the document day, with the
            // sale id listed under type "R".
            return ScriviDocumento(BoObjectTypes.oReturns, documento.Righe, docext, new List<ID_TIPO> { new ID_TIPO(documento.ID_SCONTRINO, "R") },
                new List<int>(), documento.CardCode, data, data, compa, 0, chiudere, false, null);
        }

        /// <summary>
        /// Trasferimento (67) della merce di un conto visione ("C", altrimenti sospeso) dal negozio al suo
        /// magazzino conto visione (MagContoVis, sospesi MagSospesi) o, al rientro, indietro; poi segna il
        /// conto visione contabilizzato o chiuso nella transazione data. Gli errori vanno in ValidationErrors.
        /// </summary>
        public virtual void StockTransferDaCV(Documento doc, Company company, AddOnType addonType, bool rientro, DbTransaction trans, string tipo)
        {
            DataTable negozio = GetNegozio(doc.CodMag);
            // tipo "C" picks MagContoVis and any other value picks MagSospesi. A missing shop row
            // gives an empty warehouse and the error below.
            string magazzino = negozio.Rows.Count == 0 ? "" : DataUtils.ReadString(negozio.Rows[0][tipo == "C" ? "MagContoVis" : "MagSospesi"], true);
            if (magazzino == "")
            {
                this.ValidationErrors.Add(new ValidationError("STDCV02", "Negozio " + doc.CodMag + ": manca il magazzino del conto visione/sospeso"));
                return;
            }
            // The transfer is added in SAP outside the DbTransaction. The local update runs only
            // after the add succeeded.
            StockTransfer st = (StockTransfer)company.GetBusinessObject(BoObjectTypes.oStockTransfer);
            st.DocDate = doc.DataDoc is DateTime ? (DateTime)doc.DataDoc : DateTime.Today;
            // Outgoing goes from the shop to the showroom warehouse; rientro reverses it. Every
            // line repeats the header warehouses.
            st.FromWarehouse = rientro ? magazzino : doc.CodMag;
            st.ToWarehouse = rientro ? doc.CodMag : magazzino;
            st.Comments = (rientro ? "Rientro conto visione " : "Conto visione ") + doc.ID_LOCALE.ToString();
            for (int i = 0; i < doc.Righe.Count; i++)
            {
                // The DI API Lines collection starts with one empty line, so Add is called only
                // from the second row on. N rows give N lines.
                if (i > 0) st.Lines.Add();
                st.Lines.ItemCode = doc.Righe[i].ItemCode;
                // Math.Abs makes the quantity positive whatever its sign in PELBEVO_CVIS_R.
                st.Lines.Quantity = (double)Math.Abs(doc.Righe[i].Qta);
                st.Lines.FromWarehouseCode = st.FromWarehouse;
                st.Lines.WarehouseCode = st.ToWarehouse;
            }
            // A nonzero result means the add failed. The error is recorded and no row is marked,
            // so the account is retried next run.
            if (st.Add() != 0)
            {
                int errCode;
                string errMsg;
                company.GetLastError(out errCode, out errMsg);
                this.ValidationErrors.Add(new ValidationError("STDCV01", " Errore sulla scrittura del conto visione/sospeso: " + errMsg));
                return;
            }
            if (!rientro)
            {
                // The WHERE touches only open rows still at -1, so a repeated call changes
                // nothing.
                this.aggiornaContoVisioneContabilizzato(1, doc.ID_SCONTRINO, trans);
            }
            else
            {
                this.aggiornaContoVisioneChiuso(1, doc.DataDoc, doc.ID_SCONTRINO, doc.IDSCO, doc.ID_ANNULLATO, trans);
            }
        }

        /// <summary>
        /// Le righe aperte del conto visione uscite dal negozio prendono AGGMAG = p0 (contabilizzate).
        /// </summary>
        public void aggiornaContoVisioneContabilizzato(int p0, int iD_SCONTRINO, DbTransaction trans)
        {
            // Matches exactly the open rows ContabilizzaContiVisione selected. After commit they
            // no longer match its query.
            string sql = "UPDATE PELBEVO_CVIS_R SET AGGMAG = @aggmag WHERE Id_Locale = @id AND STATO = 'A' AND ISNULL(AGGMAG, -1) = -1";
            // The command is built on the transaction's connection so it runs inside the caller's
            // transaction.
            using (DbCommand cmd = trans.Connection.CreateCommand())
            {
                cmd.CommandText = sql;
                database.AddInParameter(cmd, "aggmag", DbType.Int32, p0);
                database.AddInParameter(cmd, "id", DbType.Int32, iD_SCONTRINO);
                database.ExecuteNonQuery(cmd, trans);
            }
        }

        /// <summary>
        /// Le righe chiuse dalla cassa (STATO 'C') rientrate nel negozio passano a STATO 'R' (rientro
        /// contabilizzato); data, vendita che l'ha chiuso e vendita annullata vanno nel log.
        /// </summary>
        public void aggiornaContoVisioneChiuso(int p0, object dataDoc, int iD_SCONTRINO, object iDSCO, object iD_ANNULLATO, DbTransaction trans)
        {
            // p0 is only compared, not written. Rows move from 'C' to 'R', which takes them out of
            // the selection in ContabilizzaContiVisione.
            string sql = "UPDATE PELBEVO_CVIS_R SET STATO = 'R' WHERE Id_Locale = @id AND STATO = 'C' AND ISNULL(AGGMAG, -1) = @aggmag";
            using (DbCommand cmd = trans.Connection.CreateCommand())
            {
                cmd.CommandText = sql;
                database.AddInParameter(cmd, "aggmag", DbType.Int32, p0);
                database.AddInParameter(cmd, "id", DbType.Int32, iD_SCONTRINO);
                database.ExecuteNonQuery(cmd, trans);
            }
            // dataDoc, iDSCO and iD_ANNULLATO go only to the log. Null or DBNull parts are left
            // out of the message.
            Logger.Log("Conto visione " + iD_SCONTRINO.ToString() + " chiuso il " + Convert.ToString(dataDoc)
                + (iDSCO != null && iDSCO != DBNull.Value ? ", vendita " + iDSCO.ToString() : "")
                + (iD_ANNULLATO != null && iD_ANNULLATO != DBNull.Value ? ", annullato " + iD_ANNULLATO.ToString() : ""));
        }

        #endregion

        #region Scrittura documento

        /// <summary>
        /// Scrive il documento SAP: una riga per articolo, magazzino e prezzo (quantità sommate, in positivo),
        /// le taglie di ogni riga in PELBEVO_DOCMIS; se chiudere lo chiude; segna le righe di vendita
        /// riportate (AGGMAG = DocEntry, AGGMAGOBJ = tipo). magazzino, se dato, sostituisce quello delle righe.
        /// </summary>
        private string ScriviDocumento(BoObjectTypes tipo, List<RigaVenditaExt> righe, DocumentExt ext, List<ID_TIPO> vendite, List<int> bollette,
            string cardcode, DateTime data, DateTime scadenza, Company compa, int serie, bool chiudere, bool ivaNoVendita, string magazzino)
        {
            // Empty input writes nothing and returns "-1", which Esito reports as not written.
            if (righe == null || righe.Count == 0)
            {
                return "-1";
            }
            // Rows with the same item, warehouse, unit price, VAT rate and VAT code merge into one
            // line. The warehouse is magazzino if given, else the row's CodMag, else ext.CodMag.
            // The price is the absolute net per unit rounded to 2 places: NetRiga -59.98 on Qta -2
            // gives 29.99, the same key as a sale at that price. Qta 0 gives price 0.
            var linee = righe.GroupBy(r => new
            {
                r.ItemCode,
                Whs = string.IsNullOrEmpty(magazzino) ? (string.IsNullOrEmpty(r.CodMag) ? ext.CodMag : r.CodMag) : magazzino,
                Prezzo = r.Qta == 0 ? 0 : Math.Round(Math.Abs(r.NetRiga / r.Qta), 2),
                r.PrcIva,
                r.CodIva
            }).ToList();

            // One business object of the requested type. The cast to Documents covers deliveries,
            // returns, orders and invoices.
            Documents doc = (Documents)compa.GetBusinessObject(tipo);
            doc.CardCode = cardcode;
            doc.DocDate = data;
            doc.TaxDate = data;
            doc.DocDueDate = scadenza;
            if (serie > 0) doc.Series = serie;
            // The currency comes from the first row only. An empty value means EUR.
            doc.DocCurrency = string.IsNullOrEmpty(righe[0].DocCur) ? "EUR" : righe[0].DocCur;
            doc.NumAtCard = ext.NumAtCard;
            doc.JournalMemo = ext.Causale;
            // Lists each distinct sale id once, then the receipt numbers, then ext.Comments. Trim
            // drops the trailing space when ext.Comments is empty. Example: sales 12 (V and R) and
            // 15 with receipt 7 give "Vendite 12, 15 bollette 7".
            doc.Comments = ("Vendite " + string.Join(", ", vendite.Select(v => v.ID.ToString()).Distinct())
                + (bollette.Count > 0 ? " bollette " + string.Join(", ", bollette) : "") + " " + ext.Comments).Trim();
            for (int i = 0; i < linee.Count; i++)
            {
                // Same rule as in StockTransferDaCV: the first line already exists, so later lines
                // need Add.
                if (i > 0) doc.Lines.Add();
                decimal prezzo = linee[i].Key.Prezzo;
                // Prezzo is treated as VAT-inclusive unless ivaNoVendita is set, so VAT is taken
                // out for the net price: 24.40 at PrcIva 22 gives 24.40 / 1.22 = 20. With
                // ivaNoVendita the price stays net and PriceAfterVAT adds VAT: 20 at 22 gives
                // 24.40. A zero rate leaves the price as is.
                decimal netto = ivaNoVendita || linee[i].Key.PrcIva == 0 ? prezzo : Math.Round(prezzo / (1 + linee[i].Key.PrcIva / 100), 6);
                doc.Lines.ItemCode = linee[i].Key.ItemCode;
                // Quantities are summed in absolute value, so return documents also get positive
                // quantities.
                doc.Lines.Quantity = (double)linee[i].Sum(r => Math.Abs(r.Qta));
                doc.Lines.UnitPrice = (double)netto;
                doc.Lines.PriceAfterVAT = (double)(ivaNoVendita ? prezzo * (1 + linee[i].Key.PrcIva / 100) : prezzo);
                doc.Lines.WarehouseCode = linee[i].Key.Whs;
                // An empty VAT code leaves VatGroup unset on the line.
                if (!string.IsNullOrEmpty(linee[i].Key.CodIva)) doc.Lines.VatGroup = linee[i].Key.CodIva;
            }
            // On a failed add nothing is written locally, so the rows keep AGGMAG -1 and are
            // retried next run.
            if (doc.Add() != 0)
            {
                int errCode;
                string errMsg;
                compa.GetLastError(out errCode, out errMsg);
                Logger.Error("ContabilizzaVenBL --> documento " + tipo.ToString() + ": " + errMsg);
                _scrivi("Errore documento SAP " + tipo.ToString() + " " + ext.NumAtCard + ": " + errMsg, true);
                return "-1";
            }
            // Key of the document just added, returned as a string and parsed as the DocEntry
            // below.
            string docEntry = compa.GetNewObjectKey();
            // A failed close is only reported. The DocEntry is still returned and the rows are
            // still marked.
            if (chiudere)
            {
                Documents chiuso = (Documents)compa.GetBusinessObject(tipo);
                // GetByKey reloads the document. If it is not found, no close is attempted and
                // nothing is reported.
                if (chiuso.GetByKey(int.Parse(docEntry)) && chiuso.Close() != 0)
                {
                    _scrivi("Documento " + docEntry + " non chiuso", true);
                }
            }

            // The local writes use their own transaction after the SAP add. If they fail,
            // PELBEVO_DOCMIS and PELBEVO_VEN_R are left unchanged, while the SAP document stays
            // and its DocEntry is still returned.
            using (DbConnection conn = database.CreateConnection())
            {
                conn.Open();
                DbTransaction tran = conn.BeginTransaction();
                try
                {
                    for (int i = 0; i < linee.Count; i++)
                    {
                        // One DOCMIS row per size (IndTag) inside each document line. LineNum i
                        // follows the order in which the lines were added. Example: a line of
                        // three pieces in sizes 2, 2, 4 gives size 2 with qty 2 and size 4 with
                        // qty 1.
                        foreach (var taglia in linee[i].GroupBy(r => r.IndTag))
                        {
                            using (DbCommand cmd = conn.CreateCommand())
                            {
                                // Quantity and QtaNum both receive the same summed quantity.
                                cmd.CommandText = @"INSERT INTO PELBEVO_DOCMIS (DOCENTRY, ObjType, LineNum, ItemCode, INDTAG, Quantity, QtaNum, Price, VatGroup)
                                                    VALUES (@docentry, @objtype, @linenum, @itemcode, @indtag, @qta, @qta, @price, @vatgroup)";
                                database.AddInParameter(cmd, "docentry", DbType.Int32, int.Parse(docEntry));
                                database.AddInParameter(cmd, "objtype", DbType.Int32, (int)tipo);
                                database.AddInParameter(cmd, "linenum", DbType.Int32, i);
                                database.AddInParameter(cmd, "itemcode", DbType.String, linee[i].Key.ItemCode);
                                database.AddInParameter(cmd, "indtag", DbType.Int32, taglia.Key);
                                database.AddInParameter(cmd, "qta", DbType.Decimal, taglia.Sum(r => Math.Abs(r.Qta)));
                                // Stores the line key price Prezzo, not the net UnitPrice sent to
                                // SAP.
                                database.AddInParameter(cmd, "price", DbType.Decimal, linee[i].Key.Prezzo);
                                database.AddInParameter(cmd, "vatgroup", DbType.String, linee[i].Key.CodIva ?? "");
                                database.ExecuteNonQuery(cmd, tran);
                            }
                        }
                    }
                    foreach (RigaVenditaExt riga in righe)
                    {
                        using (DbCommand cmd = conn.CreateCommand())
                        {
                            // The -1 guard leaves rows already stamped by another document
                            // unchanged. AGGMAGOBJ stores the object type number as text, e.g.
                            // "15".
                            cmd.CommandText = "UPDATE PELBEVO_VEN_R SET AGGMAG = @docentry, AGGMAGOBJ = @objtype WHERE ID = @id AND ISNULL(AGGMAG, -1) = -1";
                            database.AddInParameter(cmd, "docentry", DbType.Int32, int.Parse(docEntry));
                            database.AddInParameter(cmd, "objtype", DbType.String, ((int)tipo).ToString());
                            database.AddInParameter(cmd, "id", DbType.Int32, riga.ID);
                            database.ExecuteNonQuery(cmd, tran);
                        }
                    }
                    tran.Commit();
                }
                catch (Exception ex)
                {
                    tran.Rollback();
                    Logger.Error("ContabilizzaVenBL --> righe del documento " + docEntry + ": " + ex.Message);
                    _scrivi("Errore aggiornamento vendite del documento " + docEntry + ": " + ex.Message, true);
                }
            }
            return docEntry;
        }

        #endregion

        #region Lettura vendite

        /// <summary>
        /// Una riga di vendita non ancora riportata in SAP, con i dati della sua testata.
        /// </summary>
        private class RigaDaContabilizzare
        {
            /// <summary>
            /// Riga is the line passed on to the documents. The other fields come from the header
            /// and drive grouping and document choice.
            /// </summary>
            public RigaVenditaExt Riga;
            public int ID_Testata;
            public int ID_Locale;
            public string CodMag;
            public DateTime DatSco;
            public string CardCode;
            public string TipRiga;
            public string RitiroImmediato;
            public DateTime? DataConsegna;
            /// <summary>
            /// True when the item's TipoArt is "2". A missing PELBEVO_OITM_S1 row counts as "1".
            /// </summary>
            public bool ContoVendita;

            public bool Reso
            {
                // A "V" row with a negative quantity also counts as a return.
                get { return TipRiga == "R" || Riga.Qta < 0; }
            }
        }

        /// <summary>
        /// Righe di vendita e di reso non ancora contabilizzate (AGGMAG -1) di articoli SAP; il cliente è quello
        /// della vendita o quello SAP della sua card, vuoto per una vendita anonima.
        /// </summary>
        private List<RigaDaContabilizzare> GetRigheDaContabilizzare()
        {
            // The JOIN with OITM keeps only items known to SAP, so rows of other items stay
            // pending. The customer is the header CardCode first, else the SAP customer linked to
            // the header's card, else empty. Rows with a null or zero quantity are never selected.
            string sql = @"SELECT r.ID, r.ID_TESTATA, r.ID_Riga, r.ItemCode, r.ITEMNAME, r.INDTAG, r.Qta, r.NETRIGA, r.UNITPRICE, r.PRCIVA, r.CODIVA,
                                  r.CODMAG, r.TipRiga, r.INMPRICE, r.DOCCUR, t.ID_LOCALE, t.CodMag AS CodMagT, t.DATSCO,
                                  CASE WHEN ISNULL(t.CardCode, '') <> '' THEN t.CardCode WHEN o.CardCode IS NULL THEN '' ELSE o.CardCode END AS CardCode,
                                  t.U_RitiroImmediato, t.U_DataConsegna, ISNULL(s.TipoArt, '1') AS TipoArt
                           FROM PELBEVO_VEN_T t
                                JOIN PELBEVO_VEN_R r ON r.ID_TESTATA = t.ID
                                JOIN OITM i ON i.ItemCode = r.ItemCode
                                LEFT JOIN PELBEVO_OITM_S1 s ON s.ItemCode = r.ItemCode
                                LEFT JOIN PELBEVO_CARD c ON c.numCard = t.NUMCARD
                                LEFT JOIN OCRD o ON o.CardCode = c.CardCode
                           WHERE ISNULL(r.AGGMAG, -1) = -1 AND r.TipRiga IN ('V', 'R') AND ISNULL(r.Qta, 0) <> 0
                           ORDER BY t.CodMag, t.DATSCO, t.ID, r.ID_Riga";
            List<RigaDaContabilizzare> righe = new List<RigaDaContabilizzare>();
            using (IDataReader dr = database.ExecuteReader(CommandType.Text, sql))
            {
                while (dr.Read())
                {
                    // The header shop is the grouping shop. A line without its own CODMAG inherits
                    // it.
                    string codMag = DataUtils.ReadString(dr["CodMagT"], true);
                    RigaVenditaExt riga = new RigaVenditaExt
                    {
                        ID = DataUtils.ReadInt(dr["ID"]), ID_Locale = DataUtils.ReadInt(dr["ID_LOCALE"]), ID_Riga = DataUtils.ReadInt(dr["ID_Riga"]),
                        ItemCode = DataUtils.ReadString(dr["ItemCode"], true), ItemName = DataUtils.ReadString(dr["ITEMNAME"], true),
                        IndTag = DataUtils.ReadInt(dr["INDTAG"]), Qta = DataUtils.ReadDecimal(dr["Qta"]), NetRiga = DataUtils.ReadDecimal(dr["NETRIGA"]),
                        UnitPrice = DataUtils.ReadDecimal(dr["UNITPRICE"]), PrcIva = DataUtils.ReadDecimal(dr["PRCIVA"]),
                        CodIva = DataUtils.ReadString(dr["CODIVA"], true), InmPrice = DataUtils.ReadDecimal(dr["INMPRICE"]),
                        CodMag = DataUtils.ReadString(dr["CODMAG"], true) == "" ? codMag : DataUtils.ReadString(dr["CODMAG"], true),
                        DocCur = DataUtils.ReadString(dr["DOCCUR"], true)
                    };
                    // A missing net total is rebuilt as unit price × quantity, e.g. 19.90 × -1 =
                    // -19.90, so ScriviDocumento can still derive a price.
                    if (riga.NetRiga == 0) riga.NetRiga = riga.UnitPrice * riga.Qta;
                    righe.Add(new RigaDaContabilizzare
                    {
                        Riga = riga,
                        ID_Testata = DataUtils.ReadInt(dr["ID_TESTATA"]),
                        ID_Locale = riga.ID_Locale,
                        CodMag = codMag,
                        DatSco = DataUtils.ReadDateTime(dr["DATSCO"]),
                        CardCode = DataUtils.ReadString(dr["CardCode"], true),
                        TipRiga = DataUtils.ReadString(dr["TipRiga"], true),
                        RitiroImmediato = DataUtils.ReadString(dr["U_RitiroImmediato"], true),
                        DataConsegna = dr["U_DataConsegna"] == DBNull.Value ? (DateTime?)null : DataUtils.ReadDateTime(dr["U_DataConsegna"]),
                        ContoVendita = DataUtils.ReadString(dr["TipoArt"], true) == "2"
                    });
                }
            }
            return righe;
        }

        /// <summary>
        /// Reads the PELBEVO_OWHS_S1 settings of a warehouse as a table. An unknown shop gives zero
        /// rows, which every caller treats as missing settings. A null code is queried as an empty
        /// string.
        /// </summary>
        private DataTable GetNegozio(string codMag)
        {
            using (DbCommand cmd = database.GetSqlStringCommand(
                "SELECT BpAssociato, SerieCorr, CauConsegna, MagContoVend, MagContoVis, MagSospesi FROM PELBEVO_OWHS_S1 WHERE WhsCode = @whs"))
            {
                database.AddInParameter(cmd, "whs", DbType.String, codMag ?? "");
                DataTable dt = new DataTable();
                using (IDataReader dr = database.ExecuteReader(cmd))
                {
                    dt.Load(dr);
                }
                return dt;
            }
        }

        /// <summary>
        /// Builds a single-sale Documento from the header data of t and the given rows. The same
        /// header serves both the sold and the returned part.
        /// </summary>
        private static Documento NuovoDocumento(RigaDaContabilizzare t, IEnumerable<RigaDaContabilizzare> righe)
        {
            return new Documento
            {
                ID_SCONTRINO = t.ID_Testata, ID_LOCALE = t.ID_Locale, CardCode = t.CardCode, CodMag = t.CodMag, DataDoc = t.DatSco,
                Righe = righe.Select(r => r.Riga).ToList()
            };
        }

        /// <summary>
        /// The date part of DataDoc, or today when it is not a DateTime.
        /// </summary>
        private static DateTime DataDocumento(Documento documento)
        {
            return documento.DataDoc is DateTime ? ((DateTime)documento.DataDoc).Date : DateTime.Today;
        }

        private static List<RigaVenditaExt> Righe(List<RigaDaContabilizzare> righe)
        {
            return righe.Select(r => r.Riga).ToList();
        }

        /// <summary>
        /// One entry per header and direction. A receipt with sold and returned rows gives two
        /// entries, e.g. (12, "V") and (12, "R").
        /// </summary>
        private static List<ID_TIPO> Vendite(List<RigaDaContabilizzare> righe)
        {
            return righe.GroupBy(r => new { r.ID_Testata, Tipo = r.Reso ? "R" : "V" }).Select(g => new ID_TIPO(g.Key.ID_Testata, g.Key.Tipo)).ToList();
        }

        /// <summary>
        /// Le vendite del gruppo registrate come bolletta (numero di ricevuta NUMRIC) non hanno scontrino: il
        /// documento le cita.
        /// </summary>
        private List<int> Bollette(List<RigaDaContabilizzare> righe)
        {
            // Receipt numbers of the group's headers, in the order the headers are met.
            List<int> bollette = new List<int>();
            foreach (int id in righe.Select(r => r.ID_Testata).Distinct())
            {
                // One query per distinct header. A header whose NUMRIC is null or 0 returns no row
                // and adds nothing.
                using (DbCommand cmd = database.GetSqlStringCommand("SELECT ISNULL(NUMRIC, 0) FROM PELBEVO_VEN_T WHERE ID = @id AND ISNULL(NUMRIC, 0) > 0"))
                {
                    database.AddInParameter(cmd, "id", DbType.Int32, id);
                    object n = database.ExecuteScalar(cmd);
                    if (n != null && n != DBNull.Value) bollette.Add(Convert.ToInt32(n));
                }
            }
            return bollette;
        }

        /// <summary>
        /// Every Add step returns "-1" when nothing was written. Any other string is taken as a
        /// DocEntry.
        /// </summary>
        private bool Esito(string docEntry, string tipo, string codMag)
        {
            bool ok = docEntry != "-1";
            _scrivi(tipo + " negozio " + codMag + (ok ? ": documento SAP " + docEntry : ": non scritto"), true);
            return ok;
        }

        #endregion
    }
}
