/*
 * Exercises the server's session workflow through its WCF contracts: login with right and wrong
 * answers, rejection of calls made without a token or before login, client registration and
 * re-registration, client configuration, and the monitor page together with logout. Every call
 * except OpenSession goes through ConToken, so the session token rides along as a header. Each
 * test makes its own session and, where it registers anything, a unique code or user name, so the
 * tests do not depend on one another's state. One test also edits the common database directly to
 * trigger a re-registration request.
 */
using System;
using System.Data.SqlClient;
using System.Linq;
using System.Net;
using BelvaTro.Common;
using BelvaTro.Services.Beans;
using BelvaTro.Services.Server;
using Xunit;
using static BelvaTro.Tests.ServerFixture;

namespace BelvaTro.Tests
{
    /// <summary>
    /// I lavori di sessione attraverso il server in esecuzione, con i contratti del server.
    /// </summary>
    [Collection("server")]
    public class ServerTests
    {
        /// <summary>
        /// xUnit builds a new instance for every test, so each test gets new channels while sharing
        /// the one running server.
        /// </summary>
        private readonly ISession session;
        private readonly IConnection connection;
        private readonly IRegistration registration;
        private readonly ServerFixture server;

        public ServerTests(ServerFixture server)
        {
            this.server = server;
            session = server.Canale<ISession>("Session");
            connection = server.Canale<IConnection>("Connection");
            registration = server.Canale<IRegistration>("Registration");
        }

        [Fact]
        public void LoginConLaRispostaGiustaESbagliata()
        {
            // A Guid keeps the registration code unique on every run, so repeated runs never reuse
            // an earlier code.
            string codice = "REG-" + Guid.NewGuid().ToString("N");
            string token = session.OpenSession(Soaid);
            ConToken(registration, token, () => { registration.SetRegistrationCode(Soaid, PasswordSoa, codice); return 0; });
            int[] sequenza = ConToken(connection, token, () => connection.ConnectionRequest(Soaid));
            // Login depends on this shape: 22 indices, each between 0 and 44, which Risposta
            // combines with the code.
            Assert.Equal(22, sequenza.Length);
            Assert.All(sequenza, n => Assert.InRange(n, 0, 44));

            // A wrong answer comes back as Result false rather than as a fault, and the session
            // remains not logged in.
            LoginInfo sbagliata = ConToken(connection, token, () => connection.Login("risposta sbagliata"));
            Assert.False(sbagliata.Result);
            Assert.Contains("Utente non loggato", Errore(() => ConToken(connection, token, () => connection.ChkConnection())));

            // The same token can retry after a failed attempt and succeed.
            LoginInfo giusta = ConToken(connection, token, () => connection.Login(ServerFixture.Risposta(sequenza, codice)));
            Assert.True(giusta.Result, giusta.Message);
            Assert.True(ConToken(connection, token, () => connection.ChkConnection()));
        }

        [Fact]
        public void ChiamateSenzaTokenOPrimaDelLoginRifiutate()
        {
            // This channel call is made outside ConToken, so it carries no token header at all.
            Assert.Contains("Nessun session ID assegnato", Errore(() => connection.ChkConnection()));
            string token = session.OpenSession(Soaid);
            Assert.Contains("Utente non loggato", Errore(() => ConToken(connection, token, () => connection.GetDBConfiguration())));
            // ConnectionRequest checks that the SOAID exists, and this one is not in the demo
            // data.
            Assert.Contains("SOAID 987654 non trovato", Errore(() => ConToken(connection, token, () => connection.ConnectionRequest(987654))));
        }

