// Stand-in for SAP Business One DI API (SAPbobsCOM): Documents.Add writes a marketing or inventory document
// into its SAP tables (header O???, lines ???1 by object type): new DocEntry/DocNum, card name and item
// descriptions from OCRD/OITM, line totals, user fields as U_ columns; GetNewObjectKey gives the DocEntry.
// Receipts (59, 20, 16) add the stock of each line to OITW.OnHand, issues (60, 21, 15) take it away; the whole
// document is written in one transaction. A new line is open (OpenQty = Quantity); a line based on another document
// (BaseType/BaseEntry/BaseLine, the base table from the object type, or OWTQ for a transfer request) takes its quantity
// off the base line's OpenQty (not below 0), closes it at 0 (LineStatus 'C') and closes the base document (DocStatus
// 'C') when it has no open line left, in the same transaction. GetByKey reads the header of a document (key, number,
// partner, dates, comments); Close closes it and its lines.
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Globalization;

namespace SAPbobsCOM
{
    public partial class Documents
    {
        private static readonly Dictionary<BoObjectTypes, string> Tables = new Dictionary<BoObjectTypes, string>
        {
            { BoObjectTypes.oInvoices, "INV" },
            { BoObjectTypes.oCreditNotes, "RIN" },
            { BoObjectTypes.oDeliveryNotes, "DLN" },
            { BoObjectTypes.oReturns, "RDN" },
            { BoObjectTypes.oOrders, "RDR" },
            { BoObjectTypes.oPurchaseInvoices, "PCH" },
            { BoObjectTypes.oPurchaseCreditNotes, "RPC" },
            { BoObjectTypes.oPurchaseDeliveryNotes, "PDN" },
            { BoObjectTypes.oPurchaseReturns, "RPD" },
            { BoObjectTypes.oPurchaseOrders, "POR" },
            { BoObjectTypes.oQuotations, "QUT" },
            { BoObjectTypes.oInventoryGenEntry, "IGN" },
            { BoObjectTypes.oInventoryGenExit, "IGE" }
        };

