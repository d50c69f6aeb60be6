/*
 * Checks that rerunning the add-on's database initialization restores exactly one dropped column
 * and one dropped table, and changes no other column. It removes PELBEVO_CARD.email and the
 * PELBEVO_Config2 table, takes a snapshot of every user-table column with Colonne, and runs the
 * example executable as a separate process. It then compares a new snapshot with the old one plus
 * the three expected columns. The class is in the xUnit "server" collection, so it never runs in
 * parallel with the other tests there that use the same database.
 */
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace BelvaTro.Tests
{
    /// <summary>
    /// Il lavoro "inizializza il database" dell'add-on (GestInitDB) eseguito dall'esempio che fa la parte di SAP.
    /// </summary>
    [Collection("server")]
    public class AddOnTests
    {
        /// <summary>
        /// Returns every user-table column (type 'U') as "TABLE.COLUMN", upper-cased so case is
        /// ignored. For example, column chiave of PELBEVO_Config2 becomes "PELBEVO_CONFIG2.CHIAVE".
        /// </summary>
        private static List<string> Colonne(SqlConnection cn)
        {
            List<string> colonne = new List<string>();
            using (SqlDataReader dr = new SqlCommand("SELECT o.name, c.name FROM sys.columns c JOIN sys.objects o ON o.object_id = c.object_id WHERE o.type = 'U' ORDER BY o.name, c.name", cn).ExecuteReader())
                while (dr.Read())
                    colonne.Add(dr.GetString(0).ToUpper() + "." + dr.GetString(1).ToUpper());
            return colonne;
        }

        [Fact]
        public void LaNuovaInizializzazioneAggiungeLaColonnaMancanteENonCambiaAltro()
        {
            List<string> prima;
            using (SqlConnection cn = new SqlConnection(SqlServerFixture.ConnectionString("SBODEMO")))
            {
                cn.Open();
                // Both objects must exist when the test starts, because ExecuteNonQuery throws if
                // the column or table is already gone.
                new SqlCommand("ALTER TABLE PELBEVO_CARD DROP COLUMN email", cn).ExecuteNonQuery();
                new SqlCommand("DROP TABLE PELBEVO_Config2", cn).ExecuteNonQuery();
                // The snapshot is taken after the drops, so adding the three restored columns to
                // it gives the expected result.
                prima = Colonne(cn);
            }

            string exe = Path.Combine(SqlServerFixture.Radice, "examples", "SapAddOn", "bin", "Debug", "SapAddOn.exe");
            // con le impostazioni del 4S che l'amministratore rimette nella tabella ricreata, come la demo
            string impostazioni = " \"MINEZOSBODEMO=" + SqlServerFixture.ConnectionString("MINEZO_SBODEMO") + "\" \"MINEZOMOVSBODEMO="
                + SqlServerFixture.ConnectionString("MINEZOMOV_SBODEMO") + "\" MINEZO_SALTANEGATIVI=YES";
            // xvfb-run gives the process a virtual display, and -a picks a free one. The arguments
            // are the server address, company database, user and password, followed by quoted
            // key=value settings.
            ProcessStartInfo psi = new ProcessStartInfo("xvfb-run", "-a mono \"" + exe + "\" 127.0.0.1 SBODEMO sa belvatro" + impostazioni) { UseShellExecute = false, RedirectStandardOutput = true };
            string uscita;
            int codice;
            using (Process p = Process.Start(psi))
            {
                // Reading standard output to the end before WaitForExit keeps the child from
                // blocking on a full pipe.
                uscita = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                codice = p.ExitCode;
            }

            Assert.Contains("Password vuota: rifiutata, nessun oggetto creato", uscita);
            Assert.Contains("Inizializzazione: terminata", uscita);
            // The printed output is the failure message, so a nonzero exit code shows what the
            // add-on reported.
            Assert.True(codice == 0, uscita);
            prima.AddRange(new[] { "PELBEVO_CARD.EMAIL", "PELBEVO_CONFIG2.CHIAVE", "PELBEVO_CONFIG2.VALORE" });
            // Both lists are sorted ordinally and compared in order, so any missing, extra or
            // renamed column fails the assertion.
            prima.Sort(System.StringComparer.Ordinal);
            using (SqlConnection cn = new SqlConnection(SqlServerFixture.ConnectionString("SBODEMO")))
            {
                cn.Open();
                List<string> dopo = Colonne(cn);
                dopo.Sort(System.StringComparer.Ordinal);
                Assert.Equal(prima, dopo);
            }
        }
    }
}
