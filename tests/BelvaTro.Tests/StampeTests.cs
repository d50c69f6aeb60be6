/*
 * Runs the print services of the live server end to end and checks what the PDFs list. Each test
 * builds a request, serializes it or zips it as a DataTable, and sends it through the
 * BusinessIntelligence or StampeDoc channel with the session token taken in the constructor. Righe
 * reads the returned bytes back as the list of text strings drawn in the PDF. Assertions compare
 * those pipe-separated lines with the demo data. Some tests first write or read rows directly in
 * the SBODEMO database through Esegui, IdLayout and ScriviConsegna, and server errors are matched
 * on their message text through Errore.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using System.Text.RegularExpressions;
using BelvaTro.BusinessObjects;
using BelvaTro.Common.Data;
using BelvaTro.Services.Server;
using Xunit;
using static BelvaTro.Tests.ServerFixture;

namespace BelvaTro.Tests
{
    /// <summary>
    /// Stampe in PDF attraverso il server in esecuzione: report BI, etichette, documenti di back office.
    /// I PDF sono riletti come testo per vedere le righe che elencano.
    /// </summary>
    [Collection("server")]
    public class StampeTests
    {
        /// <summary>
        /// Every report call goes through this channel via Chiama, so the session token is always
        /// attached.
        /// </summary>
        private readonly IBusinessIntelligence bi;
        private readonly IStampeDoc stampe;
        /// <summary>
        /// Obtained once per test instance from Entra and reused for every call of that test, on
        /// both channels.
        /// </summary>
        private readonly string token;

        /// <summary>
        /// xUnit builds a new instance for every test and passes in the fixture shared by the
        /// "server" collection, so channels and token are set up again each time.
        /// </summary>
        public StampeTests(ServerFixture server)
        {
            bi = server.Canale<IBusinessIntelligence>("BusinessIntelligence");
            stampe = server.Canale<IStampeDoc>("StampeDoc");
            token = server.Entra();
        }

        /// <summary>
        /// The StampaXxx methods take the request as BinaryFormatter bytes; ToArray copies the
        /// whole stream whatever its position.
        /// </summary>
        private static byte[] Serializza(object richiesta)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                new BinaryFormatter().Serialize(ms, richiesta);
                return ms.ToArray();
            }
        }

        // Le righe di testo del PDF (le stringhe mostrate con Tj).
        private static List<string> Righe(byte[] pdf)
        {
            // A null result fails here, before decoding, with a clear assertion rather than a null
            // reference.
            Assert.NotNull(pdf);
            // Code page 1252 is single-byte, so every PDF byte becomes one char and the text
            // operators come through unchanged next to the binary streams.
            string testo = Encoding.GetEncoding(1252).GetString(pdf);
            Assert.StartsWith("%PDF-", testo);
            // The file must end with the trailer and exactly one newline, so a cut-off stream
            // fails here.
            Assert.EndsWith("%%EOF\n", testo);
            // Captures the literal operand of each "Tj": a backslash escapes any char and an
            // unescaped ")" ends it. The Select then unescapes only \(, \) and \\, so the PDF text
            // "(a \(b\)) Tj" yields "a (b)".
            return Regex.Matches(testo, @"\(((?:\\.|[^\\)])*)\) Tj")
                .Cast<Match>()
                .Select(m => Regex.Replace(m.Groups[1].Value, @"\\([()\\])", "$1"))
                .ToList();
        }

        /// <summary>
        /// Whole-line match; on failure the message prints every line of the PDF, so the actual
        /// output can be compared.
        /// </summary>
        private static void Contiene(List<string> righe, string riga)
        {
            Assert.True(righe.Contains(riga), "\"" + riga + "\" non è nel PDF:\n" + string.Join("\n", righe));
        }

        /// <summary>
        /// Substring match in PDF order, so an article code picks any line that contains it in any
        /// column.
        /// </summary>
        private static List<string> RigheDi(List<string> righe, string testo)
        {
            return righe.Where(r => r.Contains(testo)).ToList();
        }

        /// <summary>
        /// Wraps a BusinessIntelligence call in ConToken with this test's token; each report test
        /// calls through here.
        /// </summary>
        private byte[] Chiama(Func<byte[]> chiamata)
        {
            return ConToken(bi, token, chiamata);
        }

        [Fact]
        public void ListaMagazziniELayout()
        {
            // The result is a zipped DataTable; its name and the "02" row prove the list comes
            // from the server's warehouse table.
            DataTable magazzini = DataUtils.GetDataTableFromZipBytes(Chiama(() => bi.GetListaMagazzini()));
            Assert.Equal("MAGAZZINI", magazzini.TableName);
            Assert.Contains(magazzini.Rows.Cast<DataRow>(), r => (string)r["WhsCode"] == "02");

            DataTable layout = DataUtils.GetDataTableFromZipBytes(Chiama(() => bi.GetListaLayout()));
            Assert.Equal("LAYOUT", layout.TableName);
            // Array equality needs exactly this one layout name, in this order and with no others.
            Assert.Equal(new[] { "SituazioneArticoli" }, layout.Rows.Cast<DataRow>().Select(r => (string)r["Nome"]).ToArray());
        }

        [Fact]
        public void SituazioneArticoli()
        {
            // listino 1 selects the price list; the period ends today, so it runs from the first
            // demo month up to the current date.
            RichiestaSitArticoli rich = new RichiestaSitArticoli { Datada = new DateTime(2026, 11, 1), Dataa = DateTime.Today, listino = 1 };
            rich.Filtro.GruppiArt.Add("100");
            rich.Filtro.Magazzini.Add("02");
            List<string> righe = Righe(Chiama(() => bi.StampaSituazioneArticoli(Serializza(rich))));
            Assert.Equal("Situazione articoli", righe[0]);
            // Giacenza all'inizio e alla fine del periodo, carichi da fornitore e vendite del periodo.
            Assert.Equal(new[] { "02 | 100003 | Maglia girocollo cotone blu | 0 | 8 | 10 | 2" }, RigheDi(righe, "100003").ToArray());
            // Columns follow the comment above: for 100003 an opening 0 plus 10 received minus 2
            // sold gives the closing 8; for the jeans 0 + 6 - 0 = 6.
            Assert.Equal(new[] { "02 | 100004 | Jeans slim denim | 0 | 6 | 6 | 0" }, RigheDi(righe, "100004").ToArray());
            // No line of the report may contain 100005 with these group and warehouse filters.
            Assert.Empty(RigheDi(righe, "100005"));
            // Una richiesta che porta un tipo estraneo ai business objects non è letta.
            rich.ExtProperties["indirizzo"] = new Uri("http://127.0.0.1/");
            // The request that can't be read ends in the same empty-selection message, so this
            // assertion checks that text and not a deserialization error.
            Assert.Contains("Con le selezioni effettuate non esistono referenze", Errore(() => Chiama(() => bi.StampaSituazioneArticoli(Serializza(rich)))));
        }

        [Fact]
        public void Movimenti()
        {
            RichiestaStampaMovimenti rich = new RichiestaStampaMovimenti { Datada = new DateTime(2026, 11, 1), Dataa = DateTime.Today };
            rich.Filtro.Magazzini.Add("02");
            List<string> righe = Righe(Chiama(() => bi.StampaMovimenti(Serializza(rich))));
            Assert.Equal("Movimenti di magazzino", righe[0]);
            // The second column tells the movements apart: 501 lines carry the receipts (10 and
            // 6), and 601 lines carry the sale as a negative quantity.
            Contiene(righe, "02 | 501 | 100003 | Maglia girocollo cotone blu | 10");
            Contiene(righe, "02 | 601 | 100003 | Maglia girocollo cotone blu | -2");
            Contiene(righe, "02 | 501 | 100004 | Jeans slim denim | 6");
            Assert.Empty(RigheDi(righe, "100005"));

            // filtrati su un articolo, solo i suoi movimenti
            rich.Itemcode = "100003";
            // The same request object is sent again; only Itemcode changed, so the warehouse and
            // period filters still apply.
            righe = Righe(Chiama(() => bi.StampaMovimenti(Serializza(rich))));
            Contiene(righe, "02 | 601 | 100003 | Maglia girocollo cotone blu | -2");
            Assert.Empty(RigheDi(righe, "100004"));

            // filtrati su una referenza che non ha articoli, nessun movimento
            rich.Itemcode = null;
            rich.Referenza = "NESSUNA";
            // "1000" is in every demo article code, so an empty result means no article line at
            // all. A PDF still comes back, because Righe would fail on null.
            Assert.Empty(RigheDi(Righe(Chiama(() => bi.StampaMovimenti(Serializza(rich)))), "1000"));
        }

        [Fact]
        public void Giacenza()
        {
            RichiestaStampaGiacenza rich = new RichiestaStampaGiacenza { Referenza = "MAGLIAV" };
            rich.Filtro.Magazzini.Add("02");
            rich.Filtro.Listino = 1;
            // The reference filter MAGLIAV limits the report to the sweater's sizes.
            List<string> righe = Righe(Chiama(() => bi.StampaGiacenza(Serializza(rich))));
            Assert.Equal("Giacenza di magazzino", righe[0]);
            // The second line lists the active filters, the warehouse among them.
            Assert.Contains("WhsCode: 02", righe[1]);
            // Exactly four lines, one per size with stock; two of them are checked below with
            // their quantities.
            Assert.Equal(4, RigheDi(righe, "100001").Count);
            Contiene(righe, "02 | 100001 | Maglia scollo V lana grigia | S | 3");
            Contiene(righe, "02 | 100001 | Maglia scollo V lana grigia | M | 5");
            // The jeans belong to another reference and are left out.
            Assert.Empty(RigheDi(righe, "100002"));
        }

        [Fact]
        public void GiacenzaSoloNegativa()
        {
            // Una vendita in cassa del negozio 03 non ancora passata a 4S porta i jeans 44 sotto zero.
            int id = new Random().Next(900000000, int.MaxValue);
            // The random ID in the high range keeps this sale row apart from any other. Qta 2 with
            // AGGMAG -1 on size index 1 takes 2 off the store 03 stock.
            Esegui("INSERT INTO PELBEVO_VEN_R (ID_TESTATA, ID_Riga, ItemCode, INDTAG, Qta, TipRiga, AGGMAG, CODMAG) VALUES (@id, 1, '100002', 1, 2, 'V', -1, '03')", "@id", id);
            // The finally block deletes the row even when an assertion fails, so later tests see
            // store 03 as before.
            try
            {
                RichiestaStampaGiacenza rich = new RichiestaStampaGiacenza { Referenza = "JEANSR" };
                rich.Filtro.Magazzini.Add("03");
                rich.Filtro.Listino = 1;
                List<string> tutte = Righe(Chiama(() => bi.StampaGiacenza(Serializza(rich))));
                // Size 44 now reads -2 while 46 keeps its 1.
                Contiene(tutte, "03 | 100002 | Jeans regular denim chiaro | 44 | -2");
                Contiene(tutte, "03 | 100002 | Jeans regular denim chiaro | 46 | 1");

                rich.SoloNegative = true;
                List<string> negative = Righe(Chiama(() => bi.StampaGiacenza(Serializza(rich))));
                // The filter line shows the flag, so the option reached the server.
                Assert.Contains("SoloNegative: True", negative[1]);
                // Skip(3) drops the title, the filter line and the column header, and only the
                // negative size is left.
                Assert.Equal(new[] { "03 | 100002 | Jeans regular denim chiaro | 44 | -2" }, negative.Skip(3).ToArray());
            }
            finally
            {
                // Removes exactly the row inserted above, by its random header ID.
                Esegui("DELETE FROM PELBEVO_VEN_R WHERE ID_TESTATA = @id", "@id", id);
            }
        }

        [Fact]
        public void EtichetteInFormatoDevExpressEInFormatoSTPETI()
        {
            // Both label formats must give the same lines, so the counts below are checked once
            // per format.
            foreach (string formato in new[] { "ETICHETTA_PREZZO", "SCAFFALE_STPETI" })
            {
                // Per referenza, come il client: il gruppo 100 ha anche gli articoli della demo (100003...) che altri test
                // vendono nel negozio 02.
                List<string> righe = new List<string>();
                foreach (string referenza in new[] { "MAGLIAV", "JEANSR" })
                {
                    RichiestaStampaEtichette rich = new RichiestaStampaEtichette { Formato = formato, Listino1 = 1, Listino2 = 2, Referenza = referenza };
                    rich.Filtro.GruppiArt.Add("100");
                    // Lines from both references are collected before counting.
                    righe.AddRange(Righe(Chiama(() => bi.StampaEtichette(Serializza(rich)))));
                }
                // Un'etichetta per capo in giacenza nel negozio 02 (4S): maglia S 3, M 5, L 4, XL 2; jeans 44 2, 46 3, 48 1.
                Assert.Equal(14, RigheDi(righe, " | 100001 | Maglia scollo V lana grigia | ").Count);
                // 3 + 5 + 4 + 2 = 14 sweater labels and 2 + 3 + 1 = 6 jeans labels, one per piece
                // in stock.
                Assert.Equal(6, RigheDi(righe, " | 100002 | Jeans regular denim chiaro | ").Count);
                // Each label line starts with a barcode, so counting one barcode counts the labels
                // for a single size of the article.
                Assert.Equal(5, righe.Count(r => r.StartsWith("8001234100028 | 100001 | ")));
                Assert.Equal(3, righe.Count(r => r.StartsWith("8001234100110 | 100002 | ")));
            }
        }

        [Fact]
        public void GiacenzaEAvanzamentoContoRiparazione()
        {
            // An empty request uses the defaults, and the session's warehouse ends up in the
            // header.
            List<string> righe = Righe(Chiama(() => bi.StampaGiacenzaCRiparazione(Serializza(new RichiestaStampaCRiparazione()))));
            Assert.Equal("Giacenza conto riparazione", righe[0]);
            // The header carries the ticks key of the report run; its value changes on every call
            // and is not checked.
            Assert.Contains("ticks: ", righe[1]);
            Assert.Contains("Magazzino: 02", righe[1]);
            Contiene(righe, "701 | 0 | 100004 | Jeans slim denim | 2 | 1");
            Contiene(righe, "701 | 1 | 100005 | Cintura in pelle nera | 0 | 1");

            // NumCard is echoed in the header, and the same repair line as in the stock report
            // appears.
            righe = Righe(Chiama(() => bi.StampaAvanzamentoCRiparazione(Serializza(new RichiestaAvanzamentoCRiparazione { NumCard = 123 }))));
            Assert.Equal("Stato avanzamento riparazioni", righe[0]);
            Assert.Contains("NumCard: 123", righe[1]);
            Contiene(righe, "701 | 0 | 100004 | Jeans slim denim | 2 | 1");
        }

        [Fact]
        public void DocumentoDiConsegna()
        {
            // A new delivery is written straight into the document tables, so it exists before
            // printing.
            int docEntry = ScriviConsegna();
            DataTable rich = RichiestaDoc(docEntry, "CONSEGNA", "15");
            // StampaDoc takes and returns zipped tables; the reply table STAMPA carries the
            // copies, the preview flag and the PDF in PdfBlob.
            DataTable stampa = DataUtils.GetDataTableFromZipBytes(ConToken(stampe, token, () => stampe.StampaDoc(DataUtils.GetZipFromTable(rich))));
            Assert.Equal("STAMPA", stampa.TableName);
            Assert.Equal(1, stampa.Rows[0]["NumCopie"]);
            Assert.Equal("Y", stampa.Rows[0]["Preview"]);
            List<string> righe = Righe((byte[])stampa.Rows[0]["PdfBlob"]);
            Assert.Equal("Documento di trasporto", righe[0]);
            // The header shows the DocKey@ parameter bound to this DocEntry.
            Assert.Equal("DocKey@: " + docEntry, righe[1]);
            // Each line holds DocEntry, LineNum, item, description, quantity and warehouse, in the
            // order ScriviConsegna inserted them.
            Assert.Equal(new[] { docEntry + " | 0 | 100003 | Maglia girocollo cotone blu | 2 | 02", docEntry + " | 1 | 100004 | Jeans slim denim | 1 | 02" },
                righe.Skip(3).ToArray());
        }

        [Fact]
        public void RegoleDeiLayoutDeiDocumenti()
        {
            // Each call writes a new delivery, so this test doesn't depend on other tests'
            // documents.
            int docEntry = ScriviConsegna();
            // Un tipo di documento senza layout è rifiutato.
            Assert.Contains("Nessun layout di stampa impostato RESOFORNITORE",
                Errore(() => ConToken(stampe, token, () => stampe.StampaDoc(DataUtils.GetZipFromTable(RichiestaDoc(docEntry, "RESOFORNITORE", null))))));
            // La bozza intercompany cerca il layout della consegna intercompany, che la demo non ha.
            DataTable inter = RichiestaDoc(docEntry, "DraftIntercompany", "15");
            // The draft also carries a destination warehouse in an extra column.
            inter.Columns.Add("WhsTo", typeof(string));
            inter.Rows[0]["WhsTo"] = "03";
            Assert.Contains("Nessun layout di stampa impostato DraftIntercompany",
                Errore(() => ConToken(stampe, token, () => stampe.StampaDoc(DataUtils.GetZipFromTable(inter)))));
            // Un layout scelto per ID vale per qualunque tipo; un ID che non esiste non ha layout.
            DataTable scelto = RichiestaDoc(docEntry, "RESOFORNITORE", null);
            scelto.Columns.Add("Idlayout", typeof(string));
            // IdLayout returns the lowest ID among the CONSEGNA layouts, and it is sent as a
            // string.
            scelto.Rows[0]["Idlayout"] = IdLayout("tipo = 'CONSEGNA'").ToString();
            DataTable stampa = DataUtils.GetDataTableFromZipBytes(ConToken(stampe, token, () => stampe.StampaDoc(DataUtils.GetZipFromTable(scelto))));
            // Two lines starting with the DocEntry show that the delivery printed through the
            // chosen layout, even with the RESOFORNITORE type.
            Assert.Equal(2, Righe((byte[])stampa.Rows[0]["PdfBlob"]).Count(r => r.StartsWith(docEntry + " | ")));
            scelto.Rows[0]["Idlayout"] = "999999";
            Assert.Contains("Nessun layout di stampa impostato",
                Errore(() => ConToken(stampe, token, () => stampe.StampaDoc(DataUtils.GetZipFromTable(scelto)))));
        }

        [Fact]
        public void SelezioneVuotaELayoutDeiReport()
        {
            // Nessun movimento nel periodo: il client è avvisato che non ci sono referenze.
            RichiestaStampaMovimenti nessunMovimento = new RichiestaStampaMovimenti { Datada = new DateTime(2001, 1, 1), Dataa = new DateTime(2001, 12, 31) };
            // A period with no movements raises the empty-selection error instead of returning an
            // empty PDF.
            Assert.Contains("Con le selezioni effettuate non esistono referenze",
                Errore(() => Chiama(() => bi.StampaMovimenti(Serializza(nessunMovimento)))));
            RichiestaStampaGiacenza nessunArticolo = new RichiestaStampaGiacenza();
            nessunArticolo.Filtro.GruppiArt.Add("999");
            Assert.Contains("Con le selezioni effettuate non esistono referenze",
                Errore(() => Chiama(() => bi.StampaGiacenza(Serializza(nessunArticolo)))));
            // Una referenza che non corrisponde ad alcun articolo non seleziona nulla (non tutti gli articoli).
            Assert.Contains("Con le selezioni effettuate non esistono referenze",
                Errore(() => Chiama(() => bi.StampaGiacenza(Serializza(new RichiestaStampaGiacenza { Referenza = "NESSUNA" })))));
            // Labels behave differently: an empty selection returns null bytes rather than an
            // error.
            Assert.Null(Chiama(() => bi.StampaEtichette(Serializza(new RichiestaStampaEtichette { Formato = "ETICHETTA_PREZZO", Listino1 = 1, Listino2 = 2, Referenza = "NESSUNA" }))));
            // La situazione articoli di un gruppo senza articoli è un report senza righe.
            RichiestaSitArticoli vuota = new RichiestaSitArticoli { Datada = new DateTime(2026, 11, 1), Dataa = DateTime.Today, listino = 1 };
            vuota.Filtro.GruppiArt.Add("999");
            // Three lines: the title, the filter line and the column header, with no data rows.
            Assert.Equal(3, Righe(Chiama(() => bi.StampaSituazioneArticoli(Serializza(vuota)))).Count);

            // Il layout scelto dal client (idlayout) vale al posto di quello del report; uno che non esiste è un errore.
            string nome = "Movimenti per articolo " + Guid.NewGuid().ToString("N");
            // The layout is key=value text stored as varbinary: a title, the source table, the
            // printed fields, a ticks parameter, a selection on TICK and the sort.
            // Order=ItemCode,Qta is why -2 comes before 10 for 100003 below.
            Esegui("INSERT INTO pelbevo_layout (Nome, tipo, TipoLayout, Group15, Layout) VALUES (@nome, 'I', 'C', 'False', CAST(@layout AS varbinary(max)))",
                "@nome", nome, "@layout", "Title=" + nome + "\nTable=PELBEVO_Tmp_Rep_VENDETT\nFields=ItemCode,Qta\nParameters=ticks\nSelection={PELBEVO_Tmp_Rep_VENDETT.TICK} = {?ticks}\nOrder=ItemCode,Qta");
            // Il mese dei movimenti dimostrativi del negozio 02 (stubs/demo/stampe.sql): le vendite scritte da altri test sono di oggi.
            RichiestaStampaMovimenti rich = new RichiestaStampaMovimenti { Datada = new DateTime(2026, 11, 1), Dataa = new DateTime(2026, 11, 30), idlayout = IdLayout("Nome = '" + nome + "'") };
            rich.Filtro.Magazzini.Add("02");
            List<string> righe = Righe(Chiama(() => bi.StampaMovimenti(Serializza(rich))));
            // Substring(7) drops the seven characters of "ticks: ", so only the form of that line
            // is checked, not the value.
            Assert.Equal(new[] { nome, "ticks: " + righe[1].Substring(7), "ItemCode | Qta", "100003 | -2", "100003 | 10", "100004 | 6" }, righe.ToArray());
            rich.idlayout = 999999;
            // A layout ID with no row ends in the empty-selection message, not in a layout error.
            Assert.Contains("Con le selezioni effettuate non esistono referenze", Errore(() => Chiama(() => bi.StampaMovimenti(Serializza(rich)))));
        }

        /// <summary>
        /// Builds the one-row RICHIESTA table. The Objtype column exists only when a value is
        /// given, so null sends a table without it.
        /// </summary>
        private static DataTable RichiestaDoc(int docEntry, string doctype, string objtype)
        {
            DataTable t = new DataTable("RICHIESTA");
            t.Columns.Add("Docentry", typeof(int));
            t.Columns.Add("Whscode", typeof(string));
            t.Columns.Add("Doctype", typeof(string));
            if (objtype != null)
                t.Columns.Add("Objtype", typeof(string));
            // The values fill Docentry, Whscode and Doctype in column order; Objtype stays null
            // until it is set on the next line.
            DataRow r = t.Rows.Add(docEntry, "02", doctype);
            if (objtype != null)
                r["Objtype"] = objtype;
            return t;
        }

        private static void Esegui(string sql, params object[] parametri)
        {
            using (SqlConnection cn = new SqlConnection(SqlServerFixture.ConnectionString("SBODEMO")))
            {
                cn.Open();
                SqlCommand cmd = new SqlCommand(sql, cn);
                for (int i = 0; i < parametri.Length; i += 2)
                    cmd.Parameters.AddWithValue((string)parametri[i], parametri[i + 1]);
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// The condition is placed as SQL text after WHERE, and MIN(ID) picks the lowest ID when
        /// several rows match. With no match the DBNull makes Convert.ToInt32 throw.
        /// </summary>
        private static int IdLayout(string condizione)
        {
            using (SqlConnection cn = new SqlConnection(SqlServerFixture.ConnectionString("SBODEMO")))
            {
                cn.Open();
                return Convert.ToInt32(new SqlCommand("SELECT MIN(ID) FROM pelbevo_layout WHERE " + condizione, cn).ExecuteScalar());
            }
        }

        // Una consegna (DDT) del negozio 02 come SAP la registra.
        private static int ScriviConsegna()
        {
            using (SqlConnection cn = new SqlConnection(SqlServerFixture.ConnectionString("SBODEMO")))
            {
                cn.Open();
                // The next DocEntry is the highest plus one, or 1 on an empty table.
                int docEntry = Convert.ToInt32(new SqlCommand("SELECT ISNULL(MAX(DocEntry), 0) + 1 FROM ODLN", cn).ExecuteScalar());
                // One batch writes the header and two lines; DocNum equals DocEntry and Filler
                // holds the store warehouse 02.
                SqlCommand cmd = new SqlCommand(@"INSERT INTO ODLN (DocEntry, DocNum, DocDate, CardCode, CardName, Filler) VALUES (@d, @d, GETDATE(), 'C00001', 'Mario Rossi', '02')
                    INSERT INTO DLN1 (DocEntry, LineNum, ItemCode, Dscription, Quantity, Price, WhsCode) VALUES
                    (@d, 0, '100003', 'Maglia girocollo cotone blu', 2, 39.9, '02'), (@d, 1, '100004', 'Jeans slim denim', 1, 79, '02')", cn);
                // The single @d parameter fills every @d occurrence in both inserts.
                cmd.Parameters.AddWithValue("@d", docEntry);
                cmd.ExecuteNonQuery();
                return docEntry;
            }
        }
    }
}
