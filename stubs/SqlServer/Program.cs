// Stand-in for Microsoft SQL Server: accepts TDS connections on 127.0.0.1 and serves each with a Session on MariaDB.
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using MySqlConnector;

namespace SqlServerStandIn
{
    /// <summary>
    /// Builds the MariaDB connection string, runs Catalog.Install with it, then accepts TDS clients
    /// on loopback (port from BELVATRO_SQL_PORT, else 1433) and serves each on its own background
    /// Session thread.
    /// </summary>
    static class Program
    {
        public static string MariaDb;

        static int Main()
        {
            int port = int.TryParse(Environment.GetEnvironmentVariable("BELVATRO_SQL_PORT"), out var p) ? p : 1433;
            string sock = Environment.GetEnvironmentVariable("BELVATRO_SQL_SOCKET");
            var b = new MySqlConnectionStringBuilder
            {
                UserID = "root", CharacterSet = "utf8mb4", AllowUserVariables = true, ConvertZeroDateTime = true,
                DefaultCommandTimeout = 0, GuidFormat = MySqlGuidFormat.Char36, TreatTinyAsBoolean = true,
                IgnoreCommandTransaction = true, NoBackslashEscapes = true, AllowPublicKeyRetrieval = true, SslMode = MySqlSslMode.None, MaximumPoolSize = 400,
            };
            if (!string.IsNullOrEmpty(sock)) { b.Server = sock; b.ConnectionProtocol = MySqlConnectionProtocol.UnixSocket; }
            else { b.Server = "127.0.0.1"; b.Port = 3307; }
            MariaDb = b.ConnectionString;
            Catalog.Install(MariaDb);
            var listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start(200);
            Console.WriteLine("SQL Server stand-in listening on 127.0.0.1:" + port);
            while (true)
            {
                var client = listener.AcceptTcpClient();
                client.NoDelay = true;
                new Thread(() => new Session(client).Run()) { IsBackground = true }.Start();
            }
        }
    }
}
