/*
 * Exercises the fidelity feature against the running server and the SBODEMO database: points, the
 * virtual account and manual fidelity vouchers. Service calls go through the IFidelityCard channel
 * opened in the constructor, each wrapped by Con with the session token. Sale movements are
 * written directly through a FidelityBL bound to SBODEMO. Helpers seed sale header and row records
 * with raw SQL, mirror them as a Vendita object, and pack requests as zipped DataTables. Tests
 * then check the server's zipped replies, the BL's answers and row counts read straight from the
 * database.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using BelvaTro.BusinessLayer;
using BelvaTro.BusinessLayer.Server;
using BelvaTro.BusinessObjects;
using BelvaTro.Common.Data;
using BelvaTro.Services.Server;
using Microsoft.Practices.EnterpriseLibrary.Data.Sql;
using Xunit;
using static BelvaTro.Tests.BusinessPartnerTests;
using static BelvaTro.Tests.ServerFixture;

namespace BelvaTro.Tests
{
    /// <summary>
    /// Punti, conto virtuale e buoni fidelity attraverso il servizio FidelityCard; i movimenti di una
    /// vendita si scrivono con FidelityBL come li scrive la vendita (tramite BLManager, quindi con la classe del cliente).
    /// </summary>
    [Collection("server")]
    public class FidelityTests
    {
        /// <summary>
        /// Channel to the FidelityCard service, opened in the constructor from the shared fixture
        /// and used by every service call through Con.
        /// </summary>
        private readonly IFidelityCard fidelity;
        /// <summary>
        /// Session token from server.Entra, passed with every call through ConToken.
        /// </summary>
        private readonly string token;

        public FidelityTests(ServerFixture server)
        {
            fidelity = server.Canale<IFidelityCard>("FidelityCard");
            token = server.Entra();
        }

        /// <summary>
        /// Runs one service call with this class's channel and token and returns its result. Calls
        /// that return nothing are wrapped in a lambda returning 0 so they fit Func&lt;T&gt;.
        /// </summary>
        private T Con<T>(Func<T> chiamata)
        {
            return ConToken(fidelity, token, chiamata);
        }

        /// <summary>
        /// Takes FidelityBL from the business manager, so the class in use is the one the sale
        /// pipeline gets (the customer's), then binds it to the SBODEMO database.
        /// </summary>
        private static FidelityBL Fidelity()
        {
            FidelityBL bl = BLManagerTests.Manager().GetBusinessManager<FidelityBL>();
            bl.SetDatabase(new SqlDatabase(SqlServerFixture.ConnectionString("SBODEMO")));
            return bl;
        }

        private static int Scalare(string sql, params object[] nomiValori)
        {
            using (SqlConnection cn = new SqlConnection(SqlServerFixture.ConnectionString("SBODEMO")))
            {
                cn.Open();
                SqlCommand cmd = new SqlCommand(sql, cn);
                for (int i = 0; i + 1 < nomiValori.Length; i += 2)
                    cmd.Parameters.AddWithValue((string)nomiValori[i], nomiValori[i + 1]);
                return Convert.ToInt32(cmd.ExecuteScalar());
            }
        }

        /// <summary>
        /// Una vendita della card (testata e una riga in PELBEVO_VEN_T/_R) come la lascia il caricamento delle vendite.
        /// </summary>
        private static Vendita NuovaVendita(long numCard, decimal totale, string codPag = "CONT", bool buonoFidelity = false)
        {
            // The insert and the SCOPE_IDENTITY read run in one batch, so the ID returned is the
            // one from this header insert. That ID links the row insert below and becomes
            // vendita.ID.
            int id = Scalare(@"INSERT INTO PELBEVO_VEN_T (CodMag, CODPAG, TOTSCO, DATSCO, NUMCARD, NUMCAS) VALUES ('02', @pag, @tot, GETDATE(), @card, 1);
                               SELECT CAST(SCOPE_IDENTITY() AS int)", "@pag", codPag, "@tot", totale, "@card", numCard);
            // One row carries the whole total as NETRIGA with BUONOFIDELITY 'N'. This keeps the
            // database in step with the first in-memory row built below.
            Sql(@"INSERT INTO PELBEVO_VEN_R (ID_TESTATA, ItemCode, CODTAGOPE, INDTAG, BUONOFIDELITY, Datsco, ID_LOCALE, NETRIGA)
                  VALUES (@id, '100003', 'ABB', 2, 'N', GETDATE(), 1, @tot)", "@id", id, "@tot", totale);
            Vendita vendita = new Vendita();
            vendita.ID = id;
            vendita.DatSco = DateTime.Now;
            vendita.NumCas = 1;
            vendita.CodMag = "02";
            vendita.CodPag = codPag;
            vendita.TotSco = totale;
            vendita.CardRef = new Card { NumCard = numCard };
            vendita.Righe = new List<RigaVendita> { new RigaVendita { TipRiga = TipoRiga.Normale, ItemCode = "100003", NetRiga = totale, BuonoFidelity = "N" } };
            // The optional voucher row exists only in memory, not in PELBEVO_VEN_R. It takes 20
            // off through a negative NetRiga flagged 'Y', while TotSco keeps the total passed in.
            if (buonoFidelity)
                vendita.Righe.Add(new RigaVendita { TipRiga = TipoRiga.Normale, ItemCode = "BUONO", NetRiga = -20, BuonoFidelity = "Y" });
            // Pagamenti starts empty; callers that need several payments replace the list.
            vendita.Pagamenti = new List<Pagamento>();
            return vendita;
        }

        /// <summary>
        /// Fails the test when saving the sale's fidelity movements returns false. The assertion
        /// message holds every validation error as code and description, joined by "; ". A true
        /// result can still leave errors behind, as the FIDELITY03 check shows.
        /// </summary>
        private static void Salva(FidelityBL bl, Vendita vendita)
        {
            Assert.True(bl.SalvaMovimFidelityVendita(vendita), string.Join("; ", bl.GetLastValidationErrors().Select(e => e.ErrorCode + " " + e.ErrorDescription)));
        }

        /// <summary>
        /// Builds a manual voucher request as a one-row zipped table from an ObjFidelity. It has
        /// movement type M, cause MANUALE, zero value, till 1 and the given points. The date
        /// defaults to now and the sale ID to 0.
        /// </summary>
        private static byte[] Buono(long numCard, decimal punti, int idVendita = 0, DateTime? data = null)
        {
            ObjFidelity obj = new ObjFidelity { TipoMov = "M", CauMov = "MANUALE", Punti = punti, Valore = 0, Data = data ?? DateTime.Now, Note = "Buono di prova", NumCard = numCard, NumCas = 1, IDScontrino = idVendita };
            return Zip(DataUtils.GetDataTableFromObject(typeof(ObjFidelity), obj));
        }

        /// <summary>
        /// Builds a zipped table named TABLE with one column and one row. The column type follows
        /// the runtime type of valore: 987654321L gives an Int64 column, vendita.ID an Int32 one.
        /// </summary>
        private static byte[] Riga(string colonna, object valore)
        {
            DataTable dt = new DataTable("TABLE");
            dt.Columns.Add(colonna, valore.GetType());
            dt.Rows.Add(valore);
            return Zip(dt);
        }

        /// <summary>
        /// Points request: card number plus the semester, sent as the int value of
        /// SemestreAccumulo.Corrente.
        /// </summary>
        private static byte[] PuntiRichiesta(long card)
        {
            DataTable dt = new DataTable("TABLE");
            dt.Columns.Add("Card", typeof(long));
            dt.Columns.Add("Semestre", typeof(int));
            dt.Rows.Add(card, (int)FidelityBL.SemestreAccumulo.Corrente);
            return Zip(dt);
        }

        /// <summary>
        /// Unzips a reply table and maps its columns onto an InfoFidelityObj.
        /// </summary>
        private static InfoFidelityObj Info(byte[] zip)
        {
            return (InfoFidelityObj)DataUtils.GetObjectFormDataTable(typeof(InfoFidelityObj), DataUtils.GetDataTableFromZipBytes(zip));
        }

        [Fact]
        public void ConfigurazioneFidelity()
        {
            // The values compared are the stored demo configuration. The durations come back boxed
            // as Int16, so the expected literals are cast to short; an int would not compare
            // equal.
            DataTable cfg = DataUtils.GetDataTableFromZipBytes(Con(() => fidelity.GetFidelityCfg()));
            Assert.Equal("SYS_FIDELITY_CFG", cfg.TableName);
            Assert.Equal((short)90, cfg.Rows[0]["DurataBuoni"]);
            Assert.Equal((short)12, cfg.Rows[0]["Durata"]);
            Assert.Equal(false, cfg.Rows[0]["AccreditaPuntiBenvenuto"]);
        }

        [Fact]
        public void PuntiESituazioneDiUnaCardConVendite()
        {
            // A family of two cards: the sale is made on the child card.
            long capo = NuovaCard();
            long figlio = NuovaCard(capo);
            Vendita vendita = NuovaVendita(figlio, 400);
            Salva(Fidelity(), vendita);

            // The child card resolves to its head card.
            Assert.Equal(capo, Con(() => fidelity.GetCapoFamiglia(CardZip(figlio))));
            // Points asked for on the head card include the child's 400, so points accrue to the
            // family.
            Assert.Equal(400m, Con(() => fidelity.GetPuntiRaggiunti(PuntiRichiesta(capo))));

            // The head card's movement list holds only this sale's movement: type E, value and
            // sale total both 400.
            DataTable movimenti = DataUtils.GetDataTableFromZipBytes(Con(() => fidelity.GetSituazioneCard(CardZip(capo))));
            Assert.Equal("PELBEVO_FIDELITY_MOV", movimenti.TableName);
            DataRow mov = movimenti.Rows.Cast<DataRow>().Single();
            Assert.Equal("E", mov["TipoMov"]);
            Assert.Equal(400m, Convert.ToDecimal(mov["Valore"]));
            Assert.Equal(400m, Convert.ToDecimal(mov["TotSco"]));

            // Row detail is asked for on the child card, the card the sale was made on.
            DataTable righe = DataUtils.GetDataTableFromZipBytes(Con(() => fidelity.GetDettaglioVendSituazioneCard(CardZip(figlio))));
            Assert.Equal("100003", righe.Rows.Cast<DataRow>().Single()["ItemCode"]);

            // 400 euro: livello argento (5%), il prossimo è l'oro (10%).
            InfoFidelityObj situazione = Info(Con(() => fidelity.GetCVSituazCard(CardZip(figlio))));
            // The values describe the current level for the 400 already saved.
            Assert.Equal(400m, situazione.ValoreAttuale);
            Assert.Equal(5m, situazione.ScontoAttuale);
            Assert.Equal(10m, situazione.ScontoProssimo);

            // Conto virtuale di una nuova vendita da 700: con 1100 euro si passa all'oro.
            Vendita nuova = NuovaVendita(capo, 700);
            // The 700 sale is not saved through FidelityBL. VenditeBL only turns it into the
            // DataSet the client sends. ScontoAttuale stays at 5 for the 400 saved, and
            // ScontoNuovo is the level for 400 + 700 = 1100.
            VenditeBL venditeBL = BLManagerTests.Manager().GetBusinessManager<VenditeBL>();
            InfoFidelityObj conto = Info(Con(() => fidelity.GetContoVirtuale(DataUtils.GetZipFromDS(venditeBL.GetDSFromVendita(nuova)))));
            Assert.Equal(700m, conto.ValoreVendita);
            Assert.Equal(5m, conto.ScontoAttuale);
            Assert.Equal(10m, conto.ScontoNuovo);
        }

        [Fact]
        public void BuonoManualeCercatoStampatoESegnato()
        {
            // Il buono che il conto virtuale offre alla famiglia dopo una vendita da 250 (un punto, un euro)
            long capo = NuovaCard();
            // The voucher offer is read on the head card but issued on the child card.
            long card = NuovaCard(capo);
            Vendita vendita = NuovaVendita(card, 250);
            Salva(Fidelity(), vendita);
            // ValBuono equals the 250 points from the child's sale.
            decimal offerto = Info(Con(() => fidelity.GetCVSituazCard(CardZip(capo)))).ValBuono;
            Assert.Equal(250m, offerto);
            // Linking the voucher to the sale ID lets the lookups by sale below find it.
            Assert.True(Con(() => fidelity.InsertBuonoManuale(Buono(card, offerto, vendita.ID))));

            // Exactly one voucher for the sale. Its barcode starts with BF, its value is 250, and
            // it expires 90 days from today, the DurataBuoni of the configuration.
            DataTable buoni = DataUtils.GetDataTableFromZipBytes(Con(() => fidelity.GetBuoniEmessiByVendita(vendita.ID)));
            Assert.Equal("BUONI_LIST", buoni.TableName);
            DataRow buono = buoni.Rows.Cast<DataRow>().Single();
            string barcode = (string)buono["Barcode"];
            long idLocale = (long)buono["IdLocale"];
            Assert.StartsWith("BF", barcode);
            Assert.Equal(offerto, (decimal)buono["Valore"]);
            Assert.Equal(DateTime.Today.AddDays(90), (DateTime)buono["FineValidita"]);
            // For this single voucher of 250, GetBuoniEmessi returns the long array {1, 250}.
            Assert.Equal(new long[] { 1, 250 }, Con(() => fidelity.GetBuoniEmessi(Riga("idVendita", vendita.ID))));

            // While the voucher is valid and unused, the barcode lookup returns its value.
            Assert.Equal(offerto, Con(() => fidelity.GetBuonoByBarcode(Riga("BarCode", barcode))));

            // The print request names the voucher by IdLocale and the store. The returned bytes
            // must start with %PDF and contain the line "barcode | card | 250 |" as ASCII text.
            DataTable richiesta = DataUtils.GetDataTableFromObject(typeof(ParamBuonoFidelity), new ParamBuonoFidelity { ID_LOCALE = idLocale, WhsCode = "02" });
            byte[] pdf = Con(() => fidelity.StampaBuonoFidelity(Zip(richiesta)));
            string testo = Encoding.ASCII.GetString(pdf);
            Assert.StartsWith("%PDF", testo);
            Assert.Contains(barcode + " | " + card + " | 250 |", testo);

            // Printing does not set Stampato; SetBuonoStampato does, so the count goes from 0 to
            // 1. idLocale is cast to int for the query parameter.
            Assert.Equal(0, Scalare("SELECT COUNT(*) FROM PELBEVO_FIDELITY_MOV WHERE ID_LOCALE = @id AND Stampato = 'Y'", "@id", (int)idLocale));
            Con(() => { fidelity.SetBuonoStampato(Riga("ID_LOCALE", idLocale)); return 0; });
            Assert.Equal(1, Scalare("SELECT COUNT(*) FROM PELBEVO_FIDELITY_MOV WHERE ID_LOCALE = @id AND Stampato = 'Y'", "@id", (int)idLocale));
        }

        [Fact]
        public void RifiutiSuBuoniECard()
        {
            long card = NuovaCard();
            // Each rejection is recognised by a fragment of the server's error message, read
            // through Errore. Card 999 and the barcode and ID used here must not exist in the
            // database.
            Assert.Contains("non esiste", Errore(() => Con(() => fidelity.GetBuonoByBarcode(Riga("BarCode", "BF-SCONOSCIUTO")))));
            Assert.Contains("non esiste", Errore(() => Con(() => fidelity.InsertBuonoManuale(Buono(999, 10)))));
            // A voucher with zero points is refused: points must be positive.
            Assert.Contains("punti positivi", Errore(() => Con(() => fidelity.InsertBuonoManuale(Buono(card, 0)))));
            Assert.Contains("non esiste", Errore(() => Con(() => { fidelity.SetBuonoStampato(Riga("ID_LOCALE", 987654321L)); return 0; })));
            Assert.Contains("non esiste", Errore(() => Con(() => fidelity.GetCapoFamiglia(CardZip(999)))));

            // Un buono emesso 100 giorni fa è scaduto (validità 90 giorni); un buono usato non vale più.
            Vendita vendita = NuovaVendita(card, 50);
            // The first voucher is dated 100 days back, past the 90-day validity; the second is
            // dated today. buoni[0] is taken as the expired one, so the lookup by sale must return
            // them in insertion order.
            Con(() => fidelity.InsertBuonoManuale(Buono(card, 100, vendita.ID, DateTime.Now.AddDays(-100))));
            Con(() => fidelity.InsertBuonoManuale(Buono(card, 100, vendita.ID)));
            DataRow[] buoni = DataUtils.GetDataTableFromZipBytes(Con(() => fidelity.GetBuoniEmessiByVendita(vendita.ID))).Rows.Cast<DataRow>().ToArray();
            Assert.Contains("scaduto", Errore(() => Con(() => fidelity.GetBuonoByBarcode(Riga("BarCode", buoni[0]["Barcode"])))));
            // The used state is forced straight in the table by setting Stato to 'U'.
            Sql("UPDATE PELBEVO_FIDELITY_MOV SET Stato = 'U' WHERE Barcode = @b", "@b", buoni[1]["Barcode"]);
            Assert.Contains("già stato utilizzato", Errore(() => Con(() => fidelity.GetBuonoByBarcode(Riga("BarCode", buoni[1]["Barcode"])))));
        }

        [Fact]
        public void LePersonalizzazioniNonGestiteSonoSegnalate()
        {
            // Custom methods with no customization behind them are refused with an error that
            // names the method.
            Assert.Contains("Nessuna personalizzazione fidelity gestisce CustomMethod1", Errore(() => Con(() => fidelity.CustomMethod1(new object[] { "x" }))));
            Assert.Contains("CustomMethod4", Errore(() => Con(() => fidelity.CustomMethod4(new object[0]))));
        }

        [Fact]
        public void MovimentiDiUnaVenditaConBuonoUsatoEdEliminati()
        {
            long card = NuovaCard();
            FidelityBL bl = Fidelity();
            Vendita vendita = NuovaVendita(card, 200, buonoFidelity: true);
            // ckMovFidelity turns from false to true once the sale's movements are saved.
            Assert.False(bl.ckMovFidelity(vendita));
            Salva(bl, vendita);
            Assert.True(bl.ckMovFidelity(vendita));
            // Accumulo sui 200 euro, utilizzo del buono da 20 (il cliente lo conta in punti uno a uno).
            Assert.Equal(180m, bl.GetPuntiRaggiunti(FidelityBL.SemestreAccumulo.Corrente, card));

            // A manual voucher of 30 linked to the same sale is added through the service before
            // the delete.
            Con(() => fidelity.InsertBuonoManuale(Buono(card, 30, vendita.ID)));
            // Deleting the sale's movements removes the net 180 but keeps the manual voucher, so
            // the card drops to 30 points and ckMovFidelity stays true.
            bl.DeleteMovFidelity(vendita);
            // Restano i buoni manuali della vendita.
            Assert.True(bl.ckMovFidelity(vendita));
            Assert.Equal(30m, bl.GetPuntiRaggiunti(FidelityBL.SemestreAccumulo.Corrente, card));
        }

        [Fact]
        public void PuntiSoloSuiPagamentiAttiviPerFidelity()
        {
            long card = NuovaCard();
            FidelityBL bl = Fidelity();
            // Il fido card non è attivo per la fidelity: nessun punto.
            Salva(bl, NuovaVendita(card, 300, "FIDO"));
            Assert.Contains(bl.GetLastValidationErrors(), e => e.ErrorCode == "FIDELITY03");
            Assert.Equal(0m, bl.GetPuntiRaggiunti(FidelityBL.SemestreAccumulo.Corrente, card));

            // Più pagamenti: contano solo contanti e carta.
            Vendita mista = NuovaVendita(card, 300, "-1");
            mista.Pagamenti = new List<Pagamento> { new Pagamento { CodPag = "CONT", Importo = 100 }, new Pagamento { CodPag = "FIDO", Importo = 150 }, new Pagamento { CodPag = "CARTA", Importo = 50 } };
            Salva(bl, mista);
            Assert.Equal(150m, bl.GetPuntiRaggiunti(FidelityBL.SemestreAccumulo.Corrente, card));
        }

        [Fact]
        public void RegoleDiBaseDiLivelliSemestriEPunti()
        {
            // La classe base (senza le regole del cliente): i semestri contano separatamente.
            BLManagerTests.Manager();
            // Built directly instead of through the manager, so the base class rules apply.
            FidelityBL bl = new FidelityBL();
            bl.SetDatabase(new SqlDatabase(SqlServerFixture.ConnectionString("SBODEMO")));
            long card = NuovaCard();
            // First day of the current half-year: January 1 for months 1 to 6, July 1 otherwise.
            // The seeded 1100 movement is dated 10 days before it, in the previous semester; e.g.
            // on March 15 it is dated December 22 of the year before.
            DateTime inizioSemestre = new DateTime(DateTime.Today.Year, DateTime.Today.Month <= 6 ? 1 : 7, 1);
            Sql(@"INSERT INTO PELBEVO_FIDELITY_MOV (NumCard, idScontrino, Data, Punti, Valore, TipoMov, CauMov) VALUES (@n, 0, @d, 1100, 1100, 'E', 'VENDITA')",
                "@n", card, "@d", inizioSemestre.AddDays(-10));

            // The seeded value counts only for the previous semester, not the current one.
            Assert.Equal(0m, bl.GetValoreRaggiunto(FidelityBL.SemestreAccumulo.Corrente, card));
            Assert.Equal(1100m, bl.GetValoreRaggiunto(FidelityBL.SemestreAccumulo.Precedente, card));
            // Oro nel semestre precedente: 10% di sconto che riduce i punti di questo semestre.
            Assert.Equal(10m, bl.GetScontoSemestrePrec(card));
            // 1100 in the previous semester is gold, 10%; GetPunti on 100 with that discount gives
            // 100 − 10 = 90.
            Assert.Equal(90m, bl.GetPunti(0, 100, bl.GetScontoSemestrePrec(card)));

            Vendita vendita = NuovaVendita(card, 250);
            decimal vdp = 0, sconto = 0, valore = 0, percentuale = 0;
            // In a semester with no value yet, a 250 sale reaches no level, so the percentage is
            // 0. Raising TotSco to 350 reaches 5%, and the discount is 350 × 5% = 17.5. The row's
            // NetRiga stays at 250.
            Assert.True(bl.GetLivelloByVendita(vendita, card, ref vdp, ref sconto, ref valore, ref percentuale));
            Assert.Equal(0m, percentuale);
            vendita.TotSco = 350;
            Assert.True(bl.GetLivelloByVendita(vendita, card, ref vdp, ref sconto, ref valore, ref percentuale));
            Assert.Equal(5m, percentuale);
            Assert.Equal(17.5m, sconto);

            // The saved 350 sale gives 315 points: 350 less the 10% from the previous semester.
            // The voucher available equals those points.
            Salva(bl, vendita);
            Assert.Equal(315m, bl.GetPuntiRaggiunti(FidelityBL.SemestreAccumulo.Corrente, card));
            Assert.Equal(315m, bl.GetBuonoApplicabile(card, FidelityBL.SemestreAccumulo.Corrente));
            // Two movements on the card: the seeded previous-semester one and this sale's.
            Assert.Equal(2, bl.GetSituazioneCard(new Card { NumCard = card }).Rows.Count);
            Assert.Equal("100003", bl.GetDettaglioVendSituazioneCard(new Card { NumCard = card }).Rows.Cast<DataRow>().Single()["ItemCode"]);

            // Un buono letto alla riga di una vendita è usato: 20 euro tolgono 20 punti.
            Assert.True(bl.InsertBuonoManuale(new ObjFidelity { Punti = 20, NumCard = card, Data = DateTime.Now }));
            string barcode = (string)bl.GetSituazioneCard(new Card { NumCard = card }).Rows.Cast<DataRow>().Last()["Barcode"];
            Assert.Equal(20m, bl.GetBuonoByBarcode(barcode));
            Vendita conBuono = NuovaVendita(card, 100, buonoFidelity: true);
            // The barcode on the voucher row of a 100 sale marks that voucher used when the sale
            // is saved, so a later lookup fails.
            conBuono.Righe[1].BarcodeFidelity = barcode;
            Salva(bl, conBuono);
            Assert.Contains("già stato utilizzato", Assert.ThrowsAny<Exception>(() => bl.GetBuonoByBarcode(barcode)).Message);
            // 315 from the first sale, +20 from the manual voucher, +90 for the 100 sale with 10%
            // off, −20 for the voucher used.
            Assert.Equal(315m + 20m + 90m - 20m, bl.GetPuntiRaggiunti(FidelityBL.SemestreAccumulo.Corrente, card));
        }
    }
}
