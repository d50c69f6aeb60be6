/*
 * Integration tests that run the business-layer classes directly against the SBODEMO demo company
 * database, with no server in between, and then check the results with their own SQL. Each test
 * gets a business object through BL<T>, which binds it to that database. Some tests first seed
 * rows through Esegui: an address format, a print list with its stock rows, or a department. Other
 * tests read back what the business layer wrote, through Valore or inline queries. The logging
 * test checks that the general, SAP and printer loggers each write to their own rolling file. Keys
 * and codes are built from GUIDs or clock ticks, so repeated runs do not collide with rows left by
 * earlier runs.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using BelvaTro.BusinessLayer;
using BelvaTro.BusinessObjects;
using BelvaTro.Common.Data;
using BelvaTro.Common.Logging;
using Microsoft.Practices.EnterpriseLibrary.Data;
using Microsoft.Practices.EnterpriseLibrary.Data.Sql;
using Xunit;

namespace BelvaTro.Tests
{
    /// <summary>
    /// I lavori delle librerie 002/003 sull'azienda dimostrativa (oggetti creati dal lavoro dell'add-on nel demo setup).
    /// </summary>
    [Collection("server")]
    public class LibrerieTests
    {
        /// <summary>
        /// Connection string of the demo company, shared by BL&lt;T&gt;, Esegui, Valore and the
        /// inline queries, so every test reads and writes the same database.
        /// </summary>
        private static readonly string Azienda = SqlServerFixture.ConnectionString("SBODEMO");

        /// <summary>
        /// Every business object is pointed at the demo company's SqlDatabase before it is
        /// returned, so the caller never has to set the database itself.
        /// </summary>
        private static T BL<T>() where T : BelvaTro.Common.Business.BaseBL
        {
            T bl = BLManagerTests.Manager().GetBusinessManager<T>();
            bl.SetDatabase(new SqlDatabase(Azienda));
            return bl;
        }

        private static void Esegui(string sql, params object[] valori)
        {
            using (SqlConnection cn = new SqlConnection(Azienda))
            {
                cn.Open();
                SqlCommand cmd = new SqlCommand(sql, cn);
                for (int i = 0; i < valori.Length; i++)
                    cmd.Parameters.AddWithValue("@p" + i, valori[i]);
                cmd.ExecuteNonQuery();
            }
        }

        [Fact]
        public void NazioniConIlCodiceIsoEIndirizzoItaliano()
        {
            IndirizziBL indirizzi = BL<IndirizziBL>();
            Nazione italia = indirizzi.GetNazioneByIsoCode("380");
            Assert.Equal("IT", italia.Code);
            Assert.Equal("Italia", italia.Name);
            Assert.Contains(indirizzi.GetNazioni(), n => n.Code == "FR" && n.Name == "Francia");
            // Il formato indirizzi dell'Italia nella demo (OADF "$1$N$3$2$5[U]"): via, a capo, CAP, città, provincia maiuscola.
            Assert.Equal(" Via Roma 5 " + Environment.NewLine + "20121 Milano MI ", indirizzi.GetFormattedAddress("Via Roma 5", "Milano", "20121", "", "mi", "IT", ""));
            // Il segno $L non cancella le righe già composte.
            Esegui("IF NOT EXISTS (SELECT 1 FROM OADF WHERE Code = 99) INSERT INTO OADF (Code, Name, Format) VALUES (99, 'Prova L', '$1$N$L$3$2')");
            // The country XL is linked to the format row 99 inserted just above. Both inserts are
            // guarded by IF NOT EXISTS, so a rerun reuses the rows instead of failing on duplicate
            // keys.
            Esegui("IF NOT EXISTS (SELECT 1 FROM OCRY WHERE Code = 'XL') INSERT INTO OCRY (Code, Name, AddrFormat) VALUES ('XL', 'Prova L', 99)");
            Assert.Equal(" Via Roma 5 " + Environment.NewLine + "20121 Milano ", indirizzi.GetFormattedAddress("Via Roma 5", "Milano", "20121", "", "", "XL", ""));
        }

        [Fact]
        public void MagazzinoConNazioneECluster()
        {
            // The demo warehouse VI02 is expected to carry the country IT and an empty string as
            // its cluster, not null.
            WarehouseExt viaggiante = BL<WareHouseExtBL>().GetWarehouseExt("VI02");
            Assert.Equal("IT", viaggiante.CodeNazione);
            Assert.Equal("", viaggiante.Cluster);
        }

        [Fact]
        public void OgniLoggerScriveNelSuoFile()
        {
            string cartella = Path.Combine(BelvaTro.Common.SysUtils.GetRunningAppPath(), "logging");
            // The marker is unique to this run, so the file checks below cannot pass because of
            // entries written by earlier runs.
            string segno = Guid.NewGuid().ToString("N");
            Logger.Error("generale " + segno);
            SAPLogger.Error("sap " + segno);
            PrinterLogger.Error("stampa " + segno);
            // A general entry written after the SAP and printer entries must still reach
            // rolling.log, which shows the other loggers did not take over the general logger's
            // output.
            Logger.Error("ancora " + segno);
            Assert.Contains("sap " + segno, File.ReadAllText(Path.Combine(cartella, "saprolling.log")));
            // The printer log is written in its own printer subfolder, not next to the other two
            // files.
            Assert.Contains("stampa " + segno, File.ReadAllText(Path.Combine(cartella, "printer", "prolling.log")));
            Assert.Contains("ancora " + segno, File.ReadAllText(Path.Combine(cartella, "rolling.log")));
        }

        [Fact]
        public void NuoviCodiciArticoloSap()
        {
            ArticoliBL articoli = BL<ArticoliBL>();
            string primo = articoli.GetNewSAPItemCode();
            string secondo = articoli.GetNewSAPItemCode();
            Assert.Matches("^A[0-9]{6}$", primo);
            // Substring(1) drops the leading A, so two codes in a row differ by exactly one. For
            // example, A000123 must be followed by A000124.
            Assert.Equal(int.Parse(primo.Substring(1)) + 1, int.Parse(secondo.Substring(1)));
        }

        [Fact]
        public void ProprietaScritteAggiornateECancellate()
        {
            // The key takes 8 hex digits from a new GUID, so each run writes a property that no
            // other run uses.
            string chiave = "TEST_" + Guid.NewGuid().ToString("N").Substring(0, 8);
            DBProperties prop = DBProperties.GetInstance();
            using (SqlConnection cn = new SqlConnection(Azienda))
            {
            cn.Open();
            // LoadConfiguration fills the instance's DataTable from this connection. All the edits
            // below go through that table and are saved with WriteValues.
            prop.LoadConfiguration(cn);
            DataTable dt = prop.GetDataTable;
            // The new ID is the largest existing ID plus one, or 1 when the table is empty because
            // of DefaultIfEmpty(0). For example, existing IDs 1, 4 and 7 give 8. The values are
            // positional, so their order must match the table's columns.
            dt.Rows.Add(dt.Rows.Cast<DataRow>().Select(r => (int)r["ID"]).DefaultIfEmpty(0).Max() + 1, "Cassa", "02", chiave, "uno");
            prop.WriteValues();
            // Single throws unless exactly one row has the key. The GUID-based key makes that row
            // unique.
            DataRow riga = dt.Rows.Cast<DataRow>().Single(r => (string)r["Chiave"] == chiave);
            riga["Valore"] = "due";
            prop.WriteValues();
            Assert.Equal("due", Valore(chiave));
            // Delete only marks the row as deleted. The next WriteValues is what must remove it
            // from PELBEVO_PROP.
            riga.Delete();
            prop.WriteValues();
            Assert.Null(Valore(chiave));
            }
        }

        /// <summary>
        /// Returns the stored value for the key. ExecuteScalar gives null when no row matches,
        /// which is what the deletion check relies on.
        /// </summary>
        private static object Valore(string chiave)
        {
            using (SqlConnection cn = new SqlConnection(Azienda))
            {
                cn.Open();
                SqlCommand cmd = new SqlCommand("SELECT Valore FROM PELBEVO_PROP WHERE Chiave = @c", cn);
                cmd.Parameters.AddWithValue("@c", chiave);
                return cmd.ExecuteScalar();
            }
        }

        [Fact]
        public void EtichetteDalleGiacenzeDiUnaStampa()
        {
            long ticks = DateTime.Now.Ticks;
            // The list number falls in 800000 to 899999. For example, ticks ending in 12345 give
            // 812345. The same ticks value is also the TICK key of the temporary stock row seeded
            // below.
            int lista = (int)(ticks % 100000) + 800000;
            // @p0 is used twice, so the list's DOCENTRY and DocNum are both the list number.
            Esegui("INSERT INTO PELBEVO_LISTA_T (DOCENTRY, CardCode, CardName, DocDate, DocNum, objtype, almagaz) VALUES (@p0, 'F00001', 'Tessuti Lombardi S.p.A.', GETDATE(), @p0, '10001', '02')", lista);
            Esegui("INSERT INTO PELBEVO_DOCMIS_LISTE (DOCENTRY, INDTAG, ItemCode, LineNum, ObjType, Quantity, QtaNum) VALUES (@p0, 2, '100003', 0, 10001, 1, 1)", lista);
            Esegui("INSERT INTO PELBEVO_TMP_REP_VENDETT (TICK, ItemCode, IndTag, CodMagazzino, Qta) VALUES (@p0, '100003', 2, '02', 1)", ticks);

            EtichetteBL bl = BL<EtichetteBL>();
            // A result of 0 means no labels were prepared. Any other value is the TICKS key of the
            // barcode rows in PELBEVO_TmpBcode, which the query below reads.
            long etichette = bl.PrepareLabelsFromGiacenze(ticks, 1, 2, 10001, -1, -1, "", "");
            // On failure, the assert message lists the business object's last validation errors.
            Assert.True(etichette != 0, string.Join(" ", bl.GetLastValidationErrors().Select(e => e.ErrorDescription)));
            using (SqlConnection cn = new SqlConnection(Azienda))
            {
                cn.Open();
                SqlCommand cmd = new SqlCommand("SELECT BARCODE FROM PELBEVO_TmpBcode WHERE TICKS = @t AND ITEMCODE = '100003'", cn);
                cmd.Parameters.AddWithValue("@t", etichette);
                Assert.Equal("8001234000028", cmd.ExecuteScalar());
            }
        }

        [Fact]
        public void GiorniDiAcquistoDellAttivitaMarketing()
        {
            MarketingBL marketing = BL<MarketingBL>();
            // Clear runs before the day lists are set, so earlier state in the object cannot leak
            // into the lists or the activity saved below.
            marketing.Clear();
            marketing.SetYesDayList(new List<string> { "1", "3" });
            marketing.SetNoDayList(new List<string> { "7" });
            Assert.Equal(new[] { "1", "3" }, marketing.GetYesDayList());
            Assert.Equal(new[] { "7" }, marketing.GetNoDayList());

            MarketingActivity attivita = marketing.oMarketing;
            // The code is MK followed by up to 8 digits taken from the clock.
            attivita.MktgCode = "MK" + DateTime.Now.Ticks % 100000000;
            attivita.MktgDescription = "Giorni di acquisto";
            attivita.NamesList = new List<string> { "Rossi", "Bianchi" };
            marketing.SaveActivity(attivita);
            using (SqlConnection cn = new SqlConnection(Azienda))
            {
                cn.Open();
                SqlCommand cmd = new SqlCommand("SELECT NamesList, DayWeekPrc, DayWeekNotprc FROM PELBEVO_MKTG_T WHERE MKTGCODE = @c", cn);
                cmd.Parameters.AddWithValue("@c", attivita.MktgCode);
                using (SqlDataReader dr = cmd.ExecuteReader())
                {
                    Assert.True(dr.Read());
                    // The names and both day lists are stored as comma-joined text with no spaces.
                    Assert.Equal("Rossi,Bianchi", dr.GetString(0));
                    Assert.Equal("1,3", dr.GetString(1));
                    Assert.Equal("7", dr.GetString(2));
                }
            }
        }

        [Fact]
        public void AutorizzazioniDiUnRepartoGiaPresenteSenzaPermessi()
        {
            // The department code is R followed by up to 6 digits from the clock. The department
            // is inserted with no permissions, which is the case this test covers.
            string reparto = "R" + DateTime.Now.Ticks % 1000000;
            Esegui("INSERT INTO PELBEVO_RETAIL_DEPARTMENT (Code, Name) VALUES (@p0, 'Reparto di prova')", reparto);
            AutorizzazioniBL autorizzazioni = BLManagerTests.Manager().GetBusinessManager<AutorizzazioniBL>();
            autorizzazioni.SetDatabase(new SqlDatabase(Azienda));
            List<Autorizzazione> lista = new List<Autorizzazione> { new Autorizzazione { Chiave = Funzione.MOVMAG, Valore = "Y" } };
            // The update must succeed for a department that already exists but has no permission
            // rows. If it fails, the validation errors become the assert message.
            Assert.True(autorizzazioni.UpdateAutorizzazioniReparto(lista, reparto), string.Join(" ", autorizzazioni.GetLastValidationErrors().Select(e => e.ErrorDescription)));
            // Assert.Single returns the one element, so the department must end up with exactly
            // one permission, MOVMAG.
            Assert.Equal(Funzione.MOVMAG, Assert.Single(autorizzazioni.GetAutorizzazioniReparto(reparto)).Chiave);
        }
    }
}
