/*
 * Serves the shop's back-office queries and iRetail order handling from SAP data. A back-office
 * type is first turned into an SAP object number, then into a table stem via EtichetteBL, and that
 * stem is put into the SQL as "O"+stem for headers and stem+"1" for lines. The query methods hand
 * their SQL and name/value parameter pairs to LeggiTabella or LeggiTabellaZip. Closing orders goes
 * through a pooled CompanyManager connection that is always released. The four virtual methods
 * only throw until a subclass overrides them.
 */
using System;
using System.Collections.Generic;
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
    /// Elenco documenti del back-office del negozio, documenti ancora da evadere, ordini clienti iRetail
    /// (elenco, righe, proprietà, chiusura) e metodi personalizzabili.
    /// </summary>
    public partial class WarehousesBL
    {
        /// <summary>
        /// Tipo oggetto SAP del tipo documento di back-office; -1 se il tipo non è un documento SAP.
        /// </summary>
        protected static int GetObjTypeBackOffice(TypeBackOffice tipo)
        {
            // Several enum values share one object number, so the mapping cannot be reversed; for
            // example UMRIP gives 60 and CONSINTERNO gives 15.
            switch (tipo)
            {
                case TypeBackOffice.CONSINTERNO:
                case TypeBackOffice.CONSEGNA:
                case TypeBackOffice.CONSINTER:
                    return 15;
                case TypeBackOffice.TRASFSTOCK:
                case TypeBackOffice.INTERCOMPANY:
                    return 67;
                case TypeBackOffice.EMRIP:
                case TypeBackOffice.CARICOINTERNO:
                    return 59;
                case TypeBackOffice.UMRIP:
                    return 60;
                case TypeBackOffice.FATTURA:
                case TypeBackOffice.FATTINTER:
                    return 13;
                case TypeBackOffice.NOTACREDITO:
                    return 14;
                case TypeBackOffice.RESOFORNITORE:
                    return 21;
                case TypeBackOffice.DDTFORNITORE:
                    return 20;
                case TypeBackOffice.RESB2C:
                    return 16;
                case TypeBackOffice.ORDB2C:
                    return 17;
                // Callers take -1 as "not a document": GetElencoDocBackOffice checks for it and
                // rejects the type before building any SQL.
                default:
                    return -1;
            }
        }

        /// <summary>
        /// Documenti SAP del tipo indicato fatti dal negozio (provenienza SOAID o righe sul magazzino del negozio)
        /// con data documento nel periodo.
        /// </summary>
        public byte[] GetElencoDocBackOffice(TypeBackOffice tipo, DateTime dataDa, DateTime dataA, int soaid)
        {
            int objType = GetObjTypeBackOffice(tipo);
            if (objType < 0)
                throw new Exception("Tipo documento di back-office " + tipo.ToString() + " non gestito nell'elenco documenti SAP");

            // The stem goes into the SQL as text rather than as a parameter, which is why the
            // object number is checked before this call.
            string t = EtichetteBL.GetDBFromObjType(objType);
            // With the LEFT OUTER JOIN, a document that has no PELBEVO_DOC_S1 row can still match
            // through the EXISTS branch. A document belongs to the shop if its source is soaid, or
            // if any of its lines uses the shop's warehouse as WhsCode or FromWhsCod.
            string query = @"SELECT T.DocEntry, T.DocNum, T.ObjType, T.DocDate, T.TaxDate, T.CardCode, T.CardName, T.NumAtCard, T.DocTotal,
                                    T.DocStatus, T.Comments, S.SOA_PROVENIENZA
                             FROM O" + t + @" T LEFT OUTER JOIN PELBEVO_DOC_S1 S ON S.DocEntry = T.DocEntry AND S.ObjType = @objType
                             WHERE T.CANCELED = 'N' AND T.DocDate >= @dataDa AND T.DocDate <= @dataA
                               AND (S.SOA_PROVENIENZA = @soaid OR EXISTS (SELECT 1 FROM " + t + @"1 R WHERE R.DocEntry = T.DocEntry
                                                                          AND (R.WhsCode = @whsCode OR R.FromWhsCod = @whsCode)))
                             ORDER BY T.DocDate, T.DocEntry";
            // Both bounds drop their time part, so the period covers whole calendar days from
            // dataDa to dataA inclusive; the warehouse comes from GetMagazzino(soaid).
            return LeggiTabellaZip(query, "ELENCO_DOC_BACKOFFICE", "objType", objType, "dataDa", dataDa.Date, "dataA", dataA.Date,
                "soaid", soaid, "whsCode", GetMagazzino(soaid));
        }

        /// <summary>
        /// Documenti ancora da evadere del magazzino per il tipo (numero oggetto SAP o nome TypeBackOffice): i DocNum
        /// dei documenti aperti con righe aperte sul magazzino, separati da virgola ("" se nessuno).
        /// </summary>
        public string getToBeCreBackOffice(string whscode, string doctype)
        {
            int objType;
            // A number such as "60" is used as it is. Otherwise the text is read
            // case-insensitively as a TypeBackOffice name, so "umrip" also gives 60, and
            // Enum.Parse throws on a name that is not in the enum.
            if (!int.TryParse(doctype, out objType))
                objType = GetObjTypeBackOffice((TypeBackOffice)Enum.Parse(typeof(TypeBackOffice), doctype, true));
            string t = EtichetteBL.GetDBFromObjType(objType);
            // This only rejects types for which GetDBFromObjType returns an empty stem.
            if (t.Equals(""))
                throw new Exception("Tipo documento " + doctype + " non gestito");

            // DISTINCT is needed because the join yields one row per open line, so a document with
            // three open lines on the warehouse would otherwise be listed three times.
            string query = @"SELECT DISTINCT T.DocNum FROM O" + t + " T INNER JOIN " + t + @"1 R ON R.DocEntry = T.DocEntry
                             WHERE T.CANCELED = 'N' AND T.DocStatus = 'O' AND R.LineStatus = 'O' AND R.WhsCode = @whsCode ORDER BY T.DocNum";
            var numeri = new List<string>();
            foreach (DataRow r in LeggiTabella(query, "DA_EVADERE", "whsCode", whscode).Rows)
                numeri.Add(r["DocNum"].ToString());
            // An empty list joins to "", which is the "nothing to process" result.
            return string.Join(",", numeri);
        }

        /// <summary>
        /// Checks the object number given as text and returns its table stem. Text that is not a
        /// number leaves t empty and is rejected; 67 is refused even though it has a stem.
        /// </summary>
        private static string TabellaOrdiniIRetail(string objType)
        {
            int obj;
            string t = int.TryParse(objType, out obj) ? EtichetteBL.GetDBFromObjType(obj) : "";
            if (t.Equals("") || obj == 67)
                throw new Exception("ObjType " + objType + " non valido per gli ordini iRetail");
            return t;
        }

        /// <summary>
        /// Ordini iRetail aperti del cliente (tutti i clienti se cardCode è vuoto) per il tipo documento.
        /// </summary>
        public byte[] GetElencoOrdiniIRetail(string cardCode, string objType, int soaid)
        {
            string t = TabellaOrdiniIRetail(objType);
            // When @cardCode is empty, the first condition is true for every row, so all open
            // orders of that type are returned.
            string query = @"SELECT T.DocEntry, T.DocNum, T.ObjType, T.DocDate, T.DocDueDate, T.CardCode, T.CardName, T.NumAtCard, T.DocTotal, T.Comments
                             FROM O" + t + @" T WHERE T.CANCELED = 'N' AND T.DocStatus = 'O' AND (@cardCode = '' OR T.CardCode = @cardCode)
                             ORDER BY T.DocDate, T.DocEntry";
            // A null cardCode is turned into "" so that it reaches the all-customers branch
            // instead of matching nothing.
            return LeggiTabellaZip(query, "ORDINI_IRETAIL", "cardCode", cardCode ?? "");
        }

        /// <summary>
        /// Righe dell'ordine iRetail.
        /// </summary>
        public byte[] GetRigheOrdiniIRetail(int docentry, string objType, int soaid)
        {
            string t = TabellaOrdiniIRetail(objType);
            // OpenQty is read next to Quantity, so the caller can see how much of each line is
            // still open.
            string query = @"SELECT R.DocEntry, R.LineNum, R.ItemCode, R.Dscription, R.Quantity, R.OpenQty, R.Price, R.PriceBefDi, R.DiscPrcnt,
                                    R.LineTotal, R.WhsCode, R.VatGroup, R.LineStatus, R.FreeTxt
                             FROM " + t + "1 R WHERE R.DocEntry = @docEntry ORDER BY R.LineNum";
            return LeggiTabellaZip(query, "RIGHE_ORDINI_IRETAIL", "docEntry", docentry);
        }

        /// <summary>
        /// Proprietà dell'ordine iRetail: dati di testata, campagna acquisti e negozio di provenienza.
        /// </summary>
        public byte[] GetPropOrdiniIRetail(int docentry, string objType, int soaid)
        {
            string t = TabellaOrdiniIRetail(objType);
            // This join matches on T.ObjType, while GetElencoDocBackOffice passes the object
            // number as a parameter. The result is at most one row, and CAMPACQU and
            // SOA_PROVENIENZA are null when there is no PELBEVO_DOC_S1 row.
            string query = @"SELECT T.DocEntry, T.DocNum, T.ObjType, T.DocStatus, T.DocDate, T.DocDueDate, T.TaxDate, T.CardCode, T.CardName,
                                    T.NumAtCard, T.SlpCode, T.ShipToCode, T.PayToCode, T.Comments, T.DocTotal, S.CAMPACQU, S.SOA_PROVENIENZA
                             FROM O" + t + @" T LEFT OUTER JOIN PELBEVO_DOC_S1 S ON S.DocEntry = T.DocEntry AND S.ObjType = T.ObjType
                             WHERE T.DocEntry = @docEntry";
            return LeggiTabellaZip(query, "PROP_ORDINI_IRETAIL", "docEntry", docentry);
        }

        /// <summary>
        /// Chiude in SAP gli ordini iRetail evasi dalla vendita idlocale del negozio; false al primo ordine non chiuso
        /// (l'errore SAP è nei ValidationErrors).
        /// </summary>
        public bool ChiudiOrdiniIRetail(List<int> docs, string azienda, int idlocale, string objTy, int soaid)
        {
            // The errors are cleared first, so after a false result they describe only this call.
            this.ValidationErrors.Clear();
            // Called only for its checks: an invalid objTy throws here, before any company
            // connection is taken, and it also makes the int.Parse below reliable.
            TabellaOrdiniIRetail(objTy);

            CompanyManager.CompanyBean bean = CompanyManager.GetInstance().GetCompany(azienda);
            if (bean == null)
            {
                this.ValidationErrors.Add(new ValidationError("WHSORD01", "Company SAP " + azienda + " non disponibile"));
                return false;
            }
            // The finally block returns the pooled company on every exit, including the early
            // return false and any exception thrown by the SAP calls.
            try
            {
                // Orders are closed one by one with no rollback, so orders closed before a failure
                // stay closed. An empty list returns true without touching SAP.
                foreach (int docEntry in docs)
                {
                    // A fresh business object is requested for each order, so GetByKey never
                    // reuses state left from the previous document.
                    Documents doc = (Documents)bean.Company.GetBusinessObject((BoObjectTypes)int.Parse(objTy));
                    // A missing key and a Close that returns a nonzero code take the same path; in
                    // both cases the company's last error is read.
                    if (!doc.GetByKey(docEntry) || doc.Close() != 0)
                    {
                        int errCode;
                        string errMsg;
                        bean.Company.GetLastError(out errCode, out errMsg);
                        // The SAP error code is appended to "WHSORD", so a failure with code -10
                        // becomes "WHSORD-10".
                        this.ValidationErrors.Add(new ValidationError("WHSORD" + errCode.ToString(), errMsg));
                        return false;
                    }
                    // A log line is written only after a successful close and records the sale and
                    // the SOAID that caused it.
                    Logger.Log("Ordine iRetail " + docEntry.ToString() + " chiuso dalla vendita " + idlocale.ToString() + " (SOAID " + soaid.ToString() + ")");
                }
            }
            finally
            {
                CompanyManager.GetInstance().ReleaseCompany(bean);
            }
            return true;
        }

        // Punti di estensione per le personalizzazioni del cliente: la base non ne gestisce nessuno.
        public virtual object CustomMethod1(int soaid, string azienda, AddOnType addonType, object[] parametri)
        {
            // The base version always throws. A caller gets a value only from a derived class that
            // overrides the method; the argument array is passed to it unchecked.
            throw new NotSupportedException("CustomMethod1: nessuna personalizzazione gestisce la chiamata");
        }

        /// <summary>
        /// Same contract as CustomMethod1: it always throws unless overridden.
        /// </summary>
        public virtual object CustomMethod2(int soaid, string azienda, AddOnType addonType, object[] parametri)
        {
            throw new NotSupportedException("CustomMethod2: nessuna personalizzazione gestisce la chiamata");
        }

        public virtual object CustomMethod3(int soaid, string azienda, AddOnType addonType, object[] parametri)
        {
            throw new NotSupportedException("CustomMethod3: nessuna personalizzazione gestisce la chiamata");
        }

        public virtual object CustomMethod4(int soaid, string azienda, AddOnType addonType, object[] parametri)
        {
            throw new NotSupportedException("CustomMethod4: nessuna personalizzazione gestisce la chiamata");
        }
    }
}
