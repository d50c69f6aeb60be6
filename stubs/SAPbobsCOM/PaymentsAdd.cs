// Stand-in for SAP Business One DI API (SAPbobsCOM): Payments.Add writes an incoming payment into ORCT (header)
// and RCT2 (the invoices it pays, with the sum applied); GetNewObjectKey gives the DocEntry.
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Globalization;

namespace SAPbobsCOM
{
    public partial class Payments
    {
        internal override int AddObject()
        {
            Company.ClearError();
            try
            {
                if (CardCode == "" || Company.Scalar("SELECT COUNT(*) FROM OCRD WHERE CardCode = @c", "@c", CardCode).ToString() == "0")
                {
                    return Company.SetError(-10, "Business partner " + CardCode + " non trovato (OCRD)");
                }
                // Only cash and transfer sums make up the total here; the DI API also counts
                // checks and credit cards.
                double totale = CashSum + TransferSum;
                if (totale <= 0)
                {
                    return Company.SetError(-5002, "Importo del pagamento mancante");
                }
                int docEntry = Convert.ToInt32(Company.Scalar("SELECT ISNULL(MAX(DocEntry), 0) + 1 FROM ORCT"));
                DateTime docDate = DocDate == default(DateTime) ? DateTime.Today : DocDate;
                int lineNum = 0;
                foreach (Row r in Invoices.Rows)
                {
                    object entry;
                    if (!r.Values.TryGetValue("DocEntry", out entry) || Convert.ToInt32(entry) <= 0) continue;
                    object tipo;
                    int invType = r.Values.TryGetValue("InvoiceType", out tipo) ? (int)(BoRcptInvTypes)tipo : 13;
                    object somma;
                    double applicato = r.Values.TryGetValue("SumApplied", out somma) ? Convert.ToDouble(somma, CultureInfo.InvariantCulture) : 0;
                    // Only the RCT2 row is written; unlike the DI API, the paid invoice's balance
                    // is not updated and no journal entry is posted.
                    Documents.Insert(Company, "RCT2", new List<object>
                    {
                        "DocNum", docEntry, "InvoiceId", lineNum, "DocEntry", Convert.ToInt32(entry),
                        "InvType", invType.ToString(CultureInfo.InvariantCulture), "SumApplied", applicato
                    });
                    lineNum++;
                }
                var testata = new List<object>
                {
                    "DocEntry", docEntry, "DocNum", docEntry, "Series", Series, "CardCode", CardCode,
                    "CardName", Company.Scalar("SELECT CardName FROM OCRD WHERE CardCode = @c", "@c", CardCode),
                    "DocDate", docDate, "DocCurr", DocCurrency, "DocTotal", totale, "CashSum", CashSum, "CashAcct", CashAccount,
                    "TrsfrSum", TransferSum, "TrsfrAcct", TransferAccount, "TrsfrRef", TransferReference,
                    "TrsfrDate", TransferDate == default(DateTime) ? (object)null : TransferDate,
                    "Comments", Remarks, "JrnlMemo", JournalRemarks, "CreateDate", DateTime.Today
                };
                Documents.AddUserFields(UserFields, testata);
                Documents.Insert(Company, "ORCT", testata);
                Company.NewObjectKey = docEntry.ToString(CultureInfo.InvariantCulture);
                DocEntry = docEntry;
                DocNum = docEntry;
                return 0;
            }
            catch (SqlException ex)
            {
                return Company.SetError(ex);
            }
        }
    }
}
