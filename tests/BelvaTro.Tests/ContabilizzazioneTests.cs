/*
 * These tests run the sales posting end to end. Each test sends sales through the IRetail channel,
 * using the token it got at construction. It then runs the posting class resolved by BLManager
 * against the SBODEMO database and checks the SAP and 4S tables with direct scalar queries.
 * Contabilizza sets up the CompanyManager singleton only on its first use. Helpers Sql and Intero
 * open a fresh connection for every query. Stock read through Giacenza4S is always compared with a
 * value taken in the same test, and most tests add back with RP/RM adjustments what their sales
 * take out.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Linq;
using BelvaTro.BusinessLayer;
using BelvaTro.BusinessLayer.Server;
using BelvaTro.BusinessObjects;
using BelvaTro.Common.Data;
using BelvaTro.Common.SAP;
using BelvaTro.Services.Server;
using Microsoft.Practices.EnterpriseLibrary.Data.Sql;
using Xunit;
using static BelvaTro.Tests.ServerFixture;

namespace BelvaTro.Tests
{
    /// <summary>
    /// La contabilizzazione delle vendite (ContabilizzaVenBL con la classe del cliente ContabilizzaVenBLmineZo, come la
    /// prende lo scheduler da BLManager): le vendite arrivano dalla cassa attraverso IRetail, la contabilizzazione
    /// scrive consegne e resi SAP con la DI API e li riporta nel 4S; le liste logistiche (ListeLogisticaDocBLmineZo).
    /// Ogni test usa una data di vendita sua, così le sue vendite anonime fanno un documento a parte.
    /// </summary>
    [Collection("server")]
    public class ContabilizzazioneTests
    {
        /// <summary>
        /// One Random is shared by every test, and Random is not thread-safe, so Nuovo reads it
        /// under a lock.
        /// </summary>
        private static readonly Random caso = new Random();
        private readonly IRetail retail;
        private readonly string token;

        public ContabilizzazioneTests(ServerFixture server)
        {
            // Every service call in these tests goes through ConToken with the token obtained on
            // the next line.
            retail = server.Canale<IRetail>("Retail");
            token = server.Entra();
        }

        #region Aiuti

        private static int Nuovo()
        {
            // Results fall between 100000 and 1999999999 and serve as local sale ids, as day
            // offsets and as suffixes for warehouse codes.
            lock (caso) return caso.Next(100000, 2000000000);
        }

        private static DateTime GiornoNuovo()
        {
            // Nuovo() % 3000 gives an offset of 0 to 2999 days from a fixed start, so the
            // anonymous sales of different tests rarely share a day and therefore rarely share a
            // delivery.
            return new DateTime(2015, 1, 1).AddDays(Nuovo() % 3000);
        }

        /// <summary>
        /// Una vendita del negozio 02 in quella data: righe (articolo, taglia, quantità, prezzo), quantità negativa = reso.
        /// </summary>
        private int Invia(DateTime giorno, long numCard, params (string articolo, int taglia, int qta, decimal prezzo)[] righe)
        {
            // The till number is always between 10 and 99. For example, Nuovo() = 123456 gives
            // 123456 % 90 = 66, plus 10 = 76, and the receipt number becomes 123456 % 1000 = 456.
            int idLocale = Nuovo(), cassa = Nuovo() % 90 + 10;
            Vendita v = new Vendita
            {
                ID_Locale = idLocale, NumCas = cassa, CodMag = "02", DatSco = giorno, OraSco = giorno.AddHours(10), NumSco = idLocale % 1000,
                CardRef = new Card { NumCard = numCard }, CodPag = "CONT", DocCur = "EUR", Stato = "C", UID = Guid.NewGuid().ToString(),
                Nome = "", Cognome = "", CassCode = "C1", CassName = "Cassiere", Righe = new List<RigaVendita>(), Pagamenti = new List<Pagamento>()
            };
            // Rows are numbered from 1 in argument order, which is the ID_Riga that AggMag and
            // AggMagObj later look up.
            int n = 0;
            foreach (var r in righe)
            {
                n++;
                // The row type follows the sign of the quantity, and NetRiga and ValRiga keep that
                // sign. A row ("100001", 2, -1, 49m) therefore becomes a RESO worth -49.
                v.Righe.Add(new RigaVendita
                {
                    ID_Locale = idLocale, ID_Riga = n, CodMag = "02", NumCas = cassa, DatSco = giorno, ItemCode = r.articolo, ItemName = r.articolo,
                    IndTag = r.taglia, TipRiga = r.qta < 0 ? TipoRiga.RESO : TipoRiga.VENDITA, Qta = r.qta, UnitPrice = r.prezzo,
                    NetRiga = r.prezzo * r.qta, ValRiga = r.prezzo * r.qta, PrezzoNetto = "N", DocCur = "EUR", CamDiv = 1, CodIva = "S22", PrcIva = 22
                });
            }
            // The header totals add up all rows, so returns lower them. The first sale of the
            // first test gives 49 + 69 + 29.9 = 147.9 with a quantity of 3, paid by a single CONT
            // payment of the same amount.
            decimal totale = righe.Sum(r => r.prezzo * r.qta);
            v.TotPag = totale;
            v.TotSco = totale;
            v.TotQta = righe.Sum(r => r.qta);
            v.Pagamenti.Add(new Pagamento { ID_Locale = idLocale, ID_Riga = 1, CodPag = "CONT", Importo = totale, NumCas = cassa, CodMag = "02", CamDiv = 1, CodDiv = "EUR" });
            // VenditeBL turns the sale into a DataSet, which is zipped for InsertScontrino. Its
            // return value is what the tests pass as ID_TESTATA when they read PELBEVO_VEN_R.
            byte[] dati = DataUtils.GetZipFromDS(new VenditeBL().GetDSFromVendita(v));
            return ConToken(retail, token, () => retail.InsertScontrino(idLocale, dati));
        }

        /// <summary>
        /// La contabilizzazione come la fa girare lo scheduler: la classe da BLManager (quella del cliente), la
        /// company SAP dalla DI API, il database dell'azienda; torna i documenti scritti e i messaggi ricevuti.
        /// </summary>
        private static (int documenti, List<string> messaggi) Contabilizza()
        {
            // The lock and the Initialized check make sure only the first caller writes the ini
            // file into the temp folder and initializes the shared CompanyManager. Later runs
            // reuse the same company.
            lock (typeof(CompanyManager))
            {
                if (!CompanyManager.GetInstance().Initialized)
                {
                    string ini = Path.Combine(Path.GetTempPath(), "belvatro-di.ini");
                    File.WriteAllText(ini, "[PELBEVO_DI_SERVER]\nSQLSERVER=" + new SqlConnectionStringBuilder(SqlServerFixture.ConnectionString("SBODEMO")).DataSource
                        + "\nSQLUSER=sa\nSQLPASS=belvatro\nSAP_COMPANY=SBODEMO\nSAPUSER=manager\nSAPPASSW=manager\n");
                    CompanyManager.GetInstance().Inizialize(ini);
                }
            }
            // The assertion on the type name proves that the customer subclass is resolved, so the
            // tests exercise its behaviour and not the base class.
            ContabilizzaVenBL bl = BLManagerTests.Manager().GetBusinessManager<ContabilizzaVenBL>();
            Assert.Equal("ContabilizzaVenBLmineZo", bl.GetType().Name);
            bl.SetDatabase(new SqlDatabase(SqlServerFixture.ConnectionString("SBODEMO")));
            List<string> messaggi = new List<string>();
            // Every message from the posting run is collected; the second callback argument is
            // ignored. The returned count covers every document written in the run, not only those
            // of the calling test.
            int documenti = bl.CreaConsegne((m, acapo) => messaggi.Add(m));
            return (documenti, messaggi);
        }

        private static object Sql(string database, string sql, params object[] parametri)
        {
            using (SqlConnection cn = new SqlConnection(SqlServerFixture.ConnectionString(database)))
            {
                cn.Open();
                SqlCommand cmd = new SqlCommand(sql, cn);
                for (int i = 0; i < parametri.Length; i++) cmd.Parameters.AddWithValue("@p" + i, parametri[i]);
                return cmd.ExecuteScalar();
            }
        }

        private static int Intero(string database, string sql, params object[] parametri)
        {
            object v = Sql(database, sql, parametri);
            // No row and a NULL value both read as 0. A sale row not yet posted therefore gives
            // AggMag 0, and a missing stock row reads as zero pieces.
            return v == null || v == DBNull.Value ? 0 : Convert.ToInt32(v);
        }

        /// <summary>Pezzi del 4S di un articolo in una taglia nel negozio 02.</summary>
        private static int Giacenza4S(int articolo, int taglia)
        {
            // The size is concatenated into the column name, so only sizes that match an existing
            // Tg column work. The article itself is passed as a parameter.
            return Intero("MINEZO_SBODEMO", "SELECT Tg" + taglia + " FROM MagCap WHERE Id_BarCode = @p0 AND Cd_MagCap = '02'", articolo);
        }

        /// <summary>Carica nel 4S del negozio 02 pezzi di un articolo in una taglia (rettifica positiva RP).</summary>
        private static void Carica4S(int articolo, int taglia, int pezzi)
        {
            Muovi4S("RP", articolo, taglia, pezzi);
        }

        /// <summary>Rettifica (RP carico, RM scarico) nel 4S del negozio 02: i test lasciano le giacenze come le trovano.</summary>
        private static void Muovi4S(string causale, int articolo, int taglia, int pezzi)
        {
            // This builds 30 per-size quantities with the pieces only in the chosen position. For
            // example, size 2 with 1 piece gives "0, 1, 0, …" with 28 more zeros, and the 30
            // values on the next line are all zero.
            string tg = string.Join(", ", Enumerable.Range(1, 30).Select(i => i == taglia ? pezzi.ToString() : "0"));
            string val = string.Join(", ", Enumerable.Range(1, 30).Select(i => "0"));
            // The stored procedure's return value must be 0. @p0 is the article, @p1 today and @p2
            // the reason code RP or RM.
            Assert.Equal(0, Intero("MINEZO_SBODEMO", "DECLARE @r int; EXECUTE @r = sp4s_MovMagCF_Retail 0, 0, @p2, '02', '', @p0, " + tg
                + ", 'EUR', 1, " + val + ", 'Test', @p2, 'TEST', '1', @p1, @p1, 0, 0, 0, 0; SELECT @r", articolo, DateTime.Today, causale));
        }

        /// <summary>
        /// AGGMAG holds the DocEntry of the SAP document the sale row was posted in; it reads as 0
        /// before posting.
        /// </summary>
        private static int AggMag(int vendita, int riga)
        {
            return Intero("SBODEMO", "SELECT AGGMAG FROM PELBEVO_VEN_R WHERE ID_TESTATA = @p0 AND ID_Riga = @p1", vendita, riga);
        }

        /// <summary>
        /// AGGMAGOBJ tells which kind of SAP document AGGMAG points to; this test expects "15" for
        /// the delivery and "16" for the return.
        /// </summary>
        private static string AggMagObj(int vendita, int riga)
        {
            return (string)Sql("SBODEMO", "SELECT AGGMAGOBJ FROM PELBEVO_VEN_R WHERE ID_TESTATA = @p0 AND ID_Riga = @p1", vendita, riga);
        }

        #endregion

        [Fact]
        public void DueScontriniEUnResoDiventanoConsegnaEResoSAPEMovimentiDel4S()
        {
            // Stock is loaded first and then read, so every stock assertion is relative to the
            // levels found rather than absolute values.
            DateTime giorno = GiornoNuovo();
            Carica4S(100001, 1, 2);
            Carica4S(100002, 2, 1);
            int maglieS = Giacenza4S(100001, 1), maglieM = Giacenza4S(100001, 2), jeans46 = Giacenza4S(100002, 2);

            // con un articolo senza taglie (la cintura 100005)
            int primo = Invia(giorno, 0, ("100001", 1, 1, 49m), ("100002", 2, 1, 69m), ("100005", 0, 1, 29.9m));
            // A second anonymous receipt on the same day and in the same shop must end up in the
            // same delivery as the first.
            int secondo = Invia(giorno, 0, ("100001", 1, 1, 49m));
            int reso = Invia(giorno, 0, ("100001", 2, -1, 49m));
            // Before posting, neither the sale nor the return is reported as posted.
            Assert.False(ConToken(retail, token, () => retail.IsVenditaContabilizzata(primo)));
            Assert.False(ConToken(retail, token, () => retail.IsVenditaContabilizzata(reso)));

            var esito = Contabilizza();
            // The run may also post other pending sales, so the test only requires at least the
            // delivery and the return; the collected messages become the failure text.
            Assert.True(esito.documenti >= 2, string.Join("\n", esito.messaggi));

            // i due scontrini dello stesso giorno in una consegna al cliente del negozio, il reso in un reso SAP
            int consegna = AggMag(primo, 1);
            Assert.True(consegna > 0, string.Join("\n", esito.messaggi));
            // Every row of both receipts must point to the same delivery DocEntry.
            Assert.Equal(consegna, AggMag(primo, 2));
            Assert.Equal(consegna, AggMag(primo, 3));
            Assert.Equal(consegna, AggMag(secondo, 1));
            Assert.Equal("15", AggMagObj(primo, 1));
            int docReso = AggMag(reso, 1);
            Assert.True(docReso > 0);
            Assert.Equal("16", AggMagObj(reso, 1));

            Assert.Equal("NEG02", Sql("SBODEMO", "SELECT CardCode FROM ODLN WHERE DocEntry = @p0", consegna));
            Assert.Equal(giorno, Convert.ToDateTime(Sql("SBODEMO", "SELECT DocDate FROM ODLN WHERE DocEntry = @p0", consegna)));
            Assert.Equal("C", Sql("SBODEMO", "SELECT DocStatus FROM ODLN WHERE DocEntry = @p0", consegna));
            // The delivery has three lines even though 100001 appears in two receipts: its
            // quantity 2 is 1 from the first receipt plus 1 from the second.
            Assert.Equal(3, Intero("SBODEMO", "SELECT COUNT(*) FROM DLN1 WHERE DocEntry = @p0", consegna));
            Assert.Equal(2, Intero("SBODEMO", "SELECT Quantity FROM DLN1 WHERE DocEntry = @p0 AND ItemCode = '100001'", consegna));
            Assert.Equal(1, Intero("SBODEMO", "SELECT Quantity FROM RDN1 WHERE DocEntry = @p0 AND ItemCode = '100001'", docReso));
            // The per-size table PELBEVO_DOCMIS carries the same 2 pieces under INDTAG 1 for the
            // delivery.
            Assert.Equal(2, Intero("SBODEMO", "SELECT Quantity FROM PELBEVO_DOCMIS WHERE ObjType = 15 AND DOCENTRY = @p0 AND ItemCode = '100001' AND INDTAG = 1", consegna));

            // riportati nel 4S: movimenti del negozio, documenti SAP segnati, righe di scambio trattate e tolte, nessun errore
            Assert.Equal("Y", Sql("SBODEMO", "SELECT U_On4S FROM ODLN WHERE DocEntry = @p0", consegna));
            // Both SAP documents are flagged as carried over to the 4S.
            Assert.Equal("Y", Sql("SBODEMO", "SELECT U_On4S FROM ORDN WHERE DocEntry = @p0", docReso));
            // Size S loses the 2 pieces sold, the jeans lose 1, and size M gains the 1 returned
            // piece.
            Assert.Equal(maglieS - 2, Giacenza4S(100001, 1));
            Assert.Equal(jeans46 - 1, Giacenza4S(100002, 2));
            Assert.Equal(maglieM + 1, Giacenza4S(100001, 2));
            // There is one VE movement per item, including the belt 100005 that has no sizes; the
            // return writes one RN movement.
            Assert.Equal(3, Intero("MINEZO_SBODEMO", "SELECT COUNT(*) FROM MagCapMov WHERE Cd_TipDoc = 'VE' AND NumDoc = @p0 AND DataDoc = @p1", consegna.ToString(), giorno));
            Assert.Equal(1, Intero("MINEZO_SBODEMO", "SELECT COUNT(*) FROM MagCapMov WHERE Cd_TipDoc = 'VE' AND NumDoc = @p0 AND Id_BarCode = 100005", consegna.ToString()));
            Assert.Equal(1, Intero("MINEZO_SBODEMO", "SELECT COUNT(*) FROM MagCapMov WHERE Cd_TipDoc = 'RN' AND NumDoc = @p0 AND DataDoc = @p1", docReso.ToString(), giorno));
            // For that day the queue in MovimentiRetail and the error log must both be empty.
            Assert.Equal(0, Intero("MINEZOMOV_SBODEMO", "SELECT COUNT(*) FROM MovimentiRetail WHERE DataDoc = @p0", giorno));
            Assert.Equal(0, Intero("MINEZO_SBODEMO", "SELECT COUNT(*) FROM Log_RetailFashion WHERE DataDoc = @p0", giorno));

            // il servizio le vede contabilizzate
            Assert.True(ConToken(retail, token, () => retail.IsVenditaContabilizzata(primo)));
            // Posting is also visible through the service for the second receipt and for the
            // return.
            Assert.True(ConToken(retail, token, () => retail.IsVenditaContabilizzata(secondo)));
            Assert.True(ConToken(retail, token, () => retail.IsVenditaContabilizzata(reso)));

            // un secondo giro non scrive niente di nuovo per queste vendite
            Contabilizza();
            // The second run is idempotent for these sales: the day still has exactly one delivery
            // and one return, the rows keep their DocEntry, and stock and movements are unchanged.
            Assert.Equal(1, Intero("SBODEMO", "SELECT COUNT(*) FROM ODLN WHERE DocDate = @p0 AND CardCode = 'NEG02'", giorno));
            Assert.Equal(1, Intero("SBODEMO", "SELECT COUNT(*) FROM ORDN WHERE DocDate = @p0 AND CardCode = 'NEG02'", giorno));
            Assert.Equal(consegna, AggMag(primo, 1));
            Assert.Equal(maglieS - 2, Giacenza4S(100001, 1));
            Assert.Equal(3, Intero("MINEZO_SBODEMO", "SELECT COUNT(*) FROM MagCapMov WHERE Cd_TipDoc = 'VE' AND NumDoc = @p0 AND DataDoc = @p1", consegna.ToString(), giorno));
            // This removes the piece that the return added to size M, so the shop's stock is back
            // where it started.
            Muovi4S("RM", 100001, 2, 1);
        }

        [Fact]
        public void UnaVenditaConLaCardDiUnClienteHaIlSuoDocumentoEGiorniDiversiNonSiUniscono()
        {
            DateTime giorno = GiornoNuovo();
            // Three pieces are loaded for the three single-piece sales, so stock ends where it
            // began.
            Carica4S(100002, 1, 3);
            int anonima = Invia(giorno, 0, ("100002", 1, 1, 69m));
            int altroGiorno = Invia(giorno.AddDays(1), 0, ("100002", 1, 1, 69m));
            // A sale with a card must get a document of its own. The expected customer is C00001
            // instead of the shop's NEG02.
            int cliente = Invia(giorno, 1000001, ("100002", 1, 1, 69m));

            var esito = Contabilizza();

            int docAnonima = AggMag(anonima, 1), docAltroGiorno = AggMag(altroGiorno, 1), docCliente = AggMag(cliente, 1);
            Assert.True(docAnonima > 0 && docAltroGiorno > 0 && docCliente > 0, string.Join("\n", esito.messaggi));
            // A sale on another day never joins the anonymous delivery of the first day, even for
            // the same shop.
            Assert.NotEqual(docAnonima, docAltroGiorno);
            Assert.NotEqual(docAnonima, docCliente);
            Assert.Equal("C00001", Sql("SBODEMO", "SELECT CardCode FROM ODLN WHERE DocEntry = @p0", docCliente));
            Assert.Equal("NEG02", Sql("SBODEMO", "SELECT CardCode FROM ODLN WHERE DocEntry = @p0", docAltroGiorno));
            // anche la consegna della vendita al cliente passa nel 4S
            Assert.Equal("Y", Sql("SBODEMO", "SELECT U_On4S FROM ODLN WHERE DocEntry = @p0", docCliente));
            Assert.Equal(1, Intero("MINEZO_SBODEMO", "SELECT COUNT(*) FROM MagCapMov WHERE Cd_TipDoc = 'VE' AND NumDoc = @p0 AND DataDoc = @p1", docCliente.ToString(), giorno));
        }

        [Fact]
        public void UnaConsegnaCheIl4SRifiutaResta_InSospesoEPassaAlGiroDopoSenzaUnNuovoDocumento()
        {
            DateTime giorno = GiornoNuovo();
            // The test sells one piece more than the shop holds in size 3, so the 4S must refuse
            // the movement.
            int pezzi = Giacenza4S(100002, 3);
            int vendita = Invia(giorno, 0, ("100002", 3, pezzi + 1, 69m));

            var primo = Contabilizza();

            // il documento SAP c'è e la vendita è contabilizzata, ma il 4S non ha i pezzi: errore nel log, righe in attesa
            int consegna = AggMag(vendita, 1);
            Assert.True(consegna > 0, string.Join("\n", primo.messaggi));
            // The SAP delivery is written anyway, while the 4S refusal shows up as an "Errore
            // vendita" message, a logged return value, one untreated queue row and unchanged
            // stock.
            Assert.Contains(primo.messaggi, m => m.StartsWith("Errore vendita"));
            Assert.Equal("-104", Sql("MINEZO_SBODEMO", "SELECT TOP 1 ReturnValue FROM Log_RetailFashion WHERE NumDoc = @p0 AND DataDoc = @p1", consegna.ToString(), giorno));
            Assert.Equal(1, Intero("MINEZOMOV_SBODEMO", "SELECT COUNT(*) FROM MovimentiRetail WHERE NumDoc = @p0 AND ObjType = '15' AND ISNULL(Trattato, 'N') = 'N'", consegna.ToString()));
            Assert.Equal(pezzi, Giacenza4S(100002, 3));

            // arrivati i pezzi, il giro seguente riporta le righe in attesa e non riscrive il documento SAP
            Carica4S(100002, 3, 1);
            var secondo = Contabilizza();
            Assert.Equal(0, Giacenza4S(100002, 3));
            // After the retry the queue rows are removed, a single VE movement exists, the log is
            // cleared, and the day still has one delivery with the same DocEntry.
            Assert.Equal(0, Intero("MINEZOMOV_SBODEMO", "SELECT COUNT(*) FROM MovimentiRetail WHERE NumDoc = @p0 AND ObjType = '15'", consegna.ToString()));
            Assert.Equal(1, Intero("MINEZO_SBODEMO", "SELECT COUNT(*) FROM MagCapMov WHERE Cd_TipDoc = 'VE' AND NumDoc = @p0 AND DataDoc = @p1", consegna.ToString(), giorno));
            Assert.Equal(0, Intero("MINEZO_SBODEMO", "SELECT COUNT(*) FROM Log_RetailFashion WHERE NumDoc = @p0 AND DataDoc = @p1", consegna.ToString(), giorno));
            Assert.Equal(1, Intero("SBODEMO", "SELECT COUNT(*) FROM ODLN WHERE DocDate = @p0", giorno));
            Assert.Equal(consegna, AggMag(vendita, 1));
            // Adding back the original pieces restores the starting stock: 0 + pezzi = pezzi.
            Carica4S(100002, 3, pezzi);
        }

        [Fact]
        public void UnContoVisioneApertoPassaAlMagazzinoContoVisioneDelNegozio()
        {
            // The consignment id is random, so the output line and the movement lookups belong to
            // this test only.
            int idLocale = Nuovo();
            Carica4S(100003, 2, 1);
            ContoVisione cv = new ContoVisione { ID_Locale = idLocale, CodMag = "02", NumCas = 3, NumSco = 9, DatSco = DateTime.Today, Nome = "Mario", Cognome = "Rossi", CardRef = new Card { NumCard = 1000001 } };
            DataSet ds = new DataSet();
            // InsertContoVisione receives a zipped DataSet whose header and row tables must be
            // named TESTATA and RIGHE.
            DataTable t = DataUtils.GetDataTableFromObject(typeof(ContoVisione), cv);
            t.TableName = "TESTATA";
            ds.Tables.Add(t);
            DataTable r = DataUtils.GetDataTableFromObjects(new[] { new RigaContoVisione { ID_Locale = idLocale, ID_Riga = 1, CodMag = "02", ItemCode = "100003", IndTag = 2, Qta = 1, UnitPrice = 40 } });
            r.TableName = "RIGHE";
            ds.Tables.Add(r);
            Assert.Equal(idLocale, ConToken(retail, token, () => retail.InsertContoVisione(idLocale, DataUtils.GetZipFromDS(ds))));

            // il comando del README, dalla cartella del repository
            ProcessStartInfo psi = new ProcessStartInfo("mono", "examples/Contabilizza/bin/Debug/Contabilizza.exe SBODEMO")
                { WorkingDirectory = SqlServerFixture.Radice, UseShellExecute = false, RedirectStandardOutput = true };
            string uscita;
            // Standard output is read to the end before waiting for exit, so a full pipe buffer
            // cannot block the child process.
            using (Process p = Process.Start(psi))
            {
                uscita = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
            }

            // il capo passa nel 4S dal negozio al suo magazzino conto visione (VIS02): la classe del cliente lo scrive solo lì
            Assert.Contains("Conto visione " + idLocale + " contabilizzato", uscita);
            Assert.DoesNotContain("Errore conto visione", uscita);
            Assert.Equal(1, Intero("SBODEMO", "SELECT AGGMAG FROM PELBEVO_CVIS_R WHERE Id_Locale = @p0", idLocale));
            // Size 2 of the item must appear as a positive TF movement into VIS02, numbered with
            // the local id.
            Assert.Equal(1, Intero("MINEZO_SBODEMO", "SELECT Tg2 FROM MagCapMov WHERE Cd_TipDoc = 'TF' AND NumDoc = @p0 AND Cd_MagCap = 'VIS02' AND segno = '+'", idLocale.ToString()));
        }

        [Fact]
        public void UnaListaLogisticaVaNeiRiassortimentiDel4SESiCancella()
        {
            ListeLogisticaDocBL bl = BLManagerTests.Manager().GetBusinessManager<ListeLogisticaDocBL>();
            Assert.Equal("ListeLogisticaDocBLmineZo", bl.GetType().Name);
            bl.SetDatabase(new SqlDatabase(SqlServerFixture.ConnectionString("SBODEMO")));
            // magazzini propri del test: le righe del 4S non si uniscono a quelle di altre liste e non toccano i negozi
            string partenza = "T" + (Nuovo() % 1000000).ToString(), arrivo = "A" + (Nuovo() % 1000000).ToString();
            ListeDoc lista = new ListeDoc { DocCur = "##", CardCode = "F00001", CardName = "Tessuti Lombardi S.p.A.", DalMagaz = partenza, Magaz = arrivo, CampAcqu = "AI26" };
            ListeDoc_Righe riga = new ListeDoc_Righe { ItemCode = "100001", WhsCode = arrivo };
            riga.Taglie.Add(new DocMis_Liste { INDTAG = 1, Quantity = 2 });
            riga.Taglie.Add(new DocMis_Liste { INDTAG = 3, Quantity = 1 });
            lista.Righe.Add(riga);

            // AddLista returns the list's DocEntry, which is the key used for Cd_Lista in
            // RiassortimentiRetail.
            int docEntry = bl.AddLista(lista);

            Assert.True(docEntry > 0);
            // The list gives one row keyed by origin warehouse, with the destination in Cd_MagNeg.
            // INDTAG 1 and 3 land in Tg1 and Tg3, and the campaign lands in Cd_Stagione.
            Assert.Equal(1, Intero("MINEZOMOV_SBODEMO", "SELECT COUNT(*) FROM RiassortimentiRetail WHERE Cd_Lista = @p0 AND Cd_MagCap = @p1", docEntry, partenza));
            Assert.Equal(2, Intero("MINEZOMOV_SBODEMO", "SELECT Tg1 FROM RiassortimentiRetail WHERE Cd_Lista = @p0 AND Cd_MagCap = @p1 AND Cd_MagNeg = @p2 AND Id_BarCode = 100001", docEntry, partenza, arrivo));
            Assert.Equal(1, Intero("MINEZOMOV_SBODEMO", "SELECT Tg3 FROM RiassortimentiRetail WHERE Cd_Lista = @p0 AND Cd_MagCap = @p1", docEntry, partenza));
            Assert.Equal("AI26", Sql("MINEZOMOV_SBODEMO", "SELECT Cd_Stagione FROM RiassortimentiRetail WHERE Cd_Lista = @p0 AND Cd_MagCap = @p1", docEntry, partenza));
            // la lista locale, passata al 4S, è cancellata con le sue righe e taglie
            Assert.Equal(0, Intero("SBODEMO", "SELECT COUNT(*) FROM PELBEVO_LISTA_T WHERE DOCENTRY = @p0", docEntry));
            Assert.Equal(0, Intero("SBODEMO", "SELECT COUNT(*) FROM PELBEVO_LISTA_R WHERE docentry = @p0", docEntry));
            Assert.Equal(0, Intero("SBODEMO", "SELECT COUNT(*) FROM PELBEVO_DOCMIS_LISTE WHERE DOCENTRY = @p0", docEntry));
        }

        [Fact]
        public void UnaListaCheIl4SNonPuoPrendereTornaMenoUnoENonLasciaNiente()
        {
            ListeLogisticaDocBL bl = BLManagerTests.Manager().GetBusinessManager<ListeLogisticaDocBL>();
            bl.SetDatabase(new SqlDatabase(SqlServerFixture.ConnectionString("SBODEMO")));
            string partenza = "T" + (Nuovo() % 1000000).ToString();
            ListeDoc lista = new ListeDoc { CardCode = "F00001", DalMagaz = partenza, Magaz = "02" };
            // il 4S conosce gli articoli solo per codice numerico (un codice che non è della demo)
            ListeDoc_Righe riga = new ListeDoc_Righe { ItemCode = "MAGLIA-X", WhsCode = "02" };
            riga.Taglie.Add(new DocMis_Liste { INDTAG = 2, Quantity = 1 });
            lista.Righe.Add(riga);
            // The whole PELBEVO_LISTA_T table is counted before the call, so the later comparison
            // shows that the failed list left no header behind.
            int prima = Intero("SBODEMO", "SELECT COUNT(*) FROM PELBEVO_LISTA_T");

            // A non-numeric item code makes AddLista return -1, with no 4S rows for the origin and
            // no local header left.
            Assert.Equal(-1, bl.AddLista(lista));
            Assert.Equal(0, Intero("MINEZOMOV_SBODEMO", "SELECT COUNT(*) FROM RiassortimentiRetail WHERE Cd_MagCap = @p0", partenza));
            Assert.Equal(prima, Intero("SBODEMO", "SELECT COUNT(*) FROM PELBEVO_LISTA_T"));
        }
    }
}
