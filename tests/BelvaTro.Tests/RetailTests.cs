/*
 * Integration tests that call the running server's retail, day-closing, promotion, registration
 * and connection services, with the data zipped the way a till sends it. A sale is built as a
 * Vendita object, turned into a DataSet by VenditeBL and zipped by DataUtils. It is then sent
 * through a channel opened on the shared ServerFixture, and each call goes through ConToken with
 * the session token. Results are unzipped and checked, or read straight from the SBODEMO and
 * BELVATRO_COMMON databases with Scalare. Till numbers, local IDs, card numbers and barcodes are
 * random or GUID-based, so reruns do not run into the server's duplicate checks. Some tests change
 * shared settings, such as Card2BP or a new user's ModificaCard, and restore them or use a user of
 * their own.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using BelvaTro.BusinessLayer;
using BelvaTro.BusinessObjects;
using BelvaTro.Common.Data;
using BelvaTro.Services.Beans;
using BelvaTro.Services.Server;
using Xunit;
using static BelvaTro.Tests.ServerFixture;

namespace BelvaTro.Tests
{
    /// <summary>
    /// Le vendite attraverso il server in esecuzione: i dati partono
    /// zippati come li prepara una cassa (VenditeBL, DataUtils).
    /// </summary>
    [Collection("server")]
    public class RetailTests
    {
        /// <summary>
        /// A single Random is shared by every test instance. Random is not thread-safe, so all
        /// access goes through the lock in Nuovo.
        /// </summary>
        private static readonly Random caso = new Random();
        private readonly ServerFixture server;
        private readonly IRetail retail;
        private readonly string token;

        /// <summary>
        /// xUnit creates a new instance for each test, so each test opens its own Retail channel
        /// and logs in with its own token.
        /// </summary>
        public RetailTests(ServerFixture server)
        {
            this.server = server;
            retail = server.Canale<IRetail>("Retail");
            token = server.Entra();
        }

        #region Aiuti

        private static int Nuovo()
        {
            // Returns a value from 100000 to 1999999999, because the upper bound is exclusive.
            // Callers derive the till number as Nuovo() % 90 + 10, which lies between 10 and 99.
            // For example, 123456 % 90 = 66 gives till 76.
            lock (caso) return caso.Next(100000, 2000000000);
        }

        /// <summary>
        /// Una vendita del negozio 02 con una riga per articolo e un pagamento in contanti.
        /// </summary>
        private static Vendita Vendita(int idLocale, int cassa, long numCard, params string[] articoli)
        {
            // The receipt number is the local ID modulo 1000, and the card number 0 is used for
            // sales with no card.
            Vendita v = new Vendita
            {
                ID_Locale = idLocale, NumCas = cassa, CodMag = "02", DatSco = DateTime.Today, OraSco = DateTime.Now,
                NumSco = idLocale % 1000, CardRef = new Card { NumCard = numCard }, CodPag = "CONT", DocCur = "EUR",
                Stato = "C", UID = Guid.NewGuid().ToString(), Nome = "", Cognome = "", CassCode = "C1", CassName = "Cassiere",
                Righe = new List<RigaVendita>(), Pagamenti = new List<Pagamento>()
            };
            // Each article becomes one line numbered from 1 in argument order, with quantity 1 and
            // price 50. The totals are therefore 50 times the line count: two articles give TotSco
            // and TotPag of 100, which the payment check in the first test expects.
            int n = 0;
            foreach (string articolo in articoli)
            {
                n++;
                v.Righe.Add(new RigaVendita
                {
                    ID_Locale = idLocale, ID_Riga = n, CodMag = "02", NumCas = cassa, DatSco = DateTime.Today, ItemCode = articolo,
                    ItemName = articolo, IndTag = 1, TipRiga = TipoRiga.VENDITA, Qta = 1, UnitPrice = 50, NetRiga = 50, ValRiga = 50,
                    PrezzoNetto = "N", DocCur = "EUR", CamDiv = 1
                });
            }
            v.TotPag = 50 * n;
            v.TotSco = 50 * n;
            v.TotQta = n;
            // One cash payment line with ID_Riga 1 always covers the whole amount.
            v.Pagamenti.Add(new Pagamento { ID_Locale = idLocale, ID_Riga = 1, CodPag = "CONT", Importo = 50 * n, NumCas = cassa, CodMag = "02", CamDiv = 1, CodDiv = "EUR" });
            return v;
        }

        private static byte[] Zip(Vendita v)
        {
            // A local VenditeBL builds the DataSet from the sale, and DataUtils zips it into the
            // payload the server's insert methods take.
            return DataUtils.GetZipFromDS(new VenditeBL().GetDSFromVendita(v));
        }

        /// <summary>
        /// The request is a table named VENDITE with a single int column idVendita and one row per
        /// requested ID. The zipped reply is checked for null before it is unzipped into a DataSet.
        /// </summary>
        private DataSet Dettaglio(params int[] ids)
        {
            DataTable richiesta = new DataTable("VENDITE");
            richiesta.Columns.Add("idVendita", typeof(int));
            foreach (int id in ids) richiesta.Rows.Add(id);
            byte[] risposta = ConToken(retail, token, () => retail.GetDettaglioVendite(DataUtils.GetZipFromTable(richiesta)));
            Assert.NotNull(risposta);
            return DataUtils.GetDSFromZipBytes(risposta);
        }

        private static object Scalare(string database, string sql, params object[] parametri)
        {
            using (SqlConnection cn = new SqlConnection(SqlServerFixture.ConnectionString(database)))
            {
                cn.Open();
                SqlCommand cmd = new SqlCommand(sql, cn);
                for (int i = 0; i < parametri.Length; i++) cmd.Parameters.AddWithValue("@p" + i, parametri[i]);
                return cmd.ExecuteScalar();
            }
        }

        /// <summary>
        /// Builds a one-row table whose column types come from the runtime type of each value, so
        /// an int stays an int. Every value must be non-null, because GetType is called on it.
        /// </summary>
        private static byte[] Tabella(string nome, params (string colonna, object valore)[] valori)
        {
            DataTable dt = new DataTable(nome);
            foreach (var v in valori) dt.Columns.Add(v.colonna, v.valore.GetType());
            dt.Rows.Add(valori.Select(v => v.valore).ToArray());
            return DataUtils.GetZipFromTable(dt);
        }

        #endregion

        [Fact]
        public void ScontriniEFatturaSiRileggonoConGetDettaglioVendite()
        {
            // Random till and local IDs keep each run's sales apart. As the next test shows,
            // resending the same store, till and local ID returns the sale that already exists.
            int cassa = Nuovo() % 90 + 10, idLocale = Nuovo();
            int scontrino = ConToken(retail, token, () => retail.InsertScontrino(idLocale, Zip(Vendita(idLocale, cassa, 0, "100003", "100004"))));
            Vendita conCard = Vendita(idLocale + 1, cassa, 1000001, "100003");
            int scontrinoCard = ConToken(retail, token, () => retail.InsertScontrino(idLocale + 1, Zip(conCard)));
            Vendita fattura = Vendita(idLocale + 2, cassa, 0, "100004");
            // The invoice number is the local ID modulo 100000. For example, 123456789 gives
            // 56789. The PELBEVO_VEN_F check below looks it up in that table's ID_LOCALE column
            // with tipo F.
            fattura.NumFat = idLocale % 100000;
            int idFattura = ConToken(retail, token, () => retail.InsertFattura(idLocale + 2, Zip(fattura)));
            Assert.True(scontrino > 0 && scontrinoCard > 0 && idFattura > 0);

            DataSet ds = Dettaglio(scontrino, scontrinoCard, idFattura);
            DataTable t = ds.Tables["PELBEVO_VEN_T"], r = ds.Tables["PELBEVO_VEN_R"], p = ds.Tables["PELBEVO_VEN_P"];
            // The header rows must come back in the same order as the requested IDs.
            Assert.Equal(new[] { idLocale, idLocale + 1, idLocale + 2 }, t.AsEnumerable().Select(x => (int)x["ID_LOCALE"]).ToArray());
            Assert.Equal(1000001L, (long)t.Select("ID = " + scontrinoCard)[0]["NUMCARD"]);
            Assert.Equal(2, r.Select("ID_TESTATA = " + scontrino).Length);
            // Every line is a sale line, and AGGMAG is -1 because no line has been posted to a SAP
            // document yet.
            Assert.All(r.AsEnumerable(), x => { Assert.Equal("V", x["TipRiga"]); Assert.Equal(-1, (int)x["AGGMAG"]); });
            // 100 is the two lines of 50 each in the first receipt.
            Assert.Equal(100m, (decimal)p.Select("ID_Testata = " + scontrino)[0]["IMPORTO"]);
            Assert.Equal(1, Convert.ToInt32(Scalare("SBODEMO", "SELECT COUNT(*) FROM PELBEVO_VEN_F WHERE codmag = '02' AND NUMCAS = @p0 AND ID_LOCALE = @p1 AND tipo = 'F'", cassa, fattura.NumFat)));
            // la card 1000001 ha la fidelity attiva: la sua vendita le dà i punti (FidelityBL)
            Assert.Equal(50m, Convert.ToDecimal(Scalare("SBODEMO", "SELECT SUM(Punti) FROM PELBEVO_FIDELITY_MOV WHERE NumCard = 1000001 AND idScontrino = @p0 AND TipoMov = 'E'", scontrinoCard)));

            // la stessa vendita letta come magazzino intercompany (negozio, ID locale, cassa)
            Scalare("BELVATRO_COMMON", "IF NOT EXISTS (SELECT 1 FROM SYS_WHSINTERCOMP WHERE DBSAP = 'SBODEMO' AND WhsCode = '02') INSERT INTO SYS_WHSINTERCOMP (DBSAP, WhsCode, Descrizione) VALUES ('SBODEMO', '02', 'Negozio 02')");
            // MIN(id) picks one deterministic row even if several rows for store 02 exist from
            // earlier runs.
            int idIc = Convert.ToInt32(Scalare("BELVATRO_COMMON", "SELECT MIN(id) FROM SYS_WHSINTERCOMP WHERE DBSAP = 'SBODEMO' AND WhsCode = '02'"));
            // The intercompany read takes the intercompany warehouse ID, the local ID and the
            // till. Here it targets the card sale, which has one line.
            DataSet ic = DataUtils.GetDSFromZipBytes(ConToken(retail, token, () => retail.GetVenditaIC(idIc, idLocale + 1, cassa)));
            Assert.Equal(scontrinoCard, (int)ic.Tables["PELBEVO_VEN_T"].Rows[0]["ID"]);
            Assert.Single(ic.Tables["PELBEVO_VEN_R"].Rows);
            // la vendita del negozio R01 dell'altra azienda del gruppo (SBODEMO2)
            int idR01 = Convert.ToInt32(Scalare("BELVATRO_COMMON", "SELECT id FROM SYS_WHSINTERCOMP WHERE DBSAP = 'SBODEMO2' AND WhsCode = 'R01'"));
            DataSet r01 = DataUtils.GetDSFromZipBytes(ConToken(retail, token, () => retail.GetVenditaIC(idR01, 1, 1)));
            Assert.Equal("R01", r01.Tables["PELBEVO_VEN_T"].Rows[0]["CodMag"]);
            Assert.Equal("100001", r01.Tables["PELBEVO_VEN_R"].Rows[0]["ItemCode"]);
        }

        [Fact]
        public void LaStessaVenditaInviataDueVolteSiRegistraUnaVolta()
        {
            int cassa = Nuovo() % 90 + 10, idLocale = Nuovo();
            // The exact same zipped bytes are sent three times, the last time through
            // InsertBolletta. All three calls must return the first ID, and only one header row
            // may exist for that store, till and local ID.
            byte[] dati = Zip(Vendita(idLocale, cassa, 0, "100003"));
            int primo = ConToken(retail, token, () => retail.InsertScontrino(idLocale, dati));
            Assert.Equal(primo, ConToken(retail, token, () => retail.InsertScontrino(idLocale, dati)));
            Assert.Equal(primo, ConToken(retail, token, () => retail.InsertBolletta(idLocale, dati)));
            Assert.Equal(1, Convert.ToInt32(Scalare("SBODEMO", "SELECT COUNT(*) FROM PELBEVO_VEN_T WHERE CodMag = '02' AND NUMCAS = @p0 AND ID_LOCALE = @p1", cassa, idLocale)));
            Assert.Single(Dettaglio(primo).Tables["PELBEVO_VEN_R"].Rows);
            // la stessa numerazione su un'altra cassa è un'altra vendita
            Assert.NotEqual(primo, ConToken(retail, token, () => retail.InsertScontrino(idLocale, Zip(Vendita(idLocale, cassa + 1, 0, "100003")))));
        }

        [Fact]
        public void ModificaVenditaEStatoPagamento()
        {
            int cassa = Nuovo() % 90 + 10, idLocale = Nuovo();
            int id = ConToken(retail, token, () => retail.InsertScontrino(idLocale, Zip(Vendita(idLocale, cassa, 0, "100003"))));

            // The change set has three tables, TESTATA, RIGHE and PAGAMENTI, with only the columns
            // the update reads. Column names and types are given explicitly because the server
            // reads the values by name.
            DataSet modifica = new DataSet();
            DataTable t = modifica.Tables.Add("TESTATA");
            foreach (var c in new[] { ("ID", typeof(int)), ("NumFat", typeof(int)), ("NUMNCRE", typeof(int)), ("NumSco", typeof(int)), ("CodPag", typeof(string)),
                ("SERFAT", typeof(int)), ("SERFATNAME", typeof(string)), ("NUMCASFATT", typeof(int)), ("ID_STORNATO", typeof(int)), ("NumCard", typeof(long)),
                ("Nome", typeof(string)), ("Cognome", typeof(string)), ("ZNumSco", typeof(int)), ("RtType", typeof(string)), ("MatricolaRt", typeof(string)), ("SignatureCode", typeof(string)) })
                t.Columns.Add(c.Item1, c.Item2);
            // The header switches to BANC and stores receipt 777, card 1000001, a Z receipt number
            // and the RT serial number, all keyed by the sale ID.
            t.Rows.Add(id, 0, 0, 777, "BANC", 0, "", 0, 0, 1000001L, "", "", 12, "V", "RT-0001", "");
            DataTable r = modifica.Tables.Add("RIGHE");
            foreach (var c in new[] { ("ID", typeof(int)), ("ID_RIGA", typeof(int)), ("RIMBORSATO", typeof(string)), ("UID_RIMBORSO", typeof(string)), ("ID_LOCALE", typeof(int)),
                ("NUMCAS", typeof(decimal)), ("CODMAG", typeof(string)), ("IDSOSPESO", typeof(int)), ("REPARTO", typeof(int)) })
                r.Columns.Add(c.Item1, c.Item2);
            r.Rows.Add(id, 1, "", "", idLocale, (decimal)cassa, "02", 0, 4);
            DataTable p = modifica.Tables.Add("PAGAMENTI");
            foreach (var c in new[] { ("CODPAG", typeof(string)), ("ID_RIGA", typeof(int)), ("IMPORTO", typeof(decimal)), ("ID_LOCALE", typeof(int)), ("NUMCAS", typeof(int)),
                ("NUMSCO", typeof(int)), ("CAMDIV", typeof(decimal)), ("CODMAG", typeof(string)) })
                p.Columns.Add(c.Item1, c.Item2);
            // The two payments, 30 BANC and 20 CONT, add up to the 50 of the single-line sale.
            p.Rows.Add("BANC", 1, 30m, idLocale, cassa, 777, 1m, "02");
            p.Rows.Add("CONT", 2, 20m, idLocale, cassa, 777, 1m, "02");
            BoolServiceResult esito = ConToken(retail, token, () => retail.UpdateVendita(DataUtils.GetZipFromDS(modifica)));
            Assert.True(esito.Result);

            DataSet ds = Dettaglio(id);
            DataRow testa = ds.Tables["PELBEVO_VEN_T"].Rows[0];
            Assert.Equal("BANC", testa["CODPAG"]);
            Assert.Equal(777, (int)testa["NUMSCO"]);
            Assert.Equal("RT-0001", testa["MatricolaRt"]);
            Assert.Equal(1000001L, (long)testa["NUMCARD"]);
            Assert.Equal(4, (int)ds.Tables["PELBEVO_VEN_R"].Rows[0]["REPARTO"]);
            // Only the two new payments remain, in order, so the original 50 cash payment was
            // replaced rather than added to.
            Assert.Equal(new[] { 30m, 20m }, ds.Tables["PELBEVO_VEN_P"].AsEnumerable().Select(x => (decimal)x["IMPORTO"]).ToArray());

            DataSet pagamento = new DataSet();
            DataTable pt = pagamento.Tables.Add("PELBEVO_VENPAG_T");
            foreach (var c in new[] { ("ID_LOCALE", typeof(int)), ("CODMAG", typeof(string)), ("NUMCAS", typeof(int)), ("DATPAG", typeof(DateTime)), ("CODPAG", typeof(string)),
                ("TIPOPAG", typeof(string)), ("TOTPAG", typeof(decimal)), ("Stato", typeof(string)), ("INVIATO", typeof(long)) })
                pt.Columns.Add(c.Item1, c.Item2);
            // The payment header starts in state S. It is sent again with state P, and the same
            // key of local ID, store and till is used both times.
            pt.Rows.Add(idLocale, "02", cassa, DateTime.Today, "BANC", "B", 50m, "S", 1L);
            DataTable pp = pagamento.Tables.Add("PELBEVO_VENPAG_P");
            foreach (var c in new[] { ("ID_LOCALE", typeof(int)), ("CODMAG", typeof(string)), ("NUMCAS", typeof(int)), ("CODPAG", typeof(string)), ("IMPORTO", typeof(decimal)) })
                pp.Columns.Add(c.Item1, c.Item2);
            pp.Rows.Add(idLocale, "02", cassa, "BANC", 50m);
            Assert.True(ConToken(retail, token, () => retail.CambiaStatoPagamento(DataUtils.GetZipFromDS(pagamento))).Result);
            pt.Rows[0]["Stato"] = "P";
            Assert.True(ConToken(retail, token, () => retail.CambiaStatoPagamento(DataUtils.GetZipFromDS(pagamento))).Result);
            Assert.Equal("P", Scalare("SBODEMO", "SELECT Stato FROM PELBEVO_VENPAG_T WHERE ID_LOCALE = @p0 AND CODMAG = '02' AND NUMCAS = @p1", idLocale, cassa));
            // After the second send there is still one detail row, so a resend replaces the
            // details instead of appending them.
            Assert.Equal(1, Convert.ToInt32(Scalare("SBODEMO", "SELECT COUNT(*) FROM PELBEVO_VENPAG_P WHERE ID_LOCALE = @p0 AND CODMAG = '02' AND NUMCAS = @p1", idLocale, cassa)));
        }

        [Fact]
        public void StatoDiContabilizzazioneDellaVendita()
        {
            int cassa = Nuovo() % 90 + 10, idLocale = Nuovo();
            int id = ConToken(retail, token, () => retail.InsertScontrino(idLocale, Zip(Vendita(idLocale, cassa, 0, "100003", "100004"))));
            // A new sale counts as posted by neither check: its lines have no SAP document and its
            // day is not closed.
            Assert.False(ConToken(retail, token, () => retail.IsVenditaContabilizzata(id)));
            Assert.False(ConToken(retail, token, () => retail.IsVenditaContabilizzataCorrisp(id)));

            // una sola riga riversata in un documento SAP basta
            Scalare("SBODEMO", "UPDATE PELBEVO_VEN_R SET AGGMAG = 4711 WHERE ID_TESTATA = @p0 AND ID_Riga = 2", id);
            // AGGMAG holding a document number on one line, in place of -1, is enough for the sale
            // to count as posted.
            Assert.True(ConToken(retail, token, () => retail.IsVenditaContabilizzata(id)));

            // corrispettivi: la chiusura della giornata di quella cassa, finché non è inviata, non conta
            RetailDay giornata = new RetailDay { CODMAG = "02", NUMCAS = cassa, UID = Guid.NewGuid().ToString(), CASSCODE = "C1", CASSNAME = "Cassiere" };
            IChiusuraGiornata servizio = server.Canale<IChiusuraGiornata>("ChiusuraGiornata");
            // The returned value is the ID_LOCALE of the new PELBEVO_RETAIL_DAY row, which the
            // update below uses to mark the day as sent.
            long chiusura = ConToken(servizio, token, () => servizio.ChiudiGiornata(1, ZipGiornata(giornata)));
            Assert.False(ConToken(retail, token, () => retail.IsVenditaContabilizzataCorrisp(id)));
            Scalare("SBODEMO", "UPDATE PELBEVO_RETAIL_DAY SET INVIATO = 1 WHERE ID_LOCALE = @p0", chiusura);
            Assert.True(ConToken(retail, token, () => retail.IsVenditaContabilizzataCorrisp(id)));
        }

        /// <summary>
        /// Zips a day closing. The header comes from the single RetailDay object, and the detail
        /// table is added only when details are passed. The tables are renamed to
        /// PELBEVO_RETAIL_DAY and PELBEVO_RETAIL_DAY_DETAIL.
        /// </summary>
        private static byte[] ZipGiornata(RetailDay giornata, params RetailDay_Detail[] dettagli)
        {
            DataSet ds = new DataSet();
            DataTable t = DataUtils.GetDataTableFromObject(typeof(RetailDay), giornata);
            t.TableName = "PELBEVO_RETAIL_DAY";
            ds.Tables.Add(t);
            if (dettagli.Length > 0)
            {
                DataTable d = DataUtils.GetDataTableFromObjects(dettagli);
                d.TableName = "PELBEVO_RETAIL_DAY_DETAIL";
                ds.Tables.Add(d);
            }
            return DataUtils.GetZipFromDS(ds);
        }

        [Fact]
        public void ChiusuraDellaGiornata()
        {
            IChiusuraGiornata chiusura = server.Canale<IChiusuraGiornata>("ChiusuraGiornata");
            int cassa = Nuovo() % 90 + 10;
            RetailDay giornata = new RetailDay { CODMAG = "02", NUMCAS = cassa, UID = Guid.NewGuid().ToString(), CASSCODE = "C1", CASSNAME = "Cassiere", PERSONE = 12 };
            // The detail row shares the day's UID, which ties the VAT breakdown to this closing.
            byte[] dati = ZipGiornata(giornata, new RetailDay_Detail { UID = giornata.UID, REPARTO = 1, CODIVA = "IVA22", PERCIVA = 22, IMPONIBILE = 100, IMPOSTA = 22, TIPODOC = "S" });
            long id = ConToken(chiusura, token, () => chiusura.ChiudiGiornata(5, dati));
            Assert.True(id > 0);
            Assert.Equal(cassa, Convert.ToInt32(Scalare("SBODEMO", "SELECT NUMCAS FROM PELBEVO_RETAIL_DAY WHERE ID_LOCALE = @p0", id)));
            // The detail's UID column is compared as a Guid, so the string UID is converted before
            // it is bound.
            Assert.Equal(100m, Convert.ToDecimal(Scalare("SBODEMO", "SELECT IMPONIBILE FROM PELBEVO_RETAIL_DAY_DETAIL WHERE UID = @p0", new Guid(giornata.UID))));
            // inviata di nuovo, la stessa chiusura non si registra due volte
            Assert.Equal(id, ConToken(chiusura, token, () => chiusura.ChiudiGiornata(5, dati)));
        }

        [Fact]
        public void AccontoSuUnSospesoSiLeggeESiChiudeUnaVolta()
        {
            int cassa = Nuovo() % 90 + 10, idLocale = Nuovo();
            Vendita v = Vendita(idLocale, cassa, 0, "100003", "ACCONTO");
            // The second line becomes a voucher-type line tied to suspended sale 55, and this line
            // is the down payment that the key below points at.
            v.Righe[1].TipRiga = TipoRiga.BUONO;
            v.Righe[1].IdLocaleSospeso = 55;
            ConToken(retail, token, () => retail.InsertScontrino(idLocale, Zip(v)));
            // The down payment is found by local ID, line number 2, store and till. The closing
            // request carries the same key plus a UID.
            byte[] chiave = Tabella("ACCONTO", ("idLocale", idLocale), ("idRiga", 2), ("whscode", "02"), ("cassa", cassa));
            DataTable riga = DataUtils.GetDataTableFromZipBytes(ConToken(retail, token, () => retail.GetAcconto(chiave)));
            Assert.Equal("ACCONTO", riga.Rows[0]["ItemCode"]);
            Assert.Equal(55, (int)riga.Rows[0]["IdLocaleSospeso"]);

            string uid = Guid.NewGuid().ToString();
            byte[] chiusura = Tabella("ACCONTO", ("idLocale", idLocale), ("idRiga", 2), ("whscode", "02"), ("cassa", cassa), ("uid", uid));
            Assert.True(ConToken(retail, token, () => retail.ChiudiAcconto(chiusura)));
            // Once closed, the down payment can no longer be read, and a second close returns
            // false.
            Assert.Null(ConToken(retail, token, () => retail.GetAcconto(chiave)));
            Assert.False(ConToken(retail, token, () => retail.ChiudiAcconto(chiusura)));
            Assert.Equal("Y", Dettaglio(ConToken(retail, token, () => retail.InsertScontrino(idLocale, Zip(v)))).Tables["PELBEVO_VEN_R"].Select("ID_Riga = 2")[0]["Rimborsato"]);
        }

        [Fact]
        public void ContoVisioneSiApreESiChiude()
        {
            int idLocale = Nuovo();
            // The till is fixed at 3 here. Only the random local ID keeps runs apart.
            ContoVisione cv = new ContoVisione { ID_Locale = idLocale, CodMag = "02", NumCas = 3, NumSco = 9, DatSco = DateTime.Today, Nome = "Mario", Cognome = "Rossi", CardRef = new Card { NumCard = 1000001 } };
            DataSet ds = new DataSet();
            DataTable t = DataUtils.GetDataTableFromObject(typeof(ContoVisione), cv);
            t.TableName = "TESTATA";
            ds.Tables.Add(t);
            DataTable r = DataUtils.GetDataTableFromObjects(new[] {
                new RigaContoVisione { ID_Locale = idLocale, ID_Riga = 1, CodMag = "02", ItemCode = "100003", IndTag = 2, Qta = 1, UnitPrice = 40 },
                new RigaContoVisione { ID_Locale = idLocale, ID_Riga = 2, CodMag = "02", ItemCode = "100004", IndTag = 1, Qta = 1, UnitPrice = 80 } });
            r.TableName = "RIGHE";
            ds.Tables.Add(r);
            Assert.Equal(idLocale, ConToken(retail, token, () => retail.InsertContoVisione(idLocale, DataUtils.GetZipFromDS(ds))));
            // Both lines are stored as open (A) with AGGMAG -1.
            Assert.Equal(2, Convert.ToInt32(Scalare("SBODEMO", "SELECT COUNT(*) FROM PELBEVO_CVIS_R WHERE Id_Locale = @p0 AND CODMAG = '02' AND STATO = 'A' AND AGGMAG = -1", idLocale)));

            DataSet chiusura = new DataSet();
            // A DataTable can belong to only one DataSet, so the header is copied before it is
            // added to the closing set.
            DataTable tc = t.Copy();
            chiusura.Tables.Add(tc);
            // CloseContoVisione returns nothing, so the lambda returns 0 to give ConToken a value.
            ConToken(retail, token, () => { retail.CloseContoVisione(idLocale, DataUtils.GetZipFromDS(chiusura)); return 0; });
            Assert.Equal(2, Convert.ToInt32(Scalare("SBODEMO", "SELECT COUNT(*) FROM PELBEVO_CVIS_R WHERE Id_Locale = @p0 AND STATO = 'C'", idLocale)));
            // Closing the same one again must fail with a server error whose text includes not
            // found or already closed.
            Assert.Contains("non trovato o già chiuso", Errore(() => ConToken(retail, token, () => { retail.CloseContoVisione(idLocale, DataUtils.GetZipFromDS(chiusura)); return 0; })));
        }

        [Fact]
        public void BuoniPromo()
        {
            IPromozioni promozioni = server.Canale<IPromozioni>("Promozioni");
            // PROMO02-0001 is a demo voucher that must already exist with amount 10, store 02 and
            // promotion BUONI02.
            DataTable demo = DataUtils.GetDataTableFromZipBytes(ConToken(promozioni, token, () => promozioni.GetBuonoByBarcode(Tabella("BUONO", ("BarCode", "PROMO02-0001")))));
            Assert.Equal(10m, (decimal)demo.Rows[0]["Importo"]);
            Assert.Equal("02", demo.Rows[0]["Mag_Emissione"]);
            Assert.Equal("BUONI02", demo.Rows[0]["CodPromo"]);

            string barcode = "PRM" + Nuovo();
            BuonoPromozione buono = new BuonoPromozione { BarCode = barcode, Importo = 15, DataEmissione = DateTime.Today, Mag_Emissione = "02", UtilizzabileDa = DateTime.Today,
                UtilizzabileA = DateTime.Today.AddMonths(1), Stato = "A", CodPromo = "BUONI02", ValMinimoScontrApplicazione = 60, ApplicaSoloSuArtNonPromo = true };
            byte[] datiBuono = DataUtils.GetZipFromTable(DataUtils.GetDataTableFromObject(typeof(BuonoPromozione), buono));
            // 321 is stored as the issuing local ID. Sending the same voucher again returns the
            // same ID, so it is not inserted twice.
            int id = ConToken(retail, token, () => retail.InsertBuonoPromo(321, datiBuono));
            Assert.Equal(id, ConToken(retail, token, () => retail.InsertBuonoPromo(321, datiBuono)));
            DataTable letto = DataUtils.GetDataTableFromZipBytes(ConToken(promozioni, token, () => promozioni.GetBuonoByBarcode(Tabella("BUONO", ("BarCode", barcode)))));
            Assert.Equal(id, (int)letto.Rows[0]["ID"]);
            Assert.Equal(321, (int)letto.Rows[0]["Id_locale_Emissione"]);
            Assert.True((bool)letto.Rows[0]["ApplicaSoloSuArtNonPromo"]);

            // Two quotas, 5 and 10, are attached to the new voucher. They come back in that order
            // as the usable quotas, in a table named BUONI_PROMO.
            DataTable quote = DataUtils.GetDataTableFromObjects(new[] {
                new BuonoPromozioneDetail { ID_T = id, Importo = 5, Id_locale_Emissione = 321, ValMinimoScontrApplicazione = 20, ApplicaSoloSuArtNonPromo = "N" },
                new BuonoPromozioneDetail { ID_T = id, Importo = 10, Id_locale_Emissione = 321, ValMinimoScontrApplicazione = 40, ApplicaSoloSuArtNonPromo = "Y" } });
            quote.TableName = "BUONI_PROMO";
            Assert.True(ConToken(retail, token, () => retail.InsertBuonoPromoDetail(321, id, DataUtils.GetZipFromTable(quote))));
            DataTable utilizzabili = DataUtils.GetDataTableFromZipBytes(ConToken(promozioni, token, () => promozioni.GetBuoniUtilizzabiliByID(Tabella("BUONI", ("ID_T", id)))));
            Assert.Equal("BUONI_PROMO", utilizzabili.TableName);
            Assert.Equal(new[] { 5m, 10m }, utilizzabili.AsEnumerable().Select(x => (decimal)x["Importo"]).ToArray());

            // un buono usato non ha più quote utilizzabili
            Scalare("SBODEMO", "UPDATE PELBEVO_PROMO_BUONI SET Stato = 'U' WHERE ID = @p0", id);
            Assert.Empty(DataUtils.GetDataTableFromZipBytes(ConToken(promozioni, token, () => promozioni.GetBuoniUtilizzabiliByID(Tabella("BUONI", ("ID_T", id))))).Rows);
        }

        #region Card

        /// <summary>
        /// Una card nuova del negozio whs con la forma di PELBEVO_CARD (quella che la cassa riceve).
        /// </summary>
        private DataSet NuovaCard(long numCard, string whs)
        {
            // The demo card of customer C00001 gives the exact column set that PELBEVO_CARD has.
            DataTable card = DataUtils.GetDataTableFromZipBytes(ConToken(retail, token, () => retail.GetCardByCardCode("C00001")));
            DataRow r = card.Rows[0];
            // Identity fields are replaced or blanked, and the surname includes the card number so
            // each test card is easy to find. CardID is nulled only when the column exists. An
            // empty SYS_CLIENTI_FIDELITY table with its schema goes along with the card.
            r["numCard"] = numCard;
            r["CardCode"] = "";
            r["nome"] = "Luca";
            r["cognome"] = "Bianchi" + numCard;
            r["CoFi"] = "";
            r["email"] = "";
            r["WhsCode"] = whs;
            r["FidelityAttiva"] = "N";
            if (card.Columns.Contains("CardID")) r["CardID"] = DBNull.Value;
            card.TableName = "PELBEVO_CARD";
            DataSet ds = new DataSet();
            ds.Tables.Add(card);
            DataTable fidelity = new DataTable("SYS_CLIENTI_FIDELITY");
            fidelity.Columns.Add("NumCard", typeof(long));
            fidelity.Columns.Add("CodFidelity", typeof(string));
            fidelity.Columns.Add("Attivo", typeof(string));
            ds.Tables.Add(fidelity);
            return ds;
        }

        /// <summary>
        /// Card2BP is a per-company switch in the common database. When it is Y, a new card also
        /// creates a SAP business partner, as the second half of the next test shows.
        /// </summary>
        private static void Card2BP(string valore)
        {
            Scalare("BELVATRO_COMMON", "UPDATE PELBEVO_SYNC_AZIENDA SET Card2BP = @p0 WHERE Azienda = 'SBODEMO'", valore);
        }

        [Fact]
        public void CardCreataEModificataNeiDueModiDiCard2BP()
        {
            // Card numbers fall in 5000000 to 5999999. For example, Nuovo() = 1234567 gives
            // 5234567.
            long numCard = 5000000 + Nuovo() % 1000000;
            DataTable info = DataUtils.GetDataTableFromZipBytes(ConToken(retail, token, () => retail.InsertCardExt(DataUtils.GetZipFromDS(NuovaCard(numCard, "02")))));
            // OldResult 1 means the insert succeeded.
            Assert.Equal(1, (int)info.Rows[0]["OldResult"]);
            Assert.Equal("Bianchi" + numCard, Scalare("SBODEMO", "SELECT cognome FROM PELBEVO_CARD WHERE numCard = @p0", numCard));

            DataSet modifica = NuovaCard(numCard, "02");
            modifica.Tables["PELBEVO_CARD"].Rows[0]["nome"] = "Luigi";
            ConToken(retail, token, () => { retail.UpdateCard(numCard, DataUtils.GetZipFromDS(modifica)); return 0; });
            Assert.Equal("Luigi", Scalare("SBODEMO", "SELECT nome FROM PELBEVO_CARD WHERE numCard = @p0", numCard));

            // The switch is global, so the finally block puts it back to N even when an assert
            // fails.
            Card2BP("Y");
            try
            {
                long numBp = numCard + 1;
                info = DataUtils.GetDataTableFromZipBytes(ConToken(retail, token, () => retail.InsertCardExt(DataUtils.GetZipFromDS(NuovaCard(numBp, "02")))));
                Assert.Equal(1, (int)info.Rows[0]["OldResult"]);
                string cardCode = (string)info.Rows[0]["CardCode"];
                Assert.False(string.IsNullOrEmpty(cardCode));
                Assert.Contains("Bianchi" + numBp, Convert.ToString(Scalare("SBODEMO", "SELECT CardName FROM OCRD WHERE CardCode = @p0", cardCode)));

                DataSet bp = NuovaCard(numBp, "02");
                bp.Tables["PELBEVO_CARD"].Rows[0]["CardCode"] = cardCode;
                bp.Tables["PELBEVO_CARD"].Rows[0]["cognome"] = "Verdi";
                bp.Tables["PELBEVO_CARD"].Rows[0]["via"] = "Via Dante";
                ConToken(retail, token, () => { retail.UpdateCard(numBp, DataUtils.GetZipFromDS(bp)); return 0; });
                Assert.Contains("Verdi", Convert.ToString(Scalare("SBODEMO", "SELECT CardName FROM OCRD WHERE CardCode = @p0", cardCode)));
                // senza indirizzo di consegna, la riga di spedizione della card prende la nuova residenza
                Assert.Equal("Via Dante", Scalare("SBODEMO", "SELECT Street FROM CRD1 WHERE CardCode = @p0 AND Address = @p1", cardCode, numBp.ToString().PadLeft(6, '0')));
            }
            finally
            {
                Card2BP("N");
            }
        }

        [Fact]
        public void ConModificaCardNUnNegozioNonCambiaLaCardDiUnAltro()
        {
            string utente = "cassa-" + Guid.NewGuid().ToString("N").Substring(0, 8);
            IRegistration registration = server.Canale<IRegistration>("Registration");
            // A new till user is registered on store 02, and ModificaCard N is set only for that
            // user's SOA_ID. The default token keeps its own settings.
            int soaid = ConToken(registration, token, () => registration.RegisterUser(utente, "pwd-cassa", "SBODEMO", "02", "BelvaTro"));
            Scalare("BELVATRO_COMMON", "UPDATE PELBEVO_SYNC_T SET ModificaCard = 'N' WHERE SOA_ID = @p0", soaid);
            string altro = server.Entra(soaid, "pwd-cassa");

            long numCard = 5000000 + Nuovo() % 1000000;
            ConToken(retail, token, () => retail.InsertCardExt(DataUtils.GetZipFromDS(NuovaCard(numCard, "01"))));
            DataSet modifica = NuovaCard(numCard, "01");
            modifica.Tables["PELBEVO_CARD"].Rows[0]["nome"] = "Vietato";
            // Changing a card of store 01 is refused explicitly by UpdateCardExtended. UpdateCard
            // reports nothing, but the name stays Luca.
            Assert.False(ConToken(retail, altro, () => retail.UpdateCardExtended(numCard, DataUtils.GetZipFromDS(modifica))));
            ConToken(retail, altro, () => { retail.UpdateCard(numCard, DataUtils.GetZipFromDS(modifica)); return 0; });
            Assert.Equal("Luca", Scalare("SBODEMO", "SELECT nome FROM PELBEVO_CARD WHERE numCard = @p0", numCard));

            // la card del proprio negozio si cambia; il client di default (ModificaCard 'Y') cambia anche le altre
            DataSet propria = NuovaCard(numCard + 1, "02");
            ConToken(retail, token, () => retail.InsertCardExt(DataUtils.GetZipFromDS(propria)));
            propria.Tables["PELBEVO_CARD"].Rows[0]["nome"] = "Permesso";
            // The restricted user can still change a card of its own store 02, and the default
            // client can change the store 01 card.
            ConToken(retail, altro, () => { retail.UpdateCard(numCard + 1, DataUtils.GetZipFromDS(propria)); return 0; });
            Assert.Equal("Permesso", Scalare("SBODEMO", "SELECT nome FROM PELBEVO_CARD WHERE numCard = @p0", numCard + 1));
            ConToken(retail, token, () => { retail.UpdateCard(numCard, DataUtils.GetZipFromDS(modifica)); return 0; });
            Assert.Equal("Vietato", Scalare("SBODEMO", "SELECT nome FROM PELBEVO_CARD WHERE numCard = @p0", numCard));
        }

        [Fact]
        public void PassaggioInNegozioEScontoCompleanno()
        {
            long numCard = 5000000 + Nuovo() % 1000000;
            ConToken(retail, token, () => retail.InsertCardExt(DataUtils.GetZipFromDS(NuovaCard(numCard, "02"))));
            Assert.True(ConToken(retail, token, () => retail.InsertPassaggioNegozio(numCard, "03")));
            // Registering the same store visit twice still leaves a single row.
            Assert.True(ConToken(retail, token, () => retail.InsertPassaggioNegozio(numCard, "03")));
            Assert.Equal(1, Convert.ToInt32(Scalare("SBODEMO", "SELECT COUNT(*) FROM SYS_CLIENTI_NEGOZI WHERE NumCard = @p0 AND CodMag = '03'", numCard)));

            Assert.False(ConToken(retail, token, () => retail.IsScontoCompleannoApplicato(numCard)));
            // The birthday promotion is inserted only if it is missing, so reruns reuse it.
            Scalare("SBODEMO", "IF NOT EXISTS (SELECT 1 FROM PROMOZIONE WHERE Codice = 'COMPL-TEST') INSERT INTO PROMOZIONE (Codice, Descrizione, TipoPromo, Attiva) VALUES ('COMPL-TEST', 'Compleanno', 'COMPLEANNO', 'Y')");
            int idLocale = Nuovo();
            Vendita v = Vendita(idLocale, 7, numCard, "100003");
            // A line sold under a promotion of type COMPLEANNO to this card is what makes the
            // birthday discount count as applied.
            v.Righe[0].CodPromo = "COMPL-TEST";
            ConToken(retail, token, () => retail.InsertScontrino(idLocale, Zip(v)));
            Assert.True(ConToken(retail, token, () => retail.IsScontoCompleannoApplicato(numCard)));
        }

        #endregion

        [Fact]
        public void CambioCodiceNegozio()
        {
            string utente = "cassa-" + Guid.NewGuid().ToString("N").Substring(0, 8);
            IRegistration registration = server.Canale<IRegistration>("Registration");
            // A dedicated user is registered so that the store change below does not affect the
            // store of the shared token.
            int soaid = ConToken(registration, token, () => registration.RegisterUser(utente, "pwd-cassa", "SBODEMO", "02", "BelvaTro"));
            string altro = server.Entra(soaid, "pwd-cassa");
            // WhsChangeCode returns the previous store code. The user's configuration then reports
            // the new one.
            Assert.Equal("02", ConToken(retail, altro, () => retail.WhsChangeCode("03")));
            IConnection connection = server.Canale<IConnection>("Connection");
            Assert.Equal("03", ConToken(connection, altro, () => connection.GetDBConfiguration()).Magazzino);
            // An unknown store code makes the server fail with an error naming the store.
            Assert.Contains("Il magazzino ZZ non esiste", Errore(() => ConToken(retail, altro, () => retail.WhsChangeCode("ZZ"))));
        }

        [Fact]
        public void MetodiPersonalizzatiNonGestiti()
        {
            // Custom methods are not handled, so the server answers with an error rather than a
            // result.
            Assert.Contains("nessuna personalizzazione", Errore(() => ConToken(retail, token, () => retail.CustomMethod1(new object[] { "x" }))));
        }
    }
}
