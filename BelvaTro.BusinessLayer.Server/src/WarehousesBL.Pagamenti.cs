/*
 * Records customer payments against SAP invoices and store cash movements, and reads customers'
 * open items and the store's card customers. WriteFattPayment and WriteInPayment each build a list
 * of (invoice DocEntry, amount) pairs and pass it to ScriviIncasso. ScriviIncasso writes one
 * incoming payment through a company borrowed from CompanyManager and released in its finally
 * block. WriteMoneyMovement writes header, payment detail and serial rows in one database
 * transaction through InserisciRiga. The two readers build parameterised queries and pass them to
 * LeggiTabellaZip with alternating name/value arguments. Each writer clears ValidationErrors first
 * and reports failure as -1 with an entry added there.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using SAPbobsCOM;
using BelvaTro.BusinessObjects;
using BelvaTro.Common.Business;
using BelvaTro.Common.Data;
using BelvaTro.Common.Logging;
using BelvaTro.Common.SAP;

namespace BelvaTro.BusinessLayer.Server
{
    /// <summary>
    /// Incassi delle fatture (pagamenti in entrata SAP), movimenti di cassa del negozio, partite aperte dei clienti
    /// e clienti card del negozio.
    /// </summary>
    public partial class WarehousesBL
    {
        /// <summary>
        /// Incasso di una fattura (PELBEVO_PAYMENT_M): importo della colonna Importo o, se manca, il residuo della
        /// fattura; restituisce il DocEntry del pagamento, -1 in errore.
        /// </summary>
        public int WriteFattPayment(DataTable testata, int fatturaDocEntry, string azienda, int soaid, object magazzino)
        {
            // Clearing first means the errors the caller sees afterwards come only from this call.
            this.ValidationErrors.Clear();
            DataRow t = testata.Rows[0];

            string cardCode = null;
            decimal residuo = 0;
            // The residual is the invoice total minus the SumApplied of invoice-type ('13') lines
            // on incoming payments that are not cancelled. ISNULL turns "no payments yet" into 0.
            // For example, DocTotal 500 with 200 already applied gives 300. A cancelled invoice
            // returns no row.
            using (DbCommand cmd = database.GetSqlStringCommand(@"SELECT T.CardCode, T.DocTotal - ISNULL((SELECT SUM(P.SumApplied) FROM RCT2 P INNER JOIN ORCT O ON O.DocEntry = P.DocNum
                                                                   WHERE P.InvType = '13' AND P.DocEntry = T.DocEntry AND O.Canceled = 'N'), 0) AS Residuo
                                                                   FROM OINV T WHERE T.DocEntry = @docEntry AND T.CANCELED = 'N'"))
            {
                database.AddInParameter(cmd, "docEntry", DbType.Int32, fatturaDocEntry);
                using (IDataReader reader = database.ExecuteReader(cmd))
                {
                    if (reader.Read())
                    {
                        cardCode = DataUtils.ReadString(reader["CardCode"]);
                        residuo = Convert.ToDecimal(reader["Residuo"]);
                    }
                }
            }
            // When no row was read, cardCode keeps its initial null, so a missing or cancelled
            // invoice ends here.
            if (cardCode == null)
            {
                this.ValidationErrors.Add(new ValidationError("WHSPYM01", "Fattura " + fatturaDocEntry.ToString() + " non trovata"));
                return -1;
            }

            // When Valore gives null for Importo, the whole residual is collected.
            object v = Valore(t, "Importo");
            decimal importo = v != null ? Convert.ToDecimal(v) : residuo;
            // The amount must lie in (0, residuo]. With a residual of 300, 300 passes, while 0 and
            // 301 are refused. An invoice that is already fully paid has residual 0 and always
            // fails here.
            if (importo <= 0 || importo > residuo)
            {
                this.ValidationErrors.Add(new ValidationError("WHSPYM02", "Importo " + importo.ToString() + " non valido: residuo della fattura " + residuo.ToString()));
                return -1;
            }

            // A one-entry list lets the single-invoice path share ScriviIncasso with the
            // multi-instalment path.
            var fatture = new List<KeyValuePair<int, decimal>> { new KeyValuePair<int, decimal>(fatturaDocEntry, importo) };
            return ScriviIncasso(t, cardCode, fatture, azienda, magazzino);
        }

        /// <summary>
        /// Incasso di più rate (PELBEVO_PAYM_ROW: DocEntry della fattura e SumApplied); cliente dalla testata o dalla
        /// prima fattura.
        /// </summary>
        public int WriteInPayment(DataTable testata, DataTable righe, string azienda, int soaid, object magazzino)
        {
            this.ValidationErrors.Clear();
            DataRow t = testata.Rows[0];
            var fatture = new List<KeyValuePair<int, decimal>>();
            // Row order is kept, so the first row decides the customer when the header has none.
            foreach (DataRow r in righe.Rows)
            {
                fatture.Add(new KeyValuePair<int, decimal>(Convert.ToInt32(r["DocEntry"]), Convert.ToDecimal(r["SumApplied"])));
            }

            object v = Valore(t, "CardCode");
            string cardCode = v != null ? v.ToString() : null;
            // When the header gives no CardCode, the customer of the first listed invoice is used.
            // With no rows at all, cardCode stays null and ScriviIncasso sends an empty string.
            if (cardCode == null && fatture.Count > 0)
            {
                using (DbCommand cmd = database.GetSqlStringCommand("SELECT CardCode FROM OINV WHERE DocEntry = @docEntry"))
                {
                    database.AddInParameter(cmd, "docEntry", DbType.Int32, fatture[0].Key);
                    cardCode = DataUtils.ReadString(database.ExecuteScalar(cmd), false, true);
                }
            }
            return ScriviIncasso(t, cardCode, fatture, azienda, magazzino);
        }

        /// <summary>
        /// Builds one SAP incoming payment from the pairs, either as a bank transfer or as cash,
        /// and returns its key or -1.
        /// </summary>
        private int ScriviIncasso(DataRow testata, string cardCode, List<KeyValuePair<int, decimal>> fatture, string azienda, object magazzino)
        {
            // After this null check, every path, including SAP errors and exceptions, returns the
            // company through the finally block.
            CompanyManager.CompanyBean bean = CompanyManager.GetInstance().GetCompany(azienda);
            if (bean == null)
            {
                this.ValidationErrors.Add(new ValidationError("WHSPYM03", "Company SAP " + azienda + " non disponibile"));
                return -1;
            }
            try
            {
                Payments pag = (Payments)bean.Company.GetBusinessObject(BoObjectTypes.oIncomingPayments);
                pag.CardCode = cardCode ?? "";
                object v = Valore(testata, "DocDate");
                // A DocDate value is cast directly, so it must arrive as a DateTime. Without one,
                // today's date is used.
                pag.DocDate = v != null ? (DateTime)v : DateTime.Today;
                decimal totale = 0;
                for (int i = 0; i < fatture.Count; i++)
                {
                    if (i > 0) pag.Invoices.Add();
                    pag.Invoices.DocEntry = fatture[i].Key;
                    pag.Invoices.InvoiceType = BoRcptInvTypes.it_Invoice;
                    pag.Invoices.SumApplied = (double)fatture[i].Value;
                    // totale is the sum of the applied amounts and becomes the whole transfer or
                    // cash sum, so the payment total always equals its invoice lines.
                    totale += fatture[i].Value;
                }
                // bonifico se indicato il conto, altrimenti contanti
                if ((v = Valore(testata, "TransferAccount")) != null)
                {
                    pag.TransferAccount = v.ToString();
                    pag.TransferSum = (double)totale;
                    // The transfer date always equals the payment document date.
                    pag.TransferDate = pag.DocDate;
                    if ((v = Valore(testata, "TransferReference")) != null) pag.TransferReference = v.ToString();
                }
                else
                {
                    pag.CashSum = (double)totale;
                    if ((v = Valore(testata, "CashAccount")) != null) pag.CashAccount = v.ToString();
                }
                v = Valore(testata, "Comments");
                // Without Comments, the remark names the store through the magazzino value.
                pag.Remarks = v != null ? v.ToString() : "Incasso negozio " + Convert.ToString(magazzino);

                // A non-zero Add result is a failure. The SAP error code is appended to the
                // prefix, so code -5002 becomes "WHSPYM-5002".
                if (pag.Add() != 0)
                {
                    int errCode;
                    string errMsg;
                    bean.Company.GetLastError(out errCode, out errMsg);
                    this.ValidationErrors.Add(new ValidationError("WHSPYM" + errCode.ToString(), errMsg));
                    return -1;
                }
                // GetNewObjectKey gives the key of the object just added as a string; here that is
                // the payment DocEntry.
                return int.Parse(bean.Company.GetNewObjectKey());
            }
            catch (Exception ex)
            {
                Logger.Error("WarehousesBL --> scrittura incasso: " + ex.Message);
                this.ValidationErrors.Add(new ValidationError("WHSPYM04", ex.Message));
                return -1;
            }
            finally
            {
                CompanyManager.GetInstance().ReleaseCompany(bean);
            }
        }

        /// <summary>
        /// Movimento di cassa del negozio: testata PELBEVO_VENPAG_T, dettaglio pagamenti PELBEVO_VENPAG_P e seriali
        /// PELBEVO_VEN_S, in una transazione; restituisce l'ID della testata.
        /// </summary>
        public int WriteMoneyMovement(DataTable testata, DataTable righe, DataTable incassi, string azienda, int soaid, object magazzino)
        {
            this.ValidationErrors.Clear();
            int id = -1;
            string codMag = Convert.ToString(magazzino);
            // All rows go through one connection and one transaction, so headers, details and
            // serials are committed or rolled back together.
            using (DbConnection conn = database.CreateConnection())
            {
                conn.Open();
                DbTransaction trans = conn.BeginTransaction();
                try
                {
                    foreach (DataRow r in testata.Rows)
                    {
                        // Each table gets its own column list, and InserisciRiga keeps only the
                        // columns that have a value.
                        InserisciRiga("PELBEVO_VENPAG_T", r, codMag, trans, "ID_LOCALE", "CODMAG", "NUMCAS", "DATPAG", "CODPAG", "TIPOPAG", "TOTPAG", "Stato");
                        using (DbCommand cmd = database.GetSqlStringCommand("SELECT MAX(ID) FROM PELBEVO_VENPAG_T"))
                        {
                            // The id is read inside the transaction as MAX(ID) just after the
                            // first header insert, and the id < 0 guard keeps it. With several
                            // header rows, the returned id is the one after the first. With no
                            // header rows, id stays -1 even though details and serials are still
                            // committed.
                            if (id < 0) id = Convert.ToInt32(database.ExecuteScalar(cmd, trans));
                        }
                    }
                    foreach (DataRow r in righe.Rows)
                        InserisciRiga("PELBEVO_VENPAG_P", r, codMag, trans, "ID_LOCALE", "CODMAG", "NUMCAS", "CODPAG", "IMPORTO");
                    foreach (DataRow r in incassi.Rows)
                        InserisciRiga("PELBEVO_VEN_S", r, codMag, trans, "ID_LOCALE", "ID_RIGA", "CODMAG", "NUMCAS", "ItemCode", "SERIALE");
                    trans.Commit();
                }
                catch (Exception ex)
                {
                    // Any failure rolls back every row of the movement and returns -1, with the
                    // message under WHSMOV01.
                    trans.Rollback();
                    Logger.Error("WarehousesBL --> scrittura movimento di cassa: " + ex.Message);
                    this.ValidationErrors.Add(new ValidationError("WHSMOV01", ex.Message));
                    id = -1;
                }
            }
            return id;
        }

        // Inserisce le colonne della riga che la tabella ha (CODMAG mancante = magazzino del negozio).
        private void InserisciRiga(string tabella, DataRow r, string codMag, DbTransaction trans, params string[] colonne)
        {
            var nomi = new List<string>();
            var valori = new List<object>();
            foreach (string c in colonne)
            {
                // Columns whose value is null are left out of the statement. CODMAG alone falls
                // back to the store code.
                object v = Valore(r, c);
                if (v == null && c == "CODMAG") v = codMag;
                if (v == null) continue;
                nomi.Add(c);
                valori.Add(v);
            }
            // Column names come from the callers' fixed lists, and each value is bound to a
            // parameter of the same name. For example, ID_LOCALE and CODMAG give "INSERT INTO T
            // (ID_LOCALE, CODMAG) VALUES (@ID_LOCALE, @CODMAG)".
            string query = "INSERT INTO " + tabella + " (" + string.Join(", ", nomi) + ") VALUES (@" + string.Join(", @", nomi) + ")";
            using (DbCommand cmd = database.GetSqlStringCommand(query))
            {
                for (int i = 0; i < nomi.Count; i++)
                {
                    object v = valori[i];
                    // The parameter type follows the runtime value: DateTime; decimal or double as
                    // Decimal; integer types as Int32; anything else as String.
                    DbType tipo = v is DateTime ? DbType.DateTime : v is decimal || v is double ? DbType.Decimal : v is int || v is short || v is long ? DbType.Int32 : DbType.String;
                    database.AddInParameter(cmd, nomi[i], tipo, v);
                }
                database.ExecuteNonQuery(cmd, trans);
            }
        }

        /// <summary>
        /// Partite aperte dei clienti dalla data: fatture non saldate (totale meno incassi), consegne e ordini aperti.
        /// </summary>
        public byte[] GetDTPagamentiAperti(string[] cardcods, DateTime datefrom, int soaid)
        {
            // The arguments alternate names and values: "datefrom", the date, then "card0", code0,
            // "card1", code1. The time part is dropped so the whole starting day counts.
            var parametri = new List<object> { "datefrom", datefrom.Date };
            string filtro = "";
            // With null or empty cardcods there is no customer filter, and every customer is read.
            if (cardcods != null && cardcods.Length > 0)
            {
                var nomi = new List<string>();
                for (int i = 0; i < cardcods.Length; i++)
                {
                    nomi.Add("@card" + i.ToString());
                    parametri.Add("card" + i.ToString());
                    parametri.Add(cardcods[i]);
                }
                // Two codes give " AND T.CardCode IN (@card0, @card1)". The same text is appended
                // to all three SELECTs, which share the parameters.
                filtro = " AND T.CardCode IN (" + string.Join(", ", nomi) + ")";
            }
            // Invoices (13) report the unpaid residual, computed as in WriteFattPayment. Open
            // deliveries (15) and open orders (17) report their full total. The outer Residuo > 0
            // drops paid invoices and zero-total documents. Rows are sorted by customer, then
            // date.
            string query = @"SELECT * FROM (
                               SELECT 13 AS ObjType, T.DocEntry, T.DocNum, T.DocDate, T.DocDueDate, T.CardCode, T.CardName, T.DocTotal,
                                      T.DocTotal - ISNULL((SELECT SUM(P.SumApplied) FROM RCT2 P INNER JOIN ORCT O ON O.DocEntry = P.DocNum
                                                           WHERE P.InvType = '13' AND P.DocEntry = T.DocEntry AND O.Canceled = 'N'), 0) AS Residuo
                               FROM OINV T WHERE T.CANCELED = 'N' AND T.DocDate >= @datefrom" + filtro + @"
                               UNION ALL
                               SELECT 15, T.DocEntry, T.DocNum, T.DocDate, T.DocDueDate, T.CardCode, T.CardName, T.DocTotal, T.DocTotal
                               FROM ODLN T WHERE T.CANCELED = 'N' AND T.DocStatus = 'O' AND T.DocDate >= @datefrom" + filtro + @"
                               UNION ALL
                               SELECT 17, T.DocEntry, T.DocNum, T.DocDate, T.DocDueDate, T.CardCode, T.CardName, T.DocTotal, T.DocTotal
                               FROM ORDR T WHERE T.CANCELED = 'N' AND T.DocStatus = 'O' AND T.DocDate >= @datefrom" + filtro + @"
                             ) AS A WHERE Residuo > 0 ORDER BY CardCode, DocDate, ObjType, DocEntry";
            return LeggiTabellaZip(query, "PAGAMENTI_APERTI", parametri.ToArray());
        }

        /// <summary>
        /// Clienti card del negozio con fido (capienza) maggiore di zero; opzioni: "0" fidelity scadute, "1" solo
        /// loyalty (fidelity attiva), "2" tutti (nessuna opzione = tutti).
        /// </summary>
        public byte[] GetClientiCard(string whsCode, string[] options)
        {
            var condizioni = new List<string>();
            // tutti starts true only when no option is given.
            bool tutti = options == null || options.Length == 0;
            if (options != null)
            {
                foreach (string o in options)
                {
                    // Options are trimmed and null counts as empty. Values other than "0", "1" and
                    // "2" are ignored.
                    switch ((o ?? "").Trim())
                    {
                        // Conditions are joined with OR. Passing both "0" and "1" therefore
                        // returns every active fidelity card, since "1" already includes the
                        // expired ones.
                        case "0": condizioni.Add("(ISNULL(C.FidelityAttiva, 'N') = 'Y' AND C.dataScadenza < @oggi)"); break;
                        case "1": condizioni.Add("ISNULL(C.FidelityAttiva, 'N') = 'Y'"); break;
                        // A "2" anywhere in the options removes all filtering, whatever else is
                        // passed.
                        case "2": tutti = true; break;
                    }
                }
            }
            // Options that are all unknown, such as {"x"}, add no condition and so give no filter,
            // the same as "2".
            string filtro = tutti || condizioni.Count == 0 ? "" : " AND (" + string.Join(" OR ", condizioni) + ")";
            string query = @"SELECT C.numCard, C.CardCode, C.tipoCard, C.nome, C.cognome, C.RagSociale, C.email, C.cellulare,
                                    C.Fido, C.FidelityAttiva, C.dataScadenza, C.WhsCode
                             FROM PELBEVO_CARD C WHERE C.WhsCode = @whsCode AND ISNULL(C.Fido, 0) > 0" + filtro + " ORDER BY C.cognome, C.nome, C.numCard";
            // @oggi is always bound, even when no condition uses it. Only cards with Fido above
            // zero are ever returned.
            return LeggiTabellaZip(query, "CLIENTI_CARD", "whsCode", whsCode, "oggi", DateTime.Today);
        }
    }
}
