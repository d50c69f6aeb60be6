/*
 * Runs the stubs/SqlServer/start.sh script, then drops and recreates an empty BELVATRO_TEST
 * database through the master catalog. Through ICollectionFixture, xUnit builds one instance and
 * shares it with every class in the "database" collection, so this setup runs once per test run.
 * Radice is found once, when the type is initialized, by walking up from the test assembly to the
 * folder that holds BelvaTro.sln. Scripts and processes run from that folder. ConnectionString is
 * static so other test classes can reach any catalog on the same server.
 */
using System;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using Microsoft.Practices.EnterpriseLibrary.Data;
using Microsoft.Practices.EnterpriseLibrary.Data.Sql;
using Xunit;

namespace BelvaTro.Tests
{
    /// <summary>
    /// Avvia una volta per esecuzione il sostituto di SQL Server (stubs/SqlServer/start.sh) e crea un database vuoto per i test.
    /// </summary>
    public class SqlServerFixture
    {
        public const string DatabaseTest = "BELVATRO_TEST";
        public static readonly string Radice = TrovaRadice();

        public SqlServerFixture()
        {
            Esegui("bash", Path.Combine(Radice, "stubs", "SqlServer", "start.sh"));
            using (SqlConnection cn = new SqlConnection(ConnectionString("master")))
            {
                cn.Open();
                // Dropping first means every run starts from an empty database whatever a previous
                // run left behind; the DB_ID guard keeps DROP from failing when the database does
                // not exist yet.
                new SqlCommand("IF DB_ID('" + DatabaseTest + "') IS NOT NULL DROP DATABASE " + DatabaseTest, cn).ExecuteNonQuery();
                new SqlCommand("CREATE DATABASE " + DatabaseTest, cn).ExecuteNonQuery();
            }
        }

        public static string ConnectionString(string database)
        {
            string porta = Environment.GetEnvironmentVariable("BELVATRO_SQL_PORT");
            return "Data Source=127.0.0.1" + (string.IsNullOrEmpty(porta) ? "" : "," + porta) + ";Initial Catalog=" + database + ";User ID=sa;Password=belvatro";
        }

        public Database Db()
        {
            return new SqlDatabase(ConnectionString(DatabaseTest));
        }

        public static void Esegui(string programma, string argomenti)
        {
            ProcessStartInfo psi = new ProcessStartInfo(programma, argomenti) { UseShellExecute = false, WorkingDirectory = Radice };
            using (Process p = Process.Start(psi))
            {
                p.WaitForExit();
                // A non-zero exit code throws, so a failing start script makes fixture
                // construction fail instead of letting tests run against no server.
                if (p.ExitCode != 0)
                    throw new Exception(programma + " " + argomenti + " è terminato con codice " + p.ExitCode);
            }
        }

        private static string TrovaRadice()
        {
            string dir = Path.GetDirectoryName(typeof(SqlServerFixture).Assembly.Location);
            // If no ancestor folder holds BelvaTro.sln, GetDirectoryName finally returns null and
            // Path.Combine throws, which fails type initialization.
            while (!File.Exists(Path.Combine(dir, "BelvaTro.sln")))
                dir = Path.GetDirectoryName(dir);
            return dir;
        }
    }

    [CollectionDefinition("database")]
    public class DatabaseCollection : ICollectionFixture<SqlServerFixture>
    {
    }
}
