/*
 * UpdatesSql runs single scalar SQL statements with positional @p0, @p1... parameters, sending
 * null as SQL NULL. It inserts update packages into SBODEMO and reads their sync state from
 * BELVATRO_COMMON for the test client's Soaid. UpdatesTests drives IUpdates through the running
 * server. It lists packages, downloads them in chunks and reports downloaded, applied or failed,
 * then checks the rows the server wrote. Descriptions carry a Guid so rows from earlier runs never
 * match. PluginsTests reads the demo plugin of store 02 through IPlugins.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Text;
using BelvaTro.Services.Beans;
using BelvaTro.Services.Server;
using Xunit;
using static BelvaTro.Tests.ServerFixture;

namespace BelvaTro.Tests
{
    /// <summary>
    /// Comandi SQL dei test sui database dimostrativi: righe che l'amministratore inserisce e stati da leggere.
    /// </summary>
    internal static class UpdatesSql
    {
        public static object Sql(string database, string testo, params object[] valori)
        {
            using (SqlConnection cn = new SqlConnection(SqlServerFixture.ConnectionString(database)))
            {
                cn.Open();
                SqlCommand cmd = new SqlCommand(testo, cn);
                for (int i = 0; i < valori.Length; i++)
                    cmd.Parameters.AddWithValue("@p" + i, valori[i] ?? DBNull.Value);
                return cmd.ExecuteScalar();
            }
        }

        /// <summary>
        /// Un pacchetto di aggiornamento dell'azienda SBODEMO (soaId null = per tutti i client); restituisce il suo ID.
        /// </summary>
        public static int Pacchetto(string tipo, object soaId, string descrizione, byte[] dati)
        {
            Sql("SBODEMO", "INSERT INTO PELBEVO_PACKUPDATE (SoaId, Tipo, Descrizione, Versione, NomeFile, Pacchetto, DataCreazione) " +
                "VALUES (@p0, @p1, @p2, '9.9', 'pacchetto.bin', @p3, GETDATE())", soaId, tipo, descrizione, dati);
            // Descriptions are unique per call, so MAX(ID) for this description is the row just
            // inserted.
            return Convert.ToInt32(Sql("SBODEMO", "SELECT MAX(ID) FROM PELBEVO_PACKUPDATE WHERE Descrizione = @p0", descrizione));
        }

        public static string StatoComune(int idUpdate)
        {
            // Returns the downloaded flag and the applied flag followed by '|' and the error text,
            // e.g. "YN|" when downloaded but not applied. With no state row the scalar is null, so
            // the cast returns null.
            return (string)Sql("BELVATRO_COMMON", "SELECT CONCAT(Scaricato, Applicato, '|', ISNULL(Errore, '')) FROM PELBEVO_SYNC_PACK " +
                "WHERE SOA_ID = @p0 AND Azienda = 'SBODEMO' AND IDUpdate = @p1", Soaid, idUpdate);
        }
    }

    /// <summary>
    /// Aggiornamenti attraverso il server in esecuzione, con il contratto IUpdates.
    /// </summary>
    [Collection("server")]
    public class UpdatesTests
    {
        private readonly IUpdates updates;
        private readonly string token;

        public UpdatesTests(ServerFixture server)
        {
            updates = server.Canale<IUpdates>("Updates");
            token = server.Entra();
        }

        /// <summary>
        /// Random content lets the reassembled chunks be compared byte by byte against the
        /// original.
        /// </summary>
        private static byte[] Byte(int n)
        {
            byte[] dati = new byte[n];
            new Random().NextBytes(dati);
            return dati;
        }

        [Fact]
        public void CreateSwUpdateMetteIlSoftwareDellAziendaNelFileDaScaricare()
        {
            // Pubblica: senza token.
            CreateSwUpdateResult res = updates.CreateSwUpdate("SBODEMO");
            Assert.True(res.Result, res.Message);
            Assert.Equal("http://127.0.0.1:8734/SBODEMO/BelvaTroPOS-1.0.1.txt", res.Uri);
            // The server writes the file under its own Debug output folder, and the returned Uri
            // points at it.
            string file = Path.Combine(SqlServerFixture.Radice, "BelvaTro.Services.Server", "bin", "Debug", "SwUpdates", "SBODEMO", "BelvaTroPOS-1.0.1.txt");
            Assert.Equal("BelvaTro POS 1.0.1\n", File.ReadAllText(file));

            // An unknown company gives Result false, no Uri and a non-empty message.
            CreateSwUpdateResult nessuna = updates.CreateSwUpdate("AZIENDA_INESISTENTE");
            Assert.False(nessuna.Result);
            Assert.Null(nessuna.Uri);
            Assert.False(string.IsNullOrEmpty(nessuna.Message));
        }

        [Fact]
        public void ElencoScaricamentoInDuePartiEStatiDegliAggiornamenti()
        {
            string desc = "Aggiornamento " + Guid.NewGuid().ToString("N");
            byte[] dati = Byte(10);
            int id = UpdatesSql.Pacchetto("DB", Soaid, desc, dati);
            // A second package for the same client, used later as the one that fails.
            int altro = UpdatesSql.Pacchetto("DB", Soaid, desc + " bis", Byte(3));

            PackUpdate[] elenco = ConToken(updates, token, () => updates.GetUpdates());
            PackUpdate pack = Assert.Single(elenco, p => p.IDUpdate == id);
            Assert.Equal(desc, pack.Descrizione);
            // Size is the package's byte length, 10 here.
            Assert.Equal(10, pack.Size);
            Assert.Contains(elenco, p => p.IDUpdate == altro);

            PartialUpdate prima = ConToken(updates, token, () => updates.GetPartialUpdate(id, 0, 6));
            // Offsets 0 and 6 with length 6 cover the 10 bytes: the first chunk has 6 and is not
            // completed, the second has the last 4 and completes.
            PartialUpdate seconda = ConToken(updates, token, () => updates.GetPartialUpdate(id, 6, 6));
            Assert.False(prima.Completed);
            Assert.True(seconda.Completed);
            Assert.Equal(6, seconda.StartPos);
            Assert.Equal(dati, prima.Data.Concat(seconda.Data).ToArray());

            // The void service call is wrapped in a lambda that returns 0 so it fits ConToken.
            ConToken(updates, token, () => { updates.UpdateDownloaded(id); return 0; });
            Assert.Equal("YN|", UpdatesSql.StatoComune(id));
            ConToken(updates, token, () => { updates.UpdateApplied(id, DateTime.Now); return 0; });
            ConToken(updates, token, () => { updates.UpdateFault(altro, DateTime.Now, "disco pieno"); return 0; });
            Assert.Equal("YY|", UpdatesSql.StatoComune(id));
            // A fault leaves both flags at N and records the message after '|'.
            Assert.Equal("NN|disco pieno", UpdatesSql.StatoComune(altro));

            // L'applicato non è più da scaricare, quello fallito sì.
            elenco = ConToken(updates, token, () => updates.GetUpdates());
            Assert.DoesNotContain(elenco, p => p.IDUpdate == id);
            Assert.Contains(elenco, p => p.IDUpdate == altro);
        }

        [Fact]
        public void GetSwUpdatesDaIlSoftwarePiuRecenteDelClient()
        {
            string desc = "POS " + Guid.NewGuid().ToString("N");
            int id = UpdatesSql.Pacchetto("SW", Soaid, desc, Byte(5));
            // The newest SW package of this client is the one just inserted.
            PackUpdate sw = ConToken(updates, token, () => updates.GetSwUpdates());
            Assert.Equal(id, sw.IDUpdate);
            Assert.Equal(desc, sw.Descrizione);
            // SW packages are kept out of the GetUpdates list.
            Assert.DoesNotContain(ConToken(updates, token, () => updates.GetUpdates()), p => p.IDUpdate == id);
        }

        [Fact]
        public void PartiOltreLaFineFuoriLimiteODiAltriClient()
        {
            int id = UpdatesSql.Pacchetto("DB", Soaid, "Parti " + Guid.NewGuid().ToString("N"), Byte(4));
            PartialUpdate intera = ConToken(updates, token, () => updates.GetPartialUpdate(id, 0, 4));
            Assert.True(intera.Completed);
            Assert.Equal(4, intera.Data.Length);
            // A start equal to the length, with any length, returns no data and reports completed.
            PartialUpdate oltre = ConToken(updates, token, () => updates.GetPartialUpdate(id, 4, 100));
            Assert.Empty(oltre.Data);
            Assert.True(oltre.Completed);
            // A negative start or a zero length is rejected with an error.
            Assert.Contains("non valida", Errore(() => ConToken(updates, token, () => updates.GetPartialUpdate(id, -1, 4))));
            Assert.Contains("non valida", Errore(() => ConToken(updates, token, () => updates.GetPartialUpdate(id, 0, 0))));

            // A package for client 99 is invisible to this client. It is not listed and cannot be
            // downloaded, and no state row is written.
            int altrui = UpdatesSql.Pacchetto("DB", 99, "Altrui " + Guid.NewGuid().ToString("N"), Byte(4));
            Assert.DoesNotContain(ConToken(updates, token, () => updates.GetUpdates()), p => p.IDUpdate == altrui);
            Assert.Contains("non trovato", Errore(() => ConToken(updates, token, () => updates.GetPartialUpdate(altrui, 0, 4))));
            Assert.Contains("non trovato", Errore(() => ConToken(updates, token, () => { updates.UpdateDownloaded(altrui); return 0; })));
            Assert.Null(UpdatesSql.StatoComune(altrui));
        }

        [Fact]
        public void PacchettoPerTuttiIClientStatoSoloNelDatabaseComune()
        {
            // A null soaId makes the package apply to all clients.
            int id = UpdatesSql.Pacchetto("DB", null, "Tutti " + Guid.NewGuid().ToString("N"), Byte(4));
            Assert.Equal(4, ConToken(updates, token, () => updates.GetPartialUpdate(id, 0, 4)).Data.Length);
            ConToken(updates, token, () => { updates.UpdateApplied(id, DateTime.Now); return 0; });
            Assert.Equal("NY|", UpdatesSql.StatoComune(id));
            // Applying a package meant for all clients writes only the common state row; the
            // package's own Applicato column stays NULL.
            Assert.Equal(DBNull.Value, UpdatesSql.Sql("SBODEMO", "SELECT Applicato FROM PELBEVO_PACKUPDATE WHERE ID = @p0", id));
            // UpdatesBLmineZo (004) non filtra con il database comune: il pacchetto per tutti resta nell'elenco.
            Assert.Contains(ConToken(updates, token, () => updates.GetUpdates()), p => p.IDUpdate == id);
        }
    }

    /// <summary>
    /// Plugin attraverso il server in esecuzione, con il contratto IPlugins: il plugin dimostrativo del negozio 02.
    /// </summary>
    [Collection("server")]
    public class PluginsTests
    {
        private readonly IPlugins plugins;
        private readonly string token;

        public PluginsTests(ServerFixture server)
        {
            plugins = server.Canale<IPlugins>("Plugins");
            token = server.Entra();
        }

        [Fact]
        public void CheckPluginsElencaNomeEVersione()
        {
            // Maps each plugin name to its version.
            Dictionary<string, string> elenco = ConToken(plugins, token, () => plugins.CheckPlugins());
            Assert.Equal("1.0", elenco["EtichetteNegozio"]);
        }

        [Fact]
        public void GetPluginRestituisceIlBlob()
        {
            DataTable dt = Richiesta.Risposta(ConToken(plugins, token, () => plugins.GetPlugin("EtichetteNegozio")));
            DataRow riga = Assert.Single(dt.Rows.Cast<DataRow>());
            // The blob is compared as ASCII bytes with the demo plugin content.
            Assert.Equal("PLUGIN-ETICHETTE\n", Encoding.ASCII.GetString((byte[])riga["PluginBlob"]));
            Assert.Equal("02", riga["WhsCode"]);
        }

        [Fact]
        public void CheckPluginsGlobalSenzaBlob()
        {
            DataTable dt = Richiesta.Risposta(ConToken(plugins, token, () => plugins.CheckPluginsGlobal()));
            DataRow riga = dt.Rows.Cast<DataRow>().Single(r => (string)r["PluginName"] == "EtichetteNegozio");
            // The global check returns the DLL name but no blob.
            Assert.Equal(DBNull.Value, riga["PluginBlob"]);
            Assert.Equal("BelvaTro.Plugin.Etichette.dll", riga["PluginDLL"]);
        }
    }
}
