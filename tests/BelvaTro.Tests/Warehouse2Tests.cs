/*
 * Drives the Warehouse service of the running server through document writes, payments,
 * back-office lists, supplier returns, stock movements and inventory. The static Magazzino2 builds
 * the payloads (a two-table PELBEVO_DOCUMENT DataSet and one-row tables from name/value pairs),
 * zips them and reads zipped replies back. Its Valore queries the company database directly to
 * check what the server stored. Each test class gets its channel and token from the shared
 * ServerFixture in its constructor. Tests check both the returned result objects and the tables
 * behind them. The test that changes a company setting restores it in a finally block.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using BelvaTro.Common.Data;
using BelvaTro.Server.Services.Beans;
using BelvaTro.Services.Beans;
using BelvaTro.Services.Server;
using Xunit;
using static BelvaTro.Tests.ServerFixture;

namespace BelvaTro.Tests
{
    /// <summary>
    /// Richieste e letture comuni ai test del magazzino (parte 2): documenti PELBEVO_DOCUMENT, tabelle zippate, SQL sul
    /// database della company.
    /// </summary>
    public static class Magazzino2
    {
        /// <summary>
        /// The header gets today's TaxDate and a random Comments tag, so a test can find its own
        /// document. righe is read four values at a time (item, quantity, price, warehouse), and an
        /// incomplete trailing group is ignored; ("100001", 2, 18.5, "02") makes one line worth 37.
        /// The Base columns stay null until a test links the line to a source document.
        /// </summary>
        public static DataSet Documento(int objType, string cardCode, params object[] righe)
        {
            DataTable t = new DataTable("PELBEVO_DOCUMENT");
            t.Columns.Add("CardCode", typeof(string));
            t.Columns.Add("ObjType", typeof(int));
            t.Columns.Add("TaxDate", typeof(DateTime));
            t.Columns.Add("Comments", typeof(string));
            // Eight hex characters of a new GUID, so two runs are unlikely to share the same
            // Comments.
            t.Rows.Add(cardCode, objType, DateTime.Today, "test " + Guid.NewGuid().ToString("N").Substring(0, 8));
            DataTable r = new DataTable("PELBEVO_DOCUMENT_LINE");
            r.Columns.Add("ItemCode", typeof(string));
            r.Columns.Add("Quantity", typeof(decimal));
            r.Columns.Add("UnitePrice", typeof(decimal));
            r.Columns.Add("WhsCode", typeof(string));
            r.Columns.Add("BaseType", typeof(int));
            r.Columns.Add("BaseEntry", typeof(int));
            r.Columns.Add("BaseLine", typeof(int));
            // The condition i + 3 < Length keeps every group complete before it is read.
            for (int i = 0; i + 3 < righe.Length; i += 4)
                r.Rows.Add(righe[i], Convert.ToDecimal(righe[i + 1]), Convert.ToDecimal(righe[i + 2]), righe[i + 3]);
            DataSet ds = new DataSet();
            ds.Tables.Add(t);
            ds.Tables.Add(r);
            return ds;
        }

        /// <summary>
        /// Column types come from the values' runtime types, so 13 gives an int column, 40m a
        /// decimal and a byte array a binary column. A null value would throw at GetType, and an
        /// unpaired trailing name is skipped.
        /// </summary>
        public static DataTable Tabella(string nome, params object[] colonneValori)
        {
            DataTable t = new DataTable(nome);
            for (int i = 0; i + 1 < colonneValori.Length; i += 2)
                t.Columns.Add((string)colonneValori[i], colonneValori[i + 1].GetType());
            DataRow r = t.NewRow();
            for (int i = 0; i + 1 < colonneValori.Length; i += 2)
                r[(string)colonneValori[i]] = colonneValori[i + 1];
            t.Rows.Add(r);
            return t;
        }

        /// <summary>
        /// Each table is copied because a DataTable can belong to only one DataSet; the tests
        /// resend the same tables after changing rows.
        /// </summary>
        public static byte[] Zip(params DataTable[] tabelle)
        {
            DataSet ds = new DataSet();
            foreach (DataTable t in tabelle) ds.Tables.Add(t.Copy());
            return DataUtils.GetZipFromDS(ds);
        }

        public static DataTable Leggi(byte[] zip)
        {
            return DataUtils.GetDataTableFromZipBytes(zip);
        }

        /// <summary>
        /// Returns the first column of the first row, with DBNull mapped to null, so a missing row
        /// and a NULL value both read as null. It is also used to run insert batches, where the
        /// result is not read.
        /// </summary>
        public static object Valore(string sql, params object[] parametri)
        {
            using (SqlConnection cn = new SqlConnection(SqlServerFixture.ConnectionString("SBODEMO")))
            {
                cn.Open();
                SqlCommand cmd = new SqlCommand(sql, cn);
                for (int i = 0; i + 1 < parametri.Length; i += 2)
                    cmd.Parameters.AddWithValue((string)parametri[i], parametri[i + 1]);
                object v = cmd.ExecuteScalar();
                return v == DBNull.Value ? null : v;
            }
        }

        /// <summary>
        /// Zips the whole DataSet and sends it with the token; callers read Result and
        /// ValidationErrors.
        /// </summary>
        public static DocServiceResult Scrivi(IWarehouse wh, string token, DataSet documento)
        {
            return ConToken(wh, token, () => wh.WriteSAPDocument(DataUtils.GetZipFromDS(documento)));
        }
    }

    /// <summary>
    /// Documenti SAP scritti dal negozio: un documento per tipo oggetto, visto nelle tabelle SAP; tipo sconosciuto
    /// rifiutato; merce da consegnare dalle pro-forma, righe aperte degli ordini fornitore, regola della campagna acquisti.
    /// </summary>
    [Collection("server")]
    public class SapDocumentTests
    {
        private readonly IWarehouse wh;
        private readonly string token;

        public SapDocumentTests(ServerFixture server)
        {
            // Each test instance gets its own channel and token.
            wh = server.Canale<IWarehouse>("Warehouse");
            token = server.Entra();
        }

        /// <summary>
        /// Each object type is paired with its header table; the line table drops the first letter
        /// and adds 1, so OINV becomes INV1 and ODLN becomes DLN1.
        /// </summary>
        [Theory]
        [InlineData(13, "C00001", "OINV")]
        [InlineData(14, "C00001", "ORIN")]
        [InlineData(15, "C00001", "ODLN")]
        [InlineData(20, "F00001", "OPDN")]
        [InlineData(21, "F00001", "ORPD")]
        [InlineData(17, "C00001", "ORDR")]
        public void DocumentoScrittoNelleTabelleSap(int objType, string cardCode, string tabella)
        {
            DataSet doc = Magazzino2.Documento(objType, cardCode, "100001", 2, 18.5, "02");
            DocServiceResult res = Magazzino2.Scrivi(wh, token, doc);

            // Result holds the new DocEntry, and on failure the message joins every validation
            // error.
            Assert.True(res.Result > 0, string.Join("; ", res.ValidationErrors.Select(e => e.ErrorDescription)));
            // Matching both DocEntry and the random Comments makes sure the row is the one just
            // written.
            Assert.Equal(cardCode, Magazzino2.Valore("SELECT CardCode FROM " + tabella + " WHERE DocEntry = @e AND Comments = @c",
                "@e", res.Result, "@c", doc.Tables[0].Rows[0]["Comments"]));
            // One line of 2 at 18.5 gives the line total 37.
            Assert.Equal(37m, Convert.ToDecimal(Magazzino2.Valore("SELECT LineTotal FROM " + tabella.Substring(1) + "1 WHERE DocEntry = @e", "@e", res.Result)));
            // OutDocEntry carries the document number, not the entry.
            Assert.Equal(res.OutDocEntry, Convert.ToInt32(Magazzino2.Valore("SELECT DocNum FROM " + tabella + " WHERE DocEntry = @e", "@e", res.Result)));
        }

        [Fact]
        public void TipoSconosciutoRifiutatoEPartnerInesistenteSegnalato()
        {
            // Type 99 gets a single WHSSRV error whose text names the type.
            DocServiceResult sconosciuto = Magazzino2.Scrivi(wh, token, Magazzino2.Documento(99, "C00001", "100001", 1, 10, "02"));
            Assert.Equal("WHSSRV", sconosciuto.ValidationErrors.Single().ErrorCode);
            Assert.Contains("99", sconosciuto.ValidationErrors[0].ErrorDescription);

            // An unknown partner gives Result -1 and one error naming the code.
            DocServiceResult senzaPartner = Magazzino2.Scrivi(wh, token, Magazzino2.Documento(13, "NONESISTE", "100001", 1, 10, "02"));
            Assert.Equal(-1, senzaPartner.Result);
            Assert.Contains("NONESISTE", senzaPartner.ValidationErrors.Single().ErrorDescription);
        }

        [Fact]
        public void OrdineClienteOConsegnaInPrestito()
        {
            // The line has an empty warehouse, which the server fills with the session store, as
            // checked below.
            DataSet doc = Magazzino2.Documento(17, "C00001", "100002", 1, 30, "");
            // objFinale 15 has the sales order written as a delivery, and the delivery is flagged
            // as borrowed.
            doc.Tables[0].Columns.Add("objFinale", typeof(string));
            doc.Tables[0].Rows[0]["objFinale"] = "15";
            DocServiceResult prestito = Magazzino2.Scrivi(wh, token, doc);
            Assert.True(prestito.Result > 0);
            Assert.Equal("Y", Magazzino2.Valore("SELECT Borrowed FROM ODLN WHERE DocEntry = @e", "@e", prestito.Result));
            // il magazzino delle righe è quello del negozio della sessione
            Assert.Equal("02", Magazzino2.Valore("SELECT WhsCode FROM DLN1 WHERE DocEntry = @e", "@e", prestito.Result));
        }

        [Fact]
        public void MerceDaConsegnareDallaProForma()
        {
            // An invoice of 3 pieces, used as a pro-forma.
            DocServiceResult proforma = Magazzino2.Scrivi(wh, token, Magazzino2.Documento(13, "C00001", "100001", 3, 20, "02"));
            Assert.True(proforma.Result > 0);
            // The list is read again at each call. null means the invoice no longer appears, so
            // nothing is left to deliver.
            Func<decimal?> daConsegnare = () =>
            {
                DataTable t = Magazzino2.Leggi(ConToken(wh, token, () => wh.GetListMerceDaConsegnareDaProforma("C00001")));
                DataRow r = t.Select("DocEntry = " + proforma.Result).SingleOrDefault();
                return r == null ? (decimal?)null : Convert.ToDecimal(r["QtaDaConsegnare"]);
            };
            Assert.Equal(3m, daConsegnare());

            DataSet consegna = Magazzino2.Documento(15, "C00001", "100001", 2, 20, "02");
            DataRow riga = consegna.Tables[1].Rows[0];
            riga["BaseType"] = 13;
            riga["BaseEntry"] = proforma.Result;
            riga["BaseLine"] = 0;
            Assert.True(Magazzino2.Scrivi(wh, token, consegna).Result > 0);
            Assert.Equal(1m, daConsegnare());

            // Sending the same DataSet again writes a second delivery of 1: 3 - 2 - 1 = 0, and the
            // invoice drops out of the list.
            riga["Quantity"] = 1m;
            Assert.True(Magazzino2.Scrivi(wh, token, consegna).Result > 0);
            Assert.Null(daConsegnare());
        }

        [Fact]
        public void RigheAperteOrdiniFornitoreEEntrataMerce()
        {
            // un ordine al fornitore come lo manda la sede (scritto qui nelle tabelle SAP)
            int ordine = Convert.ToInt32(Magazzino2.Valore("SELECT ISNULL(MAX(DocEntry), 0) + 1 FROM OPOR"));
            // Header and line are inserted in one batch, open, with 5 pieces open at warehouse 02;
            // Valore only runs it here.
            Magazzino2.Valore(@"INSERT INTO OPOR (DocEntry, DocNum, ObjType, DocStatus, DocDate, CardCode, CardName) VALUES (@e, @e, '22', 'O', GETDATE(), 'F00001', 'Tessuti Lombardi S.p.A.')
                                INSERT INTO POR1 (DocEntry, LineNum, ObjType, LineStatus, ItemCode, Quantity, OpenQty, Price, WhsCode) VALUES (@e, 0, '22', 'O', '100002', 5, 5, 30, '02')", "@e", ordine);
            Func<decimal?> aperta = () =>
            {
                DataRow r = Magazzino2.Leggi(ConToken(wh, token, () => wh.GetListRigheOrdiniFornitore("F00001"))).Select("DocEntry = " + ordine + " AND LineNum = 0").SingleOrDefault();
                return r == null ? (decimal?)null : Convert.ToDecimal(r["QtaAperta"]);
            };
            Assert.Equal(5m, aperta());
            // The reply is a comma-separated list of numbers; DocNum equals DocEntry here, so the
            // DocEntry string is searched for.
            Func<bool> daCreare = () => ConToken(wh, token, () => wh.GetToBeCreBackOffice("02", "22")).Split(',').Contains(ordine.ToString());
            Assert.True(daCreare());

            DataSet entrata = Magazzino2.Documento(20, "F00001", "100002", 2, 30, "02");
            entrata.Tables[1].Rows[0]["BaseType"] = 22;
            entrata.Tables[1].Rows[0]["BaseEntry"] = ordine;
            entrata.Tables[1].Rows[0]["BaseLine"] = 0;
            // The stock is read before writing, so the check below works whatever the starting
            // stock.
            decimal giacenza = Convert.ToDecimal(Magazzino2.Valore("SELECT OnHand FROM OITW WHERE ItemCode = '100002' AND WhsCode = '02'"));
            Assert.True(Magazzino2.Scrivi(wh, token, entrata).Result > 0);
            // 5 - 2 = 3 still open, and the order stays in the to-create list.
            Assert.Equal(3m, aperta());
            Assert.True(daCreare());
            Assert.Equal(giacenza + 2, Convert.ToDecimal(Magazzino2.Valore("SELECT OnHand FROM OITW WHERE ItemCode = '100002' AND WhsCode = '02'")));

            // A second receipt of 3 covers what is left and closes the line.
            entrata.Tables[1].Rows[0]["Quantity"] = 3m;
            Assert.True(Magazzino2.Scrivi(wh, token, entrata).Result > 0);
            Assert.Null(aperta());
            // ricevuto tutto, l'ordine è chiuso e non è più da creare nel back office
            Assert.False(daCreare());
        }

        [Fact]
        public void CampagnaAcquistiRichiestaPerGliOrdini()
        {
            // The setting is read from the common database, per company.
            using (SqlConnection cn = new SqlConnection(SqlServerFixture.ConnectionString("BELVATRO_COMMON")))
            {
                cn.Open();
                // Value 5 switches on the purchase-campaign check for the company, and the finally
                // block sets it back to 2.
                new SqlCommand("UPDATE PELBEVO_SYNC_AZIENDA SET SuitAddOnType = 5 WHERE Azienda = 'SBODEMO'", cn).ExecuteNonQuery();
                try
                {
                    DataSet fuori = Magazzino2.Documento(17, "C00001", "100001", 1, 10, "");
                    // A TaxDate outside any campaign gets a single WHSSD error and Result -1.
                    fuori.Tables[0].Rows[0]["TaxDate"] = new DateTime(2020, 3, 1);
                    DocServiceResult rifiutato = Magazzino2.Scrivi(wh, token, fuori);
                    Assert.Equal("WHSSD", rifiutato.ValidationErrors.Single().ErrorCode);
                    Assert.Equal(-1, rifiutato.Result);

                    DataSet dentro = Magazzino2.Documento(17, "C00001", "100001", 1, 10, "");
                    dentro.Tables[0].Rows[0]["TaxDate"] = new DateTime(2026, 9, 1);
                    DocServiceResult scritto = Magazzino2.Scrivi(wh, token, dentro);
                    Assert.True(scritto.Result > 0);
                    // A date inside a campaign stores the campaign code in the extension table
                    // PELBEVO_DOC_S1.
                    Assert.Equal("AI2026", Magazzino2.Valore("SELECT CAMPACQU FROM PELBEVO_DOC_S1 WHERE ObjType = 17 AND DocEntry = @e", "@e", scritto.Result));
                }
                finally
                {
                    // Runs even when an assertion fails, so other tests see the usual setting.
                    new SqlCommand("UPDATE PELBEVO_SYNC_AZIENDA SET SuitAddOnType = 2 WHERE Azienda = 'SBODEMO'", cn).ExecuteNonQuery();
                }
            }
        }
    }
}

namespace BelvaTro.Tests
{
    /// <summary>
    /// Incassi delle fatture, movimenti di cassa, partite aperte e clienti card.
    /// </summary>
    [Collection("server")]
    public class PaymentTests
    {
        private readonly IWarehouse wh;
        private readonly string token;

        public PaymentTests(ServerFixture server)
        {
            wh = server.Canale<IWarehouse>("Warehouse");
            token = server.Entra();
        }

        /// <summary>
        /// Reads the open items of C00001 from yesterday on. null means the invoice is not among
        /// them, which means it is fully paid.
        /// </summary>
        private decimal? Residuo(int docEntry)
        {
            DataTable t = Magazzino2.Leggi(ConToken(wh, token, () => wh.GetDTPagamentiAperti(new[] { "C00001" }, DateTime.Today.AddDays(-1))));
            DataRow r = t.Select("ObjType = 13 AND DocEntry = " + docEntry).SingleOrDefault();
            return r == null ? (decimal?)null : Convert.ToDecimal(r["Residuo"]);
        }

        /// <summary>
        /// Without an amount the Importo column is left out entirely, and the server then settles
        /// the whole residual, as FatturaPagataInDueVolte shows.
        /// </summary>
        private IntServiceResult Paga(int objType, int fattura, decimal? importo)
        {
            DataTable m = importo.HasValue
                ? Magazzino2.Tabella("PELBEVO_PAYMENT_M", "ObjType_Doc", objType, "FatturaDocEntry", fattura, "Importo", importo.Value)
                : Magazzino2.Tabella("PELBEVO_PAYMENT_M", "ObjType_Doc", objType, "FatturaDocEntry", fattura);
            return ConToken(wh, token, () => wh.WriteSAPInPayment(Magazzino2.Zip(m)));
        }

        [Fact]
        public void FatturaPagataInDueVolte()
        {
            // One line of 2 at 50 gives an invoice of 100.
            int fattura = Magazzino2.Scrivi(wh, token, Magazzino2.Documento(13, "C00001", "100001", 2, 50, "02")).Result;
            Assert.Equal(100m, Residuo(fattura));

            IntServiceResult acconto = Paga(13, fattura, 40m);
            Assert.True(acconto.Result > 0, string.Join("; ", acconto.ValidationErrors.Select(e => e.ErrorDescription)));
            // The payment number and the invoice find the RCT2 row holding the 40 applied.
            Assert.Equal(40m, Convert.ToDecimal(Magazzino2.Valore("SELECT SumApplied FROM RCT2 WHERE DocNum = @p AND DocEntry = @f", "@p", acconto.Result, "@f", fattura)));
            Assert.Equal(60m, Residuo(fattura));

            // 61 is more than the 60 still open, so the payment is refused with WHSPYM02 and
            // nothing is written.
            IntServiceResult troppo = Paga(13, fattura, 61m);
            Assert.Equal(-1, troppo.Result);
            Assert.Equal("WHSPYM02", troppo.ValidationErrors.Single().ErrorCode);

            // With no amount the remaining 60 is paid; the new payment number is higher than the
            // first one.
            IntServiceResult saldo = Paga(13, fattura, null);
            Assert.True(saldo.Result > acconto.Result);
            Assert.Null(Residuo(fattura));
        }

        [Fact]
        public void RateETipiDocumentoNonValidi()
        {
            int f1 = Magazzino2.Scrivi(wh, token, Magazzino2.Documento(13, "C00001", "100001", 1, 30, "02")).Result;
            int f2 = Magazzino2.Scrivi(wh, token, Magazzino2.Documento(13, "C00001", "100002", 1, 70, "02")).Result;
            // The header names the first invoice, while the PELBEVO_PAYM_ROW rows decide how much
            // goes to each invoice.
            DataTable m = Magazzino2.Tabella("PELBEVO_PAYMENT_M", "ObjType_Doc", 13, "FatturaDocEntry", f1, "CardCode", "C00001");
            DataTable rate = new DataTable("PELBEVO_PAYM_ROW");
            rate.Columns.Add("TransType", typeof(string));
            rate.Columns.Add("DocEntry", typeof(int));
            rate.Columns.Add("SumApplied", typeof(decimal));
            rate.Rows.Add("FC", f1, 30m);
            // 30 closes f1 entirely, and 20 on f2 leaves 70 - 20 = 50.
            rate.Rows.Add("FC", f2, 20m);
            IntServiceResult pagato = ConToken(wh, token, () => wh.WriteSAPInPayment(Magazzino2.Zip(m, rate)));
            Assert.True(pagato.Result > 0);
            // The payment total is the sum of the rows: 30 + 20 = 50.
            Assert.Equal(50m, Convert.ToDecimal(Magazzino2.Valore("SELECT DocTotal FROM ORCT WHERE DocEntry = @p", "@p", pagato.Result)));
            Assert.Null(Residuo(f1));
            Assert.Equal(50m, Residuo(f2));

            // An NC row added to the same table makes the whole payment fail with WHSPYM.
            rate.Rows.Add("NC", f2, 1m);
            Assert.Equal("WHSPYM", ConToken(wh, token, () => wh.WriteSAPInPayment(Magazzino2.Zip(Magazzino2.Tabella("PELBEVO_PAYMENT_M", "ObjType_Doc", 13, "FatturaDocEntry", f2), rate))).ValidationErrors.Single().ErrorCode);
            // A payment against object type 14 is refused with the same code.
            Assert.Equal("WHSPYM", Paga(14, f2, 1m).ValidationErrors.Single().ErrorCode);
            // Neither refused call changed f2's residual.
            Assert.Equal(50m, Residuo(f2));
        }

        [Fact]
        public void MovimentoDiCassaDelNegozio()
        {
            // The random NUMCAS links the header and payment rows and lets the test find them.
            int numcas = new Random().Next(100000, 999999);
            DataTable t = Magazzino2.Tabella("PELBEVO_VENPAG_T", "ID_LOCALE", 7, "NUMCAS", numcas, "DATPAG", DateTime.Today, "CODPAG", "CONT", "TIPOPAG", "VERS", "TOTPAG", 125.5m);
            DataTable p = Magazzino2.Tabella("PELBEVO_VENPAG_P", "ID_LOCALE", 7, "NUMCAS", numcas, "CODPAG", "CONT", "IMPORTO", 125.5m);
            // ID_LOCALE is 7 in the request, but the stored row carries the session store 02, as
            // checked below.
            IntServiceResult res = ConToken(wh, token, () => wh.WriteR1MoneyMovement(Magazzino2.Zip(t, p)));

            Assert.True(res.Result > 0);
            Assert.Equal("02", Magazzino2.Valore("SELECT CODMAG FROM PELBEVO_VENPAG_T WHERE ID = @id AND NUMCAS = @n", "@id", res.Result, "@n", numcas));
            Assert.Equal(125.5m, Convert.ToDecimal(Magazzino2.Valore("SELECT IMPORTO FROM PELBEVO_VENPAG_P WHERE NUMCAS = @n", "@n", numcas)));
        }

        [Fact]
        public void ClientiCardDelNegozioPerOpzione()
        {
            // Checks whether card 2000000001 is among the cards returned for a store and a single
            // option.
            Func<string, string, bool> presente = (negozio, opzione) => Magazzino2.Leggi(ConToken(wh, token, () => wh.GetClientiCard(negozio, new[] { opzione })))
                .Rows.Cast<DataRow>().Any(r => r["numCard"].ToString() == "2000000001");
            Assert.True(presente("02", "2"));
            Assert.True(presente("02", "1"));
            // la fidelity della card scade nel 2027
            Assert.False(presente("02", "0"));
            // The same option for store 03 doesn't return the card.
            Assert.False(presente("03", "2"));
        }
    }

    /// <summary>
    /// Elenco documenti di back-office e ordini clienti iRetail.
    /// </summary>
    [Collection("server")]
    public class BackOfficeTests
    {
        private readonly IWarehouse wh;
        private readonly string token;

        public BackOfficeTests(ServerFixture server)
        {
            wh = server.Canale<IWarehouse>("Warehouse");
            token = server.Entra();
        }

        [Fact]
        public void ElencoDocumentiDelNegozio()
        {
            // Two invoices, one per store, so the store filter of the list can be checked.
            int fattura = Magazzino2.Scrivi(wh, token, Magazzino2.Documento(13, "C00001", "100001", 1, 10, "02")).Result;
            int altroNegozio = Magazzino2.Scrivi(wh, token, Magazzino2.Documento(13, "C00001", "100001", 1, 10, "03")).Result;
            // The FILTRO table carries the document type name and a date range from yesterday to
            // today.
            Func<string, DataTable> elenco = tipo => Magazzino2.Leggi(ConToken(wh, token, () => wh.GetElencoDocBackOffice(Magazzino2.Zip(
                Magazzino2.Tabella("FILTRO", "OBJTYPE", tipo, "DATADA", DateTime.Today.AddDays(-1), "DATAA", DateTime.Today)))));

            DataTable fatture = elenco("FATTURA");
            Assert.Single(fatture.Select("DocEntry = " + fattura));
            // The list holds only documents of the session store.
            Assert.Empty(fatture.Select("DocEntry = " + altroNegozio));
            Assert.Empty(elenco("NOTACREDITO").Select("DocEntry = " + fattura));
            // A type the list doesn't handle raises an error naming it.
            Assert.Contains("EMISSGIFT", Errore(() => elenco("EMISSGIFT")));
            // The invoice's document number must be in the comma-separated list for object type 13
            // of store 02.
            Assert.Contains(Magazzino2.Valore("SELECT DocNum FROM OINV WHERE DocEntry = @e", "@e", fattura).ToString(),
                ConToken(wh, token, () => wh.GetToBeCreBackOffice("02", "13")).Split(','));
        }

        [Fact]
        public void MetodiPersonalizzabiliSenzaPersonalizzazione()
        {
            // With no customization installed, the custom methods raise errors that say so or name
            // the method.
            Assert.Contains("nessuna personalizzazione", Errore(() => ConToken(wh, token, () => wh.CustomMethod1(new object[] { "x" }))));
            Assert.Contains("CustomMethod4", Errore(() => ConToken(wh, token, () => wh.CustomMethod4(new object[0]))));
        }

        [Fact]
        public void OrdineIRetailLettoEChiuso()
        {
            // A sales order with an empty line warehouse, open after writing.
            int ordine = Magazzino2.Scrivi(wh, token, Magazzino2.Documento(17, "C00001", "100002", 2, 45, "")).Result;
            Func<DataTable> elenco = () => Magazzino2.Leggi(ConToken(wh, token, () => wh.GetElencoOrdiniIRetail(Magazzino2.Zip(
                Magazzino2.Tabella("FILTRO", "CardCode", "C00001", "ObjType", "17")))));
            Assert.Single(elenco().Select("DocEntry = " + ordine));

            // The same key table serves both the line read and the properties read.
            byte[] chiave = Magazzino2.Zip(Magazzino2.Tabella("ORDINE", "DocEntry", ordine, "ObjType", "17"));
            DataTable righe = Magazzino2.Leggi(ConToken(wh, token, () => wh.GetRigheOrdiniIRetail(chiave)));
            Assert.Equal("100002", righe.Rows.Cast<DataRow>().Single()["ItemCode"]);
            DataTable prop = Magazzino2.Leggi(ConToken(wh, token, () => wh.GetPropOrdiniIRetail(chiave)));
            Assert.Equal("C00001", prop.Rows[0]["CardCode"]);
            Assert.Equal("O", prop.Rows[0]["DocStatus"]);

            // The close request carries the order key and an ID_Locale value.
            byte[] chiudi = Magazzino2.Zip(Magazzino2.Tabella("CHIUDI", "DocEntry", ordine, "ObjType", "17", "ID_Locale", 42));
            Assert.True(ConToken(wh, token, () => wh.ChiudiOrdineIRetail(chiudi)));
            // After the close the order status reads C and the order leaves the iRetail list.
            Assert.Equal("C", Magazzino2.Valore("SELECT DocStatus FROM ORDR WHERE DocEntry = @e", "@e", ordine));
            Assert.Empty(elenco().Select("DocEntry = " + ordine));
            // un ordine già chiuso non si chiude di nuovo
            Assert.False(ConToken(wh, token, () => wh.ChiudiOrdineIRetail(chiudi)));
        }
    }
}

namespace BelvaTro.Tests
{
    /// <summary>
    /// Merce resa ai fornitori e riparazioni e carichi/scarichi generici: con il layer cliente i trasferimenti
    /// e i carichi/scarichi vanno al sistema 4S (MagCap del database MINEZO_SBODEMO), i resi fornitore in SAP (ORPD).
    /// </summary>
    [Collection("server")]
    public class SupplierReturnTests
    {
        private readonly IWarehouse wh;
        private readonly string token;

        public SupplierReturnTests(ServerFixture server)
        {
            wh = server.Canale<IWarehouse>("Warehouse");
            token = server.Entra();
        }

        /// <summary>
        /// Reads the size column Tg plus the size number for article 100001 in MagCap; a missing
        /// row counts as 0.
        /// </summary>
        private static int Giacenza4S(string magazzino, int taglia)
        {
            object v = Magazzino2.Valore("SELECT Tg" + taglia + " FROM MINEZO_SBODEMO..MagCap WHERE Id_BarCode = 100001 AND Cd_MagCap = @m", "@m", magazzino);
            return v == null ? 0 : Convert.ToInt32(v);
        }

        /// <summary>
        /// A header with a random RF document number, today's date and the supplier. WhsTo and
        /// Causale are added only when given, and the single line moves qta pieces of 100001 in
        /// size index 1.
        /// </summary>
        private static byte[] Trasferimento(string whsTo, int qta, string causale = null)
        {
            DataTable t = Magazzino2.Tabella("TESTATA", "DocNum", "RF" + new Random().Next(100000, 999999), "DataDoc", DateTime.Today, "CardCode", "F00001");
            if (whsTo != null)
            {
                t.Columns.Add("WhsTo", typeof(string));
                t.Rows[0]["WhsTo"] = whsTo;
            }
            if (causale != null)
            {
                t.Columns.Add("Causale", typeof(string));
                t.Rows[0]["Causale"] = causale;
            }
            return Magazzino2.Zip(t, Magazzino2.Tabella("RIGHE", "ItemCode", "100001", "INDTAG", 1, "Qta", qta));
        }

        // Documento per il 4S: la colonna di testata sceglie il movimento (CARICOINTERNO entrata, CONSINTERNO uscita).
        private static byte[] Movimento4S(string tipo, int objType, string whsCode, int qta)
        {
            // Empty card code and zero price. The column named by tipo is added with no value, and
            // U_INDTAG 2 sends the movement to column Tg2, which Giacenza4S reads with size 2.
            DataSet doc = Magazzino2.Documento(objType, "", "100001", qta, 0, whsCode);
            doc.Tables[0].Columns.Add(tipo, typeof(string));
            doc.Tables[1].Columns.Add("U_INDTAG", typeof(int));
            doc.Tables[1].Rows[0]["U_INDTAG"] = 2;
            return DataUtils.GetZipFromDS(doc);
        }

        [Fact]
        public void MerceMandataAlFornitoreERipresa()
        {
            // The starting stock of size 1 in store and depot, so the checks below hold whatever
            // the earlier tests left.
            int negozio = Giacenza4S("02", 1), deposito = Giacenza4S("01", 1);

            // con la causale di reso a fornitore dei negozi (RF)
            DocServiceResult andata = ConToken(wh, token, () => wh.WriteTrasferimentoResoAFornitore(Trasferimento(null, 1, "RF")));
            // Result 1 means success, and one piece moves from store 02 to depot 01.
            Assert.Equal(1, andata.Result);
            Assert.Equal(negozio - 1, Giacenza4S("02", 1));
            Assert.Equal(deposito + 1, Giacenza4S("01", 1));

            // The return with WhsTo 01 puts both stocks back to their starting values.
            DocServiceResult ritorno = ConToken(wh, token, () => wh.WriteTrasferimentoResoDaFornitore(Trasferimento("01", 1)));
            Assert.Equal(1, ritorno.Result);
            Assert.Equal(negozio, Giacenza4S("02", 1));
            Assert.Equal(deposito, Giacenza4S("01", 1));

            // A destination equal to the session store 02 is refused with a message containing
            // "coincide".
            Assert.Contains("coincide", Errore(() => ConToken(wh, token, () => wh.WriteTrasferimentoResoAFornitore(Trasferimento("02", 1)))));
        }

        [Fact]
        public void ResoAlFornitoreEResoDaRiparazioneInSap()
        {
            // The stock before the return, so the drop of 1 can be checked below.
            decimal giacenza = Convert.ToDecimal(Magazzino2.Valore("SELECT OnHand FROM OITW WHERE ItemCode = '100001' AND WhsCode = '02'"));
            DocServiceResult reso = ConToken(wh, token, () => wh.WriteResoFornitore(DataUtils.GetZipFromDS(Magazzino2.Documento(21, "F00001", "100001", 1, 18, "02"))));
            Assert.True(reso.Result > 0);
            Assert.Equal("F00001", Magazzino2.Valore("SELECT CardCode FROM ORPD WHERE DocEntry = @e", "@e", reso.Result));
            // The return is marked in PELBEVO_DOC_S1 with SOA_PROVENIENZA 1.
            Assert.Equal(1, Convert.ToInt32(Magazzino2.Valore("SELECT SOA_PROVENIENZA FROM PELBEVO_DOC_S1 WHERE ObjType = 21 AND DocEntry = @e", "@e", reso.Result)));
            Assert.Equal(giacenza - 1, Convert.ToDecimal(Magazzino2.Valore("SELECT OnHand FROM OITW WHERE ItemCode = '100001' AND WhsCode = '02'")));

            // The repair return writes another ORPD document, so its DocEntry is higher than the
            // first one.
            DocServiceResult riparato = ConToken(wh, token, () => wh.WriteResoFornitoreDaRiparazione(DataUtils.GetZipFromDS(Magazzino2.Documento(21, "F00001", "100002", 1, 28, "02"))));
            Assert.True(riparato.Result > reso.Result);
            Assert.Equal("100002", Magazzino2.Valore("SELECT ItemCode FROM RPD1 WHERE DocEntry = @e", "@e", riparato.Result));
        }

        [Fact]
        public void CaricoEUscitaGenericiNel4S()
        {
            int prima = Giacenza4S("02", 2);
            // 3 loaded, then 2 and 1 taken out: prima + 3 - 2 - 1 = prima.
            Assert.Equal(1, ConToken(wh, token, () => wh.WriteCaricoGenerico(Movimento4S("CARICOINTERNO", 59, "02", 3))).Result);
            Assert.Equal(prima + 3, Giacenza4S("02", 2));
            Assert.Equal(1, ConToken(wh, token, () => wh.WriteUscitaGenerica(Movimento4S("CONSINTERNO", 60, "02", 2))).Result);
            Assert.Equal(prima + 1, Giacenza4S("02", 2));
            // lo stesso attraverso la scrittura generica per tipo oggetto
            Assert.Equal(1, ConToken(wh, token, () => wh.WriteSAPDocument(Movimento4S("CONSINTERNO", 60, "02", 1))).Result);
            Assert.Equal(prima, Giacenza4S("02", 2));
        }

        [Fact]
        public void RiparazioneNelMagazzinoDelNegozio()
        {
            int prima = Giacenza4S("02", 2);
            // With an empty warehouse the repair movement goes to the session store 02.
            Assert.Equal(1, ConToken(wh, token, () => wh.WriteCaricoGenericoPerRiparazione(Movimento4S("CARICOINTERNO", 59, "", 2))).Result);
            Assert.Equal(prima + 2, Giacenza4S("02", 2));
            Assert.Equal(1, ConToken(wh, token, () => wh.WriteUscitaGenericaPerRiparazione(Movimento4S("CONSINTERNO", 60, "", 2))).Result);
            Assert.Equal(prima, Giacenza4S("02", 2));
        }

        [Fact]
        public void MerceInviataAFornitoriEMerceDiTerzi()
        {
            // These methods return object, so the reply is cast to byte[] before it is unzipped.
            DataTable inviata = Magazzino2.Leggi((byte[])ConToken(wh, token, () => wh.GetMerceInviataAFornitore(new object[] { "F00001" })));
            DataTable terzi = Magazzino2.Leggi((byte[])ConToken(wh, token, () => wh.GetMerceTerzi(new object[] { "F00001", DateTime.Today })));
            Assert.True(inviata.Columns.Contains("ItemCode") && inviata.Columns.Contains("ToWhsCode"));
            // Assert.All also passes on an empty table; any rows present must belong to store 02.
            Assert.All(inviata.Rows.Cast<DataRow>(), r => Assert.Equal("02", r["Filler"]));
            Assert.All(terzi.Rows.Cast<DataRow>(), r => Assert.Equal("02", r["ToWhsCode"]));
        }
    }
}

namespace BelvaTro.Tests
{
    /// <summary>
    /// Inventario del negozio dalla testata al report differenze, con le giacenze del 4S alla data.
    /// </summary>
    [Collection("server")]
    public class InventoryTests
    {
        private readonly IWarehouse wh;
        private readonly string token;

        public InventoryTests(ServerFixture server)
        {
            wh = server.Canale<IWarehouse>("Warehouse");
            token = server.Entra();
        }

        /// <summary>
        /// The article filter is a BinaryFormatter-serialized Filtro stored in the header's filtro
        /// column, which Tabella types as a byte array.
        /// </summary>
        private static byte[] Filtro(params string[] articoli)
        {
            BelvaTro.BusinessObjects.Filtro f = new BelvaTro.BusinessObjects.Filtro();
            f.Articoli.AddRange(articoli);
            using (System.IO.MemoryStream ms = new System.IO.MemoryStream())
            {
                new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter().Serialize(ms, f);
                return ms.ToArray();
            }
        }

        [Fact]
        public void InventarioDallaTestataAlReportDifferenze()
        {
            string descrizione = "Inventario " + Guid.NewGuid().ToString("N").Substring(0, 8);
            byte[] filtro = Filtro("100001");
            // Writing the header alone returns the new inventory ID.
            IntServiceResult testata = ConToken(wh, token, () => wh.WriteTestataInventario(Magazzino2.Zip(Magazzino2.Tabella("TESTATA",
                "Description", descrizione, "DataInv", DateTime.Today, "filtro", filtro))));
            int id = testata.Result;
            Assert.True(id > 0);
            DataTable testate = Magazzino2.Leggi(ConToken(wh, token, () => wh.GetGestioneInventario()));
            Assert.Equal(descrizione, testate.Select("ID = " + id).Single()["Description"]);

            // Full header for the write: the same ID and description, stato O, with AllChecked and
            // InvRepDiff set to N.
            DataTable t = Magazzino2.Tabella("TESTATA", "ID", id, "whscode", "02", "DataInv", DateTime.Today, "Description", descrizione, "stato", "O",
                "filtro", filtro, "AllChecked", "N", "InvRepDiff", "N");
            // DataChiusura stays null in the open inventory.
            t.Columns.Add("DataChiusura", typeof(DateTime));
            DataTable r = new DataTable("RIGHE_R");
            foreach (string c in new[] { "Itemcode", "WhsCode", "Contato", "ItemName", "ItmsGrpNam" }) r.Columns.Add(c, typeof(string));
            foreach (string c in new[] { "IndTag", "IDInv", "ItmsGrpCod" }) r.Columns.Add(c, typeof(int));
            r.Columns.Add("Rilevato", typeof(decimal));
            r.Columns.Add("DataInv", typeof(DateTime));
            // Size index 1 counted as 7 and size index 2 as 0, both under the new inventory ID.
            r.Rows.Add("100001", "02", "Y", "Maglia scollo V lana grigia", "Maglieria", 1, id, 100, 7m, DateTime.Today);
            r.Rows.Add("100001", "02", "Y", "Maglia scollo V lana grigia", "Maglieria", 2, id, 100, 0m, DateTime.Today);
            DataTable d = Magazzino2.Tabella("RIGHE_D", "Barcode", "8001234100011", "Operatore", "op1", "Rilevato", 7m, "Ubicazione", "A1", "WhsCode", "02");
            // IdImp 100000 + id gives each inventory its own import row, and the check below finds
            // it by that key.
            DataTable imp = Magazzino2.Tabella("IMP", "IdImp", 100000 + id, "IdInv", id, "Barcode", "8001234100011", "Contato", "Y", "DataImp", DateTime.Now,
                "Descrizione", "lettore", "NonImp", "N", "Operatore", "op1", "Rilevato", 7m, "Ubicazione", "A1", "WhsCode", "02");
            BoolServiceResult scritto = ConToken(wh, token, () => wh.WriteInventario(Magazzino2.Zip(t, r, d, imp)));
            Assert.True(scritto.Result);
            // la lettura importata conserva il suo IdImp
            Assert.Equal(1, Convert.ToInt32(Magazzino2.Valore("SELECT COUNT(*) FROM PELBEVO_INVENTARIO_IMP WHERE IdImp = @p AND IdInv = @i", "@p", 100000 + id, "@i", id)));
            // OnHandBefRett keeps the stock before the adjustment, which must equal the MagCap
            // size-1 stock on the inventory date.
            decimal giacenza = Convert.ToDecimal(Magazzino2.Valore("SELECT OnHandBefRett FROM PELBEVO_INVENTARIO_R WHERE IDInv = @i AND IndTag = 1", "@i", id));
            Assert.Equal(Convert.ToDecimal(Magazzino2.Valore("SELECT Tg1 FROM MINEZO_SBODEMO..MagCap WHERE Id_BarCode = 100001 AND Cd_MagCap = '02'")), giacenza);

            // la seconda scrittura aggiorna le righe, non le ripete
            r.Rows[0]["Rilevato"] = 8m;
            // The same ID is written again, so the two rows are updated and not duplicated.
            Assert.True(ConToken(wh, token, () => wh.WriteInventario(Magazzino2.Zip(t, r, d, imp))).Result);
            Assert.Equal(2, Convert.ToInt32(Magazzino2.Valore("SELECT COUNT(*) FROM PELBEVO_INVENTARIO_R WHERE IDInv = @i", "@i", id)));

            // The report takes the date as yyyyMMdd and returns the ticks key that
            // GetRep_INVENTARIO reads.
            long ticks = ConToken(wh, token, () => wh.creaReportDifferenze(id, "1", DateTime.Today.ToString("yyyyMMdd")));
            Assert.True(ticks > 0);
            DataTable rep = Magazzino2.Leggi(ConToken(wh, token, () => wh.GetRep_INVENTARIO(ticks)));
            DataRow taglia1 = rep.Select("ItemCode = '100001' AND INDTAG = 1").Single();
            Assert.Equal(8m, Convert.ToDecimal(taglia1["QtyInvnt"]));
            // QtyDiff is the count minus the stock before: with a stock of 5 the difference is 8 -
            // 5 = 3.
            Assert.Equal(8m - giacenza, Convert.ToDecimal(taglia1["QtyDiff"]));

            // due inventari in una sola scrittura: le righe di ognuno sono salvate col suo ID
            int id2 = ConToken(wh, token, () => wh.WriteTestataInventario(Magazzino2.Zip(Magazzino2.Tabella("TESTATA",
                "Description", descrizione + " bis", "DataInv", DateTime.Today, "filtro", filtro)))).Result;
            DataRow seconda = t.NewRow();
            // The second header copies the first one and changes only its ID, so both inventories
            // travel in one write.
            seconda.ItemArray = t.Rows[0].ItemArray;
            seconda["ID"] = id2;
            t.Rows.Add(seconda);
            r.Rows.Add("100002", "02", "Y", "Jeans", "Pantaloni", 1, id2, 100, 3m, DateTime.Today);
            Assert.True(ConToken(wh, token, () => wh.WriteInventario(Magazzino2.Zip(t, r, d, imp))).Result);
            // Each row is saved under its own IDInv, and the first inventory keeps its 2 rows.
            Assert.Equal(3m, Convert.ToDecimal(Magazzino2.Valore("SELECT Rilevato FROM PELBEVO_INVENTARIO_R WHERE IDInv = @i", "@i", id2)));
            Assert.Equal(2, Convert.ToInt32(Magazzino2.Valore("SELECT COUNT(*) FROM PELBEVO_INVENTARIO_R WHERE IDInv = @i", "@i", id)));
        }
    }
}
