/*
 * Runs the library and add-on work directly against the SBODEMO demo database and checks what was
 * stored with plain SQL. Each test seeds its own rows through Esegui, using keys from Codice or
 * the shared caso, so repeated runs against the same database don't collide. It then calls a
 * business class bound to the demo database through SulDemo and reads the outcome back through db.
 * The class is in the "server" collection, so xUnit never runs it in parallel with other classes
 * of that collection. Seeded rows are mostly left in place; only the host-config row is removed,
 * in a finally block.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using BelvaTro.BusinessLayer;
using BelvaTro.BusinessLayer.Client;
using BelvaTro.BusinessObjects;
using BelvaTro.Common.DevExUtils.Etichette;
using Microsoft.Practices.EnterpriseLibrary.Data;
using Microsoft.Practices.EnterpriseLibrary.Data.Sql;
using Xunit;

namespace BelvaTro.Tests
{
    /// <summary>
    /// I lavori delle librerie (003, 006) e dell'add-on (007) sul database dimostrativo SBODEMO.
    /// </summary>
    [Collection("server")]
    public class LibraryDatabaseTests
    {
        /// <summary>
        /// Static, so every test instance draws its random keys from one sequence instead of each
        /// building its own.
        /// </summary>
        private static readonly Random caso = new Random();
        /// <summary>
        /// Enterprise Library database used both by the business classes (through SulDemo) and by
        /// the scalar read-backs in the assertions.
        /// </summary>
        private readonly Database db = new SqlDatabase(SqlServerFixture.ConnectionString("SBODEMO"));

        /// <summary>
        /// Returns the prefix plus the first eight hex digits of a new GUID in upper case, so "ET"
        /// gives a ten-character code. Callers that need at most eight characters cut the result
        /// again with Substring(0, 8).
        /// </summary>
        private static string Codice(string prefisso)
        {
            return prefisso + Guid.NewGuid().ToString("N").Substring(0, 8).ToUpper();
        }

        private void Esegui(string sql, params object[] valori)
        {
            using (SqlConnection cn = new SqlConnection(SqlServerFixture.ConnectionString("SBODEMO")))
            using (SqlCommand cmd = new SqlCommand(sql, cn))
            {
                for (int i = 0; i < valori.Length; i++)
                    cmd.Parameters.AddWithValue("@p" + i, valori[i] ?? DBNull.Value);
                cn.Open();
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Binds any BaseBL subclass to the demo database and hands the same instance back, so a
        /// class can be created and bound in one expression.
        /// </summary>
        private T SulDemo<T>(T bl) where T : BelvaTro.Common.Business.BaseBL
        {
            bl.SetDatabase(db);
            return bl;
        }

        [Fact]
        public void IlLavoroDellAddOnRieseguitoSulDatabaseGiaInizializzato()
        {
            // Come la seconda esecuzione di stubs/demo-setup.sh: PELBEVO_Config2 esiste, l'add-on confronta la sua tabella.
            string exe = Path.Combine(SqlServerFixture.Radice, "examples", "SapAddOn", "bin", "Debug", "SapAddOn.exe");
            // xvfb-run -a picks a free virtual display so the add-on can start without a screen.
            // It runs under mono with server, database and credentials as arguments.
            // UseShellExecute must be false for standard output to be redirected.
            ProcessStartInfo psi = new ProcessStartInfo("xvfb-run", "-a mono \"" + exe + "\" 127.0.0.1 SBODEMO sa belvatro") { UseShellExecute = false, RedirectStandardOutput = true };
            string uscita;
            int codice;
            using (Process p = Process.Start(psi))
            {
                // Output is read to the end before WaitForExit; waiting first could block if the
                // child fills the redirected pipe.
                uscita = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                codice = p.ExitCode;
            }

            Assert.Contains("Il database SBODEMO è già inizializzato", uscita);
            Assert.DoesNotContain("Errore", uscita);
            // The captured output is the failure message, so a nonzero exit code shows what the
            // add-on printed.
            Assert.True(codice == 0, uscita);
            // After the comparison no PELBEVO_Config2_temp object may remain. NumTableFields,
            // called with PELBEVO_Config2 for both arguments, must return 0.
            Assert.Equal(0, Convert.ToInt32(db.ExecuteScalar(CommandType.Text, "SELECT COUNT(*) FROM sys.objects WHERE name = 'PELBEVO_Config2_temp'")));
            Assert.Equal(0, Convert.ToInt32(db.ExecuteScalar(CommandType.Text, "SELECT dbo.NumTableFields('PELBEVO_Config2', 'PELBEVO_Config2')")));
        }

        [Fact]
        public void LeEtichetteDelLottoDiventanoUnPdfEIlRiepilogoPagamentiSiLegge()
        {
            // La query delle etichette supera i 4.000 caratteri: SqlClient la manda come testo lungo.
            long ticks = DateTime.Now.Ticks + caso.Next(1000000);
            string formato = Codice("ET");
            string layout = "<XtraReportsLayoutSerializer Landscape=\"false\"><Parameters><Item1 Name=\"showprice\" ValueInfo=\"False\" /></Parameters>"
                + "<Bands><Item1 Text=\"[ITEMCODE] [BARCODE] [CARA01_DSC]\" /></Bands></XtraReportsLayoutSerializer>";
            // The layout is stored as UTF-8 bytes under a fresh report code. It has a showprice
            // parameter set to False and one band printing item code, barcode and a description
            // field.
            Esegui("INSERT INTO PELBEVO_REPORT_LAYOUT (CodeReport, Descrizione, Layout) VALUES (@p0, 'Etichetta di prova', @p1)", formato, Encoding.UTF8.GetBytes(layout));
            // Two barcodes for the same item share the ticks value, so the generated PDF must list
            // both.
            Esegui("INSERT INTO PELBEVO_TmpBcode (BARCODE, ITEMCODE, ITEMNAME, TICKS, QTABCODE) VALUES ('8001234000011', '100003', 'Maglia', @p0, 1), ('8001234000028', '100003', 'Maglia', @p0, 1)", ticks);

            SqlConnection cn = new SqlConnection(SqlServerFixture.ConnectionString("SBODEMO"));
            cn.Open();
            // The connection is opened before the call and handed to PdfFromTMP already open.
            byte[] pdf = new LabelManager().PdfFromTMP(formato, ticks, cn, true, true, "2");

            // The checks look for the PDF header and both barcodes as plain ASCII inside the raw
            // bytes.
            string testo = Encoding.ASCII.GetString(pdf);
            Assert.StartsWith("%PDF", testo);
            Assert.Contains("8001234000011", testo);
            Assert.Contains("8001234000028", testo);

            // The summary read for today with "02" and 1 must contain a row of type V whose amount
            // is zero.
            List<PaymentSummary> riepilogo = SulDemo(new RetailDayBL()).GetPaymentSummary(DateTime.Today, "02", 1);
            Assert.Contains(riepilogo, r => r.CodTipo == "V" && r.Importo == 0m);
        }

        [Fact]
        public void IRisultatiHannoITipiDiSqlServer()
        {
            // ISNULL ha il tipo del primo argomento: bigint (long), smallint (short), datetime ('' = 1900-01-01).
            int soaid = 900000 + caso.Next(99999);
            long da = 7000000000L + soaid * 1000L;
            Esegui("INSERT INTO pelbevo_card_range (soaid, codefrom, codeto) VALUES (@p0, @p1, @p2)", soaid, da, da + 999);
            CardBL card = SulDemo(new CardBL());
            // With no card in the range yet, the next number is the start of the range. Once that
            // card exists, the next one is start + 1, and the family lookup finds the inserted
            // card.
            Assert.Equal(da, card.GetNextCardNumber(soaid));
            Esegui("INSERT INTO PELBEVO_CARD (numCard) VALUES (@p0)", da);
            Assert.Equal(da + 1, card.GetNextCardNumber(soaid));
            Assert.Equal(da, card.GetCardFamiglia(da)[0].NumCard);

            // Cut to eight characters: "T" plus the first seven hex digits.
            string magazzino = Codice("T").Substring(0, 8);
            // ISNULL keeps the result non-null on an empty table, so massimo is 0 there and the
            // new host must get NumCassa 1.
            short massimo = Convert.ToInt16(db.ExecuteScalar(CommandType.Text, "SELECT ISNULL(MAX(NumCassa), 0) FROM PELBEVO_HOSTCONFIG"));
            try
            {
                new ConfigurationBL(db).CreateHostConfig(soaid, "host-prova", "utente", magazzino, magazzino);
                // CreateHostConfig must give the new host the number after the current maximum,
                // e.g. 5 when the highest is 4.
                Assert.Equal(massimo + 1, Convert.ToInt32(db.ExecuteScalar(CommandType.Text, "SELECT NumCassa FROM PELBEVO_HOSTCONFIG WHERE Magazzino = '" + magazzino + "'")));
            }
            finally
            {
                // The host row is deleted even when the assertion fails, so the next run starts
                // from the same maximum.
                Esegui("DELETE FROM PELBEVO_HOSTCONFIG WHERE Magazzino = @p0", magazzino);
            }

            string attivita = Codice("MK");
            // Only the activation date and PeriodFrom are written. PeriodTo and the age bounds
            // stay NULL, so LoadActivity has to supply its own values for them.
            Esegui("INSERT INTO PELBEVO_MKTG_T (MKTGCODE, MKTGDESC, ACTIVDATE, PeriodFrom) VALUES (@p0, 'Campagna di prova', @p1, @p1)", attivita, new DateTime(2026, 3, 1));
            MarketingActivity letta = SulDemo(new MarketingBL()).LoadActivity(attivita, new MarketingActivity());
            Assert.Equal(new DateTime(2026, 3, 1), letta.PeriodFromDate);
            Assert.Equal(new DateTime(1900, 1, 1), letta.PeriodToDate);
            // A NULL age lower bound reads back as -1.
            Assert.Equal(-1, letta.AgeFrom);
        }

        [Fact]
        public void LeQueryConUnCommentoSenzaSpazioDopoITrattini()
        {
            // La query di GetListinoValido ha un commento "--and" attaccato ai trattini.
            short lista = (short)(20000 + caso.Next(10000));
            string master = Codice("M");
            Esegui("INSERT INTO OPLN (ListNum, ListName, ValidFrom, ValidTo, U_SYS_LisMas) VALUES (@p0, 'Listino di prova', @p1, @p2, @p3)", lista, DateTime.Today.AddDays(-1), DateTime.Today.AddDays(1), master);

            ConfigurationBL configurazione = new ConfigurationBL(db);
            // The master code finds this list; a code no list has returns -1.
            Assert.Equal(lista, configurazione.GetListinoValido(master));
            Assert.Equal(-1, configurazione.GetListinoValido(Codice("N")));

            // Anche la statistica della giornata ha un "--and" nella query.
            string negozio = Codice("G").Substring(0, 8);
            // Records 12 for till 3 today under a fresh eight-character store code. The value is
            // read back from the Persone column.
            SulDemo(new RetailDayBL()).RegistraDatiGiornata(negozio, 3, 12, DateTime.Today);
            Assert.Equal(12, Convert.ToInt32(db.ExecuteScalar(CommandType.Text, "SELECT Persone FROM PELBEVO_ANALISI_GIORNATA WHERE Magazzino = '" + negozio + "' AND Cassa = 3")));
        }

        /// <summary>
        /// Reads one user's Autorizzazioni column and deserializes it back into the list. The
        /// user's row must exist, or the Read assertion fails.
        /// </summary>
        private List<Autorizzazione> PermessiSalvati(string utente)
        {
            using (IDataReader dr = db.ExecuteReader(CommandType.Text, "SELECT Autorizzazioni FROM pelbevo_retail_whs WHERE usercode = '" + utente + "'"))
            {
                Assert.True(dr.Read());
                return (List<Autorizzazione>)new BinaryFormatter().Deserialize(new MemoryStream((byte[])dr[0]));
            }
        }

        [Fact]
        public void IPermessiDellUtenteSiSalvanoIntattiNelCampoBinario()
        {
            string utente = Codice("U");
            // The user row for store 02 is inserted first; the stored bytes are read from it
            // below.
            Esegui("INSERT INTO pelbevo_retail_whs (usercode, whscode) VALUES (@p0, '02')", utente);
            AutorizzazioniBL aut = new AutorizzazioniBL();
            aut.SetDatabase(db);
            // BinaryFormatter: ci sono i byte 0x00, 0x27 (') e 0x5C (\).
            List<Autorizzazione> permessi = new List<Autorizzazione>
            {
                new Autorizzazione { Chiave = Funzione.APPLSCO, Valore = "Y", Usercode = utente },
                new Autorizzazione { Chiave = Funzione.CLIACC, Valore = "C:\\stampe\\'etichette'", Usercode = utente },
            };
            // The expected bytes come from the same SerializzaAut before saving, so the column
            // must hold them byte for byte. That includes the zero bytes, quotes and backslashes
            // the existing comment names.
            byte[] attesi = aut.SerializzaAut(permessi);

            Assert.True(aut.UpdateAutorizzazioni(permessi, utente, "02"));

            using (IDataReader dr = db.ExecuteReader(CommandType.Text, "SELECT Autorizzazioni FROM pelbevo_retail_whs WHERE usercode = '" + utente + "'"))
            {
                Assert.True(dr.Read());
                Assert.Equal(attesi, (byte[])dr[0]);
            }
            // Deserializing gives back both values, backslashes and quotes included, in their
            // original order.
            Assert.Equal(new[] { "Y", "C:\\stampe\\'etichette'" }, PermessiSalvati(utente).Select(a => a.Valore).ToArray());
        }

        [Fact]
        public void LaMigrazioneDeiPermessiLeggeIlPrimoMagazzinoConTopNellaSottoquery()
        {
            // whscode "-1": "whscode in (Select top 1 whscode from pelbevo_retail_whs ...)".
            string utente = Codice("U");
            Esegui("INSERT INTO pelbevo_retail_whs (usercode, whscode) VALUES (@p0, '03')", utente);
            // Two old-style permission rows for store 03, keys 2 and 5, are what the migration has
            // to carry over.
            Esegui("INSERT INTO pelbevo_retailuser_aut (usercode, whscode, chiave, valore) VALUES (@p0, '03', 2, 'Y'), (@p0, '03', 5, 'N')", utente);
            AutorizzazioniBL aut = new AutorizzazioniBL();
            aut.SetDatabase(db);

            // On failure the message joins the validation errors the class collected.
            Assert.True(aut.MigraVecchieAutorizzazioni(utente, "-1"), string.Join("; ", aut.GetLastValidationErrors().Select(e => e.ErrorDescription)));

            List<Autorizzazione> salvati = PermessiSalvati(utente);
            // Each permission is compared as "key=value" and the strings are sorted, so the stored
            // order doesn't matter.
            Assert.Equal(new[] { "2=Y", "5=N" }, salvati.Select(a => (int)a.Chiave + "=" + a.Valore).OrderBy(x => x).ToArray());
        }

        [Fact]
        public void LaModalitaDiPagamentoTroppoLungaVieneRifiutataESiTornaAllaPrecedente()
        {
            string codice = Codice("P");
            // A cash payment mode with one account, C100 for store 02, is added first. Its values
            // are what the failed updates below must leave in place.
            ModPagamento pag = new ModPagamento { CodPag = codice, DescPag = "Contanti di prova", TipPag = "C", Attivo = "Y", Standard = "N", Fidelity = "N", Divisa = "EUR", Cambio = 1m, AttivoPPU = "N", CCCircuito = "-1" };
            pag.Conti.Add(new ContiModPagamento { WhsCode = "02", Attivo = "Y", Conto = "C100", CodPag = codice });
            ModPagamentoBL bl = SulDemo(new ModPagamentoBL());
            Assert.True(bl.AddModPag(pag), string.Join("; ", bl.GetLastValidationErrors().Select(e => e.ErrorDescription)));

            pag.DescPag = "Descrizione cambiata";
            pag.TipPag = "CC"; // la colonna TIPPAG è nvarchar(1)
            pag.Conti[0].Conto = "C200";

            // The two-character TipPag makes the update fail with a truncation error. Description,
            // type and the store 02 account must all still hold their saved values.
            Assert.False(bl.UpdateModPagamento(pag));
            Assert.Contains(bl.GetLastValidationErrors(), e => e.ErrorDescription.Contains("truncated"));
            ModPagamento salvata = bl.GetModPag(codice);
            Assert.Equal("Contanti di prova", salvata.DescPag);
            Assert.Equal("C", salvata.TipPag);
            Assert.Equal("C100", bl.GetContoModPag("02", codice));

            pag.TipPag = "C";
            // A second failure, this time on the account row; the stored account must still be
            // C100.
            pag.Conti[0].WhsCode = null; // la colonna WhsCode non accetta NULL
            Assert.False(bl.UpdateModPagamento(pag));
            Assert.Equal("C100", bl.GetContoModPag("02", codice));
        }
    }
}