        [Fact]
        public void RegistrazioneDeiClient()
        {
            string token = session.OpenSession(Soaid);
            Assert.Contains("Password SOA errata", Errore(() => ConToken(registration, token, () => { registration.SetRegistrationCode(Soaid, "sbagliata", "X"); return 0; })));
            // Right after the wrong-password attempt, CheckNewRegistrationRequest reports no
            // pending request for the demo client.
            Assert.False(ConToken(connection, token, () => connection.CheckNewRegistrationRequest(Soaid)));

            token = server.Entra(Soaid, PasswordSoa);
            string utente = "cassa-" + Guid.NewGuid().ToString("N").Substring(0, 8);
            // RegisterUser returns the new client's SOAID, and a second call with the same user
            // gives back that same id rather than making another client.
            int nuovo = ConToken(registration, token, () => registration.RegisterUser(utente, "pwd-cassa", "SBODEMO", "02", "BelvaTro"));
            Assert.NotEqual(Soaid, nuovo);
            Assert.Equal(nuovo, ConToken(registration, token, () => registration.RegisterUser(utente, "pwd-cassa", "SBODEMO", "02", "BelvaTro")));
            string tokenNuovo = session.OpenSession(nuovo);
            // The new client cannot request a connection until it has a registration code.
            Assert.Contains("non è stato registrato", Errore(() => ConToken(connection, tokenNuovo, () => connection.ConnectionRequest(nuovo))));
            // Entra opens its own session, so tokenNuovo is still not logged in afterwards.
            server.Entra(nuovo, "pwd-cassa");

            // L'amministratore chiede una nuova registrazione: il client la fa senza password SOA.
            using (SqlConnection cn = new SqlConnection(SqlServerFixture.ConnectionString("BELVATRO_COMMON")))
            {
                cn.Open();
                // Clearing RegistrationID is what puts the client into the state where
                // CheckNewRegistrationRequest returns true.
                SqlCommand cmd = new SqlCommand("UPDATE PELBEVO_SYNC_T SET RegistrationID = NULL WHERE SOA_ID = @soaid", cn);
                cmd.Parameters.AddWithValue("@soaid", nuovo);
                cmd.ExecuteNonQuery();
            }
            Assert.True(ConToken(connection, tokenNuovo, () => connection.CheckNewRegistrationRequest(nuovo)));
            string codice = "REG2-" + Guid.NewGuid().ToString("N");
            // Unlike SetRegistrationCode, this call takes no SOA password, and the new code then
            // works for the usual login sequence.
            ConToken(registration, tokenNuovo, () => { registration.SetNewRegistrationCode(nuovo, codice); return 0; });
            int[] sequenza = ConToken(connection, tokenNuovo, () => connection.ConnectionRequest(nuovo));
            Assert.True(ConToken(connection, tokenNuovo, () => connection.Login(ServerFixture.Risposta(sequenza, codice))).Result);
        }

        [Fact]
        public void ConfigurazioneDelClient()
        {
            string token = server.Entra(Soaid, PasswordSoa);
            DBConfiguration cfg = ConToken(connection, token, () => connection.GetDBConfiguration());
            // The expected company and warehouse are the values this test also passed to
            // RegisterUser.
            Assert.Equal(Soaid, cfg.SOAID);
            Assert.Equal("SBODEMO", cfg.Azienda);
            Assert.Equal("02", cfg.Magazzino);
            // SetClientData returns void, so the lambda returns 0.
            ConToken(connection, token, () => { connection.SetClientData(new ClientData { HostName = "cassa-test", Version = "1.0" }); return 0; });
            Assert.False(ConToken(connection, token, () => connection.CheckWipe()));
        }

        [Fact]
        public void MonitorElencaLeSessioniELogoutLeChiude()
        {
            string token = server.Entra(Soaid, PasswordSoa);
            // The monitor is read with a plain HTTP GET, with no token.
            string pagina = new WebClient().DownloadString(Indirizzo + "monitor/View");
            // The regex requires a cell holding the SOAID followed by a True cell, with any
            // whitespace between them.
            Assert.Matches(@"<td>" + Soaid + @"</td>\s*<td>True</td>", pagina);

            ConToken(connection, token, () => { connection.Logout(); return 0; });
            // After Logout, the same token is rejected exactly like a session that never logged
            // in.
            Assert.Contains("Utente non loggato", Errore(() => ConToken(connection, token, () => connection.ChkConnection())));
        }
    }
}