        internal override int AddObject()
        {
            Company.ClearError();
            string t = Tables[DocObjectCode];
            bool conPartner = DocObjectCode != BoObjectTypes.oInventoryGenEntry && DocObjectCode != BoObjectTypes.oInventoryGenExit;
            bool propriaTransazione = false;
            try
            {
                string cardName = CardName;
                if (conPartner)
                {
                    if (CardCode == "")
                    {
                        return Company.SetError(-5002, "Codice business partner mancante");
                    }
                    object name = Company.Scalar("SELECT CardName FROM OCRD WHERE CardCode = @c", "@c", CardCode);
                    if (name == null && Company.Scalar("SELECT COUNT(*) FROM OCRD WHERE CardCode = @c", "@c", CardCode).ToString() == "0")
                    {
                        return Company.SetError(-10, "Business partner " + CardCode + " non trovato (OCRD)");
                    }
                    if (cardName == "") cardName = Convert.ToString(name);
                }
                var righe = new List<Row>();
                foreach (Row r in Lines.Rows)
                {
                    if (Lines.Text(r, "ItemCode") != "") righe.Add(r);
                }
                if (righe.Count == 0)
                {
                    return Company.SetError(-5002, "Il documento non ha righe");
                }
                if (!Company.InTransaction)
                {
                    Company.StartTransaction();
                    propriaTransazione = true;
                }
                int segno = Segno();
                // DocEntry and DocNum are the highest existing value plus one. SAP Business One
                // takes them from its own numbering and the document series, so here Series is
                // only stored and never used to number.
                int docEntry = Convert.ToInt32(Company.Scalar("SELECT ISNULL(MAX(DocEntry), 0) + 1 FROM O" + t));
                int docNum = DocNum > 0 ? DocNum : Convert.ToInt32(Company.Scalar("SELECT ISNULL(MAX(DocNum), 0) + 1 FROM O" + t));
                DateTime oggi = DateTime.Today;
                DateTime docDate = DocDate == default(DateTime) ? oggi : DocDate;
                double totale = 0;
                int lineNum = 0;
                foreach (Row r in righe)
                {
                    string item = Lines.Text(r, "ItemCode");
                    object nome = Company.Scalar("SELECT ItemName FROM OITM WHERE ItemCode = @i", "@i", item);
                    if (nome == null && Company.Scalar("SELECT COUNT(*) FROM OITM WHERE ItemCode = @i", "@i", item).ToString() == "0")
                    {
                        return Company.SetError(-10, "Articolo " + item + " non trovato (OITM)");
                    }
                    double qta = Num(r, "Quantity");
                    double prezzo = r.Values.ContainsKey("UnitPrice") ? Num(r, "UnitPrice") : Num(r, "Price");
                    double sconto = Num(r, "DiscountPercent");
                    double prezzoNetto = prezzo * (1 - sconto / 100);
                    double totRiga = r.Values.ContainsKey("LineTotal") ? Num(r, "LineTotal") : qta * prezzoNetto;
                    totale += totRiga;
                    string descr = Lines.Text(r, "ItemDescription");
                    var valori = new List<object>
                    {
                        "DocEntry", docEntry, "LineNum", lineNum, "ObjType", ((int)DocObjectCode).ToString(),
                        "ItemCode", item, "Dscription", descr != "" ? descr : Convert.ToString(nome),
                        "Quantity", qta, "OpenQty", qta, "Price", prezzoNetto, "PriceBefDi", prezzo,
                        "PriceAfVAT", Num(r, "PriceAfterVAT"), "DiscPrcnt", sconto, "LineTotal", totRiga,
                        "Currency", Lines.Text(r, "Currency"), "WhsCode", Lines.Text(r, "WarehouseCode"),
                        "VatGroup", Lines.Text(r, "VatGroup"), "AcctCode", Lines.Text(r, "AccountCode"),
                        "BaseType", r.Values.ContainsKey("BaseType") ? r.Values["BaseType"] : -1,
                        "BaseEntry", r.Values.ContainsKey("BaseEntry") ? r.Values["BaseEntry"] : null,
                        "BaseLine", r.Values.ContainsKey("BaseLine") ? r.Values["BaseLine"] : null,
                        "DocDate", docDate, "FreeTxt", Lines.Text(r, "FreeText")
                    };
                    AddUserFields(r.UserFields, valori);
                    Insert(t + "1", valori);
                    if (segno != 0)
                    {
                        MuoviGiacenza(item, Lines.Text(r, "WarehouseCode"), segno * qta);
                    }
                    int esito = EvadiBase(Company, r, qta);
                    if (esito != 0)
                    {
                        return esito;
                    }
                    lineNum++;
                }
                // DocTotal here is the sum of the line totals less the header discount, with no
                // tax added, and no journal entry is posted. In SAP Business One the document
                // total includes VAT, and invoices and similar documents post a journal entry.
                var testata = new List<object>
                {
                    "DocEntry", docEntry, "DocNum", docNum, "Series", Series, "ObjType", ((int)DocObjectCode).ToString(),
                    "DocDate", docDate, "DocDueDate", DocDueDate == default(DateTime) ? docDate : DocDueDate,
                    "TaxDate", TaxDate == default(DateTime) ? docDate : TaxDate,
                    "CardCode", CardCode, "CardName", cardName, "NumAtCard", NumAtCard, "ShipToCode", ShipToCode,
                    "PayToCode", PayToCode, "SlpCode", SalesPersonCode, "DocCur", DocCurrency,
                    "DiscPrcnt", DiscountPercent, "DocTotal", totale * (1 - DiscountPercent / 100),
                    "Comments", Comments, "JrnlMemo", JournalMemo, "CreateDate", oggi, "UpdateDate", oggi
                };
                if (DocObjectCode == BoObjectTypes.oDeliveryNotes)
                {
                    testata.Add("Borrowed");
                    testata.Add(Borrowed == BoYesNoEnum.tYES ? "Y" : "N");
                }
                AddUserFields(UserFields, testata);
                Insert("O" + t, testata);
                if (propriaTransazione)
                {
                    Company.EndTransaction(BoWfTransOpt.wf_Commit);
                }
                Company.NewObjectKey = docEntry.ToString(CultureInfo.InvariantCulture);
                DocEntry = docEntry;
                DocNum = docNum;
                return 0;
            }
            catch (SqlException ex)
            {
                return Company.SetError(ex);
            }
            finally
            {
                if (propriaTransazione && Company.InTransaction)
                {
                    Company.EndTransaction(BoWfTransOpt.wf_RollBack);
                }
            }
        }

