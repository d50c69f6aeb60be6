/*
 * Runs the session tests against a live server process and gives them helpers for talking to it.
 * The constructor prepares the demo database, starts the server executable under mono and blocks
 * until the server's monitor page answers over HTTP. Tests then open WCF channels with Canale and
 * wrap each call in ConToken, which attaches the session token as a message header. Entra chains
 * the calls in the order the server needs: open a session, set a registration code, request a
 * connection, then log in with the answer computed by Risposta. Because of ServerCollection, a
 * single instance serves every test in the "server" collection.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Threading;
using BelvaTro.Common;
using BelvaTro.Services.Server;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BelvaTro.Tests
{
    /// <summary>
    /// Prepara il database dimostrativo (stubs/demo-setup.sh) e avvia il server WCF sotto Mono, come il comando del README.
    /// </summary>
    public class ServerFixture : IDisposable
    {
        public const string Indirizzo = "http://127.0.0.1:8733/";
        /// <summary>
        /// Entra and the tests use this client id and its SOA password whenever they don't register
        /// a client of their own.
        /// </summary>
        public const int Soaid = 1;
        public const string PasswordSoa = "demo-soa";
        private readonly Process server;

        public ServerFixture()
        {
            // The database must be ready before the server starts, so the setup script runs first.
            SqlServerFixture.Esegui("bash", "stubs/demo-setup.sh");
            string exe = Path.Combine(SqlServerFixture.Radice, "BelvaTro.Services.Server", "bin", "Debug", "BelvaTro.Services.Server.exe");
            string log = Path.Combine(Path.GetTempPath(), "belvatro-server.log");
            // With exec, bash is replaced by mono, so the Process handle is the server itself and
            // Kill in Dispose stops it. Output and errors go to the temp log.
            ProcessStartInfo psi = new ProcessStartInfo("bash", "-c \"exec mono '" + exe + "' > '" + log + "' 2>&1\"") { UseShellExecute = false };
            psi.EnvironmentVariables["MONO_IOMAP"] = "all";
            server = Process.Start(psi);
            // With 120 as the bound there are up to 121 attempts 500 ms apart, about 60 s. At i =
            // 120, or once the server has exited, the filter is false and the WebException
            // escapes, so the fixture fails to build.
            for (int i = 0; ; i++)
            {
                try
                {
                    new WebClient().DownloadString(Indirizzo + "monitor/View");
                    break;
                }
                catch (WebException) when (i < 120 && !server.HasExited)
                {
                    Thread.Sleep(500);
                }
            }
        }

        public T Canale<T>(string servizio)
        {
            // Raising MaxReceivedMessageSize removes the binding's default size limit on replies.
            BasicHttpBinding binding = new BasicHttpBinding { MaxReceivedMessageSize = int.MaxValue };
            return new ChannelFactory<T>(binding, new EndpointAddress(Indirizzo + servizio + "/")).CreateChannel();
        }

        public static string Risposta(int[] sequenza, string codice)
        {
            // The string the server checks is built from the sequence returned by
            // ConnectionRequest and the registration code, then encrypted with itself as the key.
            string testo = SysUtils.GetIndexedString(sequenza, codice);
            return EncryptionUtils.EncryptString(testo, testo);
        }

        /// <summary>
        /// Registra il client con un nuovo codice e lo fa entrare; restituisce il token della sessione.
        /// </summary>
        public string Entra(int soaid = Soaid, string passwordSoa = PasswordSoa)
        {
            BelvaTro.Services.Server.ISession session = Canale<BelvaTro.Services.Server.ISession>("Session");
            IRegistration registration = Canale<IRegistration>("Registration");
            IConnection connection = Canale<IConnection>("Connection");
            string codice = "REG-" + Guid.NewGuid().ToString("N");
            string token = session.OpenSession(soaid);
            // ConToken needs a return value, so void calls return a dummy 0.
            ConToken(registration, token, () => { registration.SetRegistrationCode(soaid, passwordSoa, codice); return 0; });
            int[] sequenza = ConToken(connection, token, () => connection.ConnectionRequest(soaid));
            Assert.True(ConToken(connection, token, () => connection.Login(Risposta(sequenza, codice))).Result);
            return token;
        }

        /// <summary>
        /// Chiamata con l'intestazione "token" che il server legge in SessionDispatchMessageInspector.
        /// </summary>
        public static R ConToken<R>(object canale, string token, Func<R> chiamata)
        {
            // The scope binds OperationContext.Current to this channel, so the header reaches only
            // calls made inside it.
            using (new OperationContextScope((IContextChannel)canale))
            {
                // A null token sends the call with no header, for tests of calls made without a
                // session.
                if (token != null)
                    OperationContext.Current.OutgoingMessageHeaders.Add(MessageHeader.CreateHeader("token", "ns", token));
                return chiamata();
            }
        }

        public static string Errore(Action chiamata)
        {
            // ThrowsAny also accepts the generic FaultException<T>, and the test fails if no fault
            // is thrown.
            FaultException ex = Assert.ThrowsAny<FaultException>(chiamata);
            return ex.Message;
        }

        public void Dispose()
        {
            // Kill runs only if the server has not already exited, for example after it stopped
            // during startup.
            if (!server.HasExited)
                server.Kill();
        }
    }

    /// <summary>
    /// Sharing one fixture per collection starts the server once for all tests that join "server".
    /// </summary>
    [CollectionDefinition("server")]
    public class ServerCollection : ICollectionFixture<ServerFixture>
    {
    }
}
