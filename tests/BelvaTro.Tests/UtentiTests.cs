/*
 * Exercises the IUtenti service of the running server for retail users: password verification,
 * password change, reset and password status. Each test that changes a password first creates its
 * own user in PELBEVO_RETAIL_USER of the SBODEMO database through NuovoUtente, so tests never
 * share a user. Every service call goes through ConToken, with the channel and token taken in the
 * constructor. Results are checked through the service's return codes and through direct SQL on
 * the password history and log tables.
 */
using System;
using BelvaTro.Services.Server;
using Xunit;
using static BelvaTro.Tests.ServerFixture;

namespace BelvaTro.Tests
{
    /// <summary>
    /// Utenti retail e password attraverso il server in esecuzione, con il contratto IUtenti.
    /// </summary>
    [Collection("server")]
    public class UtentiTests
    {
        private readonly IUtenti utenti;
        private readonly string token;

        /// <summary>
        /// xUnit builds a new instance for every test, so each test gets its own Utenti channel
        /// from the fixture and a token from Entra.
        /// </summary>
        public UtentiTests(ServerFixture server)
        {
            utenti = server.Canale<IUtenti>("Utenti");
            token = server.Entra();
        }

        /// <summary>
        /// Un utente del negozio 02 come lo inserisce l'amministratore: password data da lui, da cambiare (DataPwd vuota).
        /// </summary>
        private static string NuovoUtente(string password, string attivo = "Y")
        {
            // Richiesta.NuovoCodice with the U prefix supplies the user code. The insert sets no
            // password date, and for such a user GetStatoPassword returns -2 until the first
            // CambiaPassword.
            string codice = Richiesta.NuovoCodice("U");
            UpdatesSql.Sql("SBODEMO", "INSERT INTO PELBEVO_RETAIL_USER (UserCode, UserName, Password, WhsCode, Attivo) VALUES (@p0, 'Utente di prova', @p1, '02', @p2)",
                codice, password, attivo);
            return codice;
        }

        private bool Verifica(string userCode, string password)
        {
            // Packs one row into the table bytes that VerificaUtente reads: user, password, the
            // using user CASSA02 and a note. A false result covers a wrong password, an unknown
            // user and an inactive user alike.
            byte[] dati = Richiesta.Tabella(new[] { "UserCode", "Password", "UserUtilizzo", "Note" }, new object[] { userCode, password, "CASSA02", "autorizzazione reso" });
            return ConToken(utenti, token, () => utenti.VerificaUtente(dati));
        }

        [Fact]
        public void VerificaUtenteConPasswordGiustaESbagliata()
        {
            // CASSA02 already exists with password cassa02. The unknown NESSUNO yields false
            // rather than an error.
            Assert.True(Verifica("CASSA02", "cassa02"));
            Assert.False(Verifica("CASSA02", "sbagliata"));
            Assert.False(Verifica("NESSUNO", "cassa02"));
        }

        [Fact]
        public void CambiaPasswordERifiutaLaVecchiaSbagliata()
        {
            string utente = NuovoUtente("iniziale1");
            // A wrong old password returns 0 and leaves the initial password valid.
            Assert.Equal(0, ConToken(utenti, token, () => utenti.CambiaPassword(utente, "sbagliata", "nuova-1")));
            Assert.True(Verifica(utente, "iniziale1"));

            // With the right old password the call returns 1. Afterwards only the new password
            // verifies, and PELBEVO_RETAIL_USER_PWD keeps the previous password as history.
            Assert.Equal(1, ConToken(utenti, token, () => utenti.CambiaPassword(utente, "iniziale1", "nuova-1")));
            Assert.True(Verifica(utente, "nuova-1"));
            Assert.False(Verifica(utente, "iniziale1"));
            Assert.Equal("iniziale1", UpdatesSql.Sql("SBODEMO", "SELECT Password FROM PELBEVO_RETAIL_USER_PWD WHERE UserCode = @p0", utente));
        }

        [Fact]
        public void GetStatoPasswordDopoCambioEReset()
        {
            string utente = NuovoUtente("iniziale2");
            // Status is -2 before any change and 1 once the user has chosen a password.
            Assert.Equal(-2, ConToken(utenti, token, () => utenti.GetStatoPassword(utente)));
            Assert.Equal(1, ConToken(utenti, token, () => utenti.CambiaPassword(utente, "iniziale2", "scelta-2")));
            Assert.Equal(1, ConToken(utenti, token, () => utenti.GetStatoPassword(utente)));
        }

        [Fact]
        public void ResetPasswordForzaIlCambio()
        {
            string utente = NuovoUtente("iniziale3");
            Assert.Equal(1, ConToken(utenti, token, () => utenti.CambiaPassword(utente, "iniziale3", "scelta-3")));
            // A reset returns 1, puts the status back to -2 so a new change is required, and
            // leaves the reset password valid. The log then holds two rows for the user, as many
            // as the change and the reset together.
            Assert.Equal(1, ConToken(utenti, token, () => utenti.ResetPassword(utente, "azzerata-3")));
            Assert.Equal(-2, ConToken(utenti, token, () => utenti.GetStatoPassword(utente)));
            Assert.True(Verifica(utente, "azzerata-3"));
            Assert.Equal(2, Convert.ToInt32(UpdatesSql.Sql("SBODEMO", "SELECT COUNT(*) FROM SYS_RETAIL_USER_PWDLOG WHERE UserCode = @p0", utente)));
        }

        [Fact]
        public void PasswordNonValideEUtentiInesistentiONonAttivi()
        {
            string utente = NuovoUtente("iniziale4");
            // CambiaPassword returns -1 when the new password equals the old one, equals the user
            // code in lower case, or is blank.
            Assert.Equal(-1, ConToken(utenti, token, () => utenti.CambiaPassword(utente, "iniziale4", "iniziale4")));
            Assert.Equal(-1, ConToken(utenti, token, () => utenti.CambiaPassword(utente, "iniziale4", utente.ToLower())));
            Assert.Equal(-1, ConToken(utenti, token, () => utenti.CambiaPassword(utente, "iniziale4", " ")));
            Assert.Equal(1, ConToken(utenti, token, () => utenti.CambiaPassword(utente, "iniziale4", "seconda-4")));
            // Una password già usata non torna, nemmeno con il reset.
            Assert.Equal(-1, ConToken(utenti, token, () => utenti.CambiaPassword(utente, "seconda-4", "iniziale4")));
            Assert.Equal(-1, ConToken(utenti, token, () => utenti.ResetPassword(utente, "iniziale4")));
            Assert.Equal(1, ConToken(utenti, token, () => utenti.GetStatoPassword(utente)));

            // For an unknown user the status is -1, while change and reset both return 0. An
            // inactive user (Attivo N) fails verification and also has status -1.
            Assert.Equal(-1, ConToken(utenti, token, () => utenti.GetStatoPassword("NESSUNO")));
            Assert.Equal(0, ConToken(utenti, token, () => utenti.CambiaPassword("NESSUNO", "a", "b")));
            Assert.Equal(0, ConToken(utenti, token, () => utenti.ResetPassword("NESSUNO", "b")));

            string spento = NuovoUtente("iniziale5", "N");
            Assert.False(Verifica(spento, "iniziale5"));
            Assert.Equal(-1, ConToken(utenti, token, () => utenti.GetStatoPassword(spento)));
        }
    }
}