        /// <summary>
        /// Invoices, credit notes, purchase invoices and purchase credit notes move no stock in
        /// this stub. In SAP Business One those documents also change the stock of inventory items
        /// when they are not based on a document that already moved it.
        /// </summary>
        private int Segno()
        {
            switch (DocObjectCode)
            {
                case BoObjectTypes.oInventoryGenEntry:
                case BoObjectTypes.oPurchaseDeliveryNotes:
                case BoObjectTypes.oReturns:
                    return 1;
                case BoObjectTypes.oInventoryGenExit:
                case BoObjectTypes.oPurchaseReturns:
                case BoObjectTypes.oDeliveryNotes:
                    return -1;
                default:
                    return 0;
            }
        }

        // Table (without O/1) of a base document by its object type; null if the stand-in does not keep that type.
        private static string TabellaBase(int tipo)
        {
            string t;
            if (Tables.TryGetValue((BoObjectTypes)tipo, out t)) return t;
            return tipo == (int)BoObjectTypes.oInventoryTransferRequest ? "WTQ" : null;
        }

        // A line based on another document (BaseType not -1) takes its quantity off the open quantity of the base line
        // (not below 0), closes the line at 0 and the base document when none of its lines is left open. 0, or the
        // error code when the base type or line is unknown.
        internal static int EvadiBase(Company company, Row r, double qta)
        {
            object v;
            int tipo = r.Values.TryGetValue("BaseType", out v) && v != null ? Convert.ToInt32(v) : -1;
            if (tipo == -1)
            {
                return 0;
            }
            int entry = r.Values.TryGetValue("BaseEntry", out v) && v != null ? Convert.ToInt32(v) : 0;
            int riga = r.Values.TryGetValue("BaseLine", out v) && v != null ? Convert.ToInt32(v) : 0;
            string t = TabellaBase(tipo);
            if (t == null)
            {
                return company.SetError(-5002, "Tipo documento base " + tipo + " non gestito");
            }
            if (company.Execute("UPDATE " + t + "1 SET OpenQty = CASE WHEN ISNULL(OpenQty, Quantity) > @q THEN ISNULL(OpenQty, Quantity) - @q ELSE 0 END"
                + " WHERE DocEntry = @e AND LineNum = @l", "@q", qta, "@e", entry, "@l", riga) == 0)
            {
                return company.SetError(-2028, "Riga " + riga + " del documento base " + entry + " non trovata (" + t + "1)");
            }
            company.Execute("UPDATE " + t + "1 SET LineStatus = 'C' WHERE DocEntry = @e AND LineNum = @l AND OpenQty <= 0", "@e", entry, "@l", riga);
            company.Execute("UPDATE O" + t + " SET DocStatus = 'C' WHERE DocEntry = @e AND NOT EXISTS (SELECT 1 FROM " + t
                + "1 WHERE DocEntry = @e AND ISNULL(LineStatus, 'O') = 'O')", "@e", entry);
            return 0;
        }

        private void MuoviGiacenza(string itemCode, string whsCode, double quantita)
        {
            if (Company.Execute("UPDATE OITW SET OnHand = ISNULL(OnHand, 0) + @q WHERE ItemCode = @i AND WhsCode = @w",
                "@q", quantita, "@i", itemCode, "@w", whsCode) == 0)
            {
                Company.Execute("INSERT INTO OITW (ItemCode, WhsCode, OnHand) VALUES (@i, @w, @q)", "@i", itemCode, "@w", whsCode, "@q", quantita);
            }
        }

        private int caricato = -1;

        private bool LoadByKey(int docEntry)
        {
            Company.ClearError();
            string t = Tables[DocObjectCode];
            using (SqlCommand cmd = Company.CreateCommand("SELECT DocEntry, DocNum, CardCode, CardName, DocDate, DocDueDate, TaxDate, NumAtCard, Comments FROM O" + t + " WHERE DocEntry = @e", "@e", docEntry))
            using (SqlDataReader r = cmd.ExecuteReader())
            {
                if (!r.Read())
                {
                    Company.SetError(-2028, "Documento " + docEntry + " non trovato (O" + t + ")");
                    return false;
                }
                DocEntry = r.GetInt32(0);
                DocNum = r.IsDBNull(1) ? 0 : r.GetInt32(1);
                CardCode = r.IsDBNull(2) ? "" : r.GetString(2);
                CardName = r.IsDBNull(3) ? "" : r.GetString(3);
                if (!r.IsDBNull(4)) DocDate = r.GetDateTime(4);
                if (!r.IsDBNull(5)) DocDueDate = r.GetDateTime(5);
                if (!r.IsDBNull(6)) TaxDate = r.GetDateTime(6);
                NumAtCard = r.IsDBNull(7) ? "" : r.GetString(7);
                Comments = r.IsDBNull(8) ? "" : r.GetString(8);
            }
            caricato = docEntry;
            return true;
        }

        public int Close()
        {
            Company.ClearError();
            if (caricato < 0)
            {
                return Company.SetError(-1, "Nessun documento letto (GetByKey)");
            }
            string t = Tables[DocObjectCode];
            try
            {
                if (Convert.ToString(Company.Scalar("SELECT DocStatus FROM O" + t + " WHERE DocEntry = @e", "@e", caricato)) == "C")
                {
                    return Company.SetError(-5006, "Documento " + caricato + " già chiuso");
                }
                Company.Execute("UPDATE O" + t + " SET DocStatus = 'C', UpdateDate = @d WHERE DocEntry = @e", "@d", DateTime.Today, "@e", caricato);
                Company.Execute("UPDATE " + t + "1 SET LineStatus = 'C', OpenQty = 0 WHERE DocEntry = @e", "@e", caricato);
                return 0;
            }
            catch (SqlException ex)
            {
                return Company.SetError(ex);
            }
        }

        private double Num(Row r, string name)
        {
            object v;
            return r.Values.TryGetValue(name, out v) && v != null ? Convert.ToDouble(v, CultureInfo.InvariantCulture) : 0;
        }

        internal static void AddUserFields(UserFields campi, List<object> valori)
        {
            for (int i = 0; i < campi.Fields.Count; i++)
            {
                Field f = campi.Fields.Item(i);
                valori.Add(f.Name);
                valori.Add(f.Value);
            }
        }

        // INSERT of the given column/value pairs (a column given twice keeps its last value).
        internal static void Insert(Company company, string table, List<object> valori)
        {
            var colonne = new List<string>();
            var parametri = new List<object>();
            for (int i = 0; i + 1 < valori.Count; i += 2)
            {
                string col = (string)valori[i];
                int gia = colonne.FindIndex(c => string.Equals(c, col, StringComparison.OrdinalIgnoreCase));
                if (gia >= 0)
                {
                    parametri[gia * 2 + 1] = valori[i + 1];
                    continue;
                }
                colonne.Add(col);
                parametri.Add("@p" + colonne.Count);
                parametri.Add(valori[i + 1]);
            }
            var nomi = new List<string>();
            for (int i = 0; i < parametri.Count; i += 2) nomi.Add((string)parametri[i]);
            company.Execute("INSERT INTO " + table + " (" + string.Join(", ", colonne) + ") VALUES (" + string.Join(", ", nomi) + ")", parametri.ToArray());
        }

        private void Insert(string table, List<object> valori)
        {
            Insert(Company, table, valori);
        }
    }
}
