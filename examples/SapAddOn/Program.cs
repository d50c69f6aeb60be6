// Example: plays SAP Business One's part around the add-on classes of 007 and runs the add-on's
// "initialise the database" job (GestInitDB). The client logs into the company database through the DI API,
// starts the add-on (its EventManager, the classes it registers, its configuration check), and the user opens
// the GestInitDB menu, answers "Si", and confirms the "init" form with a SQL login. Settings given as key=value are
// then entered as in the add-on's settings form (PELBEVO_Config.setValue, stored encrypted in PELBEVO_Config2).
// Usage: SapAddOn.exe <server> <company db> <sql user> <sql password> [key=value]...
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using BelvaTro.Common;
using BelvaTro.Common.SAP;
using SAPbouiCOM;

namespace SapAddOn
{
    static class Program
    {
        static int Main(string[] args)
        {
            try
            {
                return Run(args);
            }
            catch (Exception ex)
            {
                Console.WriteLine("Errore: " + ex.Message);
                return 1;
            }
        }

        private static int Run(string[] args)
        {
            if (args.Length < 4)
            {
                Console.Error.WriteLine("Usage: SapAddOn.exe <server> <company db> <sql user> <sql password>");
                return 2;
            }
            string logFile = Path.Combine(SysUtils.GetRunningAppPath(), "logging", "rolling.log");
            long logStart = File.Exists(logFile) ? new FileInfo(logFile).Length : 0;

            // The client: logged into the company, with its DI API company.
            var company = new SAPbobsCOM.Company
            {
                Server = args[0],
                CompanyDB = args[1],
                DbServerType = SAPbobsCOM.BoDataServerTypes.dst_MSSQL2016,
                DbUserName = args[2],
                DbPassword = args[3],
                UserName = "manager"
            };
            if (company.Connect() != 0)
            {
                Console.Error.WriteLine("Company " + args[1] + ": " + company.GetLastErrorDescription());
                return 1;
            }
            var sbo = new Application();
            sbo.Company.DICompany = company;
            sbo.Menus.Add("8192", "Strumenti", BoMenuType.mt_POPUP, 0);

            // SAP starts an add-on with the client's connection string as its first argument, and EventManager
            // reads it from there. Client and add-on are one process here, so the client registers under that string.
            SboGuiApi.Register(Environment.GetCommandLineArgs()[1], sbo);

            // The add-on's start: its event manager and the classes it registers (each adds its own menu entry).
            var eventManager = new EventManager();
            if (eventManager.SBO_app == null || eventManager.company == null)
            {
                Console.Error.WriteLine("The add-on did not connect to the client");
                return 1;
            }
            PELBEVO_Config.GetInstance().SetDatiGenerali(ref eventManager);
            var gestInitDB = new GestInitDB();
            gestInitDB.SetDatiGenerali(ref eventManager);
            eventManager.AddMenuEvent("GestInitDB", gestInitDB);
            // Without its configuration table the add-on opens the "init" form for a SQL login.
            bool initialised = gestInitDB.ChkConfigExist();

            int errors = 0;
            if (!initialised)
            {
                // A blank password is refused and nothing is built.
                Confirm(sbo, args[2], " ");
                bool refused = sbo.MessageBoxTexts.LastOrDefault() == "Specificare utente e password" && !Exists(Connection(args, args[1]), "PELBEVO_Config2");
                Console.WriteLine("Password vuota: " + (refused ? "rifiutata, nessun oggetto creato" : "NON rifiutata"));
                if (!refused) errors++;
            }

            // The user picks the menu and answers "Si" (button 1); the add-on builds on its own thread.
            sbo.MessageBoxAnswer = 1;
            int statusTexts = sbo.StatusBar.Texts.Count;
            sbo.ActivateMenuItem("GestInitDB");
            if (!WaitStatus(sbo, statusTexts, "Struttura DB creata correttamente", 600))
            {
                Console.WriteLine("Menu GestInitDB: la creazione delle strutture non è terminata");
                errors++;
            }

            if (initialised)
            {
                Console.WriteLine("Il database " + args[1] + " è già inizializzato (PELBEVO_Config2 esiste)");
            }
            else
            {
                int boxes = sbo.MessageBoxTexts.Count;
                Confirm(sbo, args[2], args[3]);
                bool done = sbo.MessageBoxTexts.Skip(boxes).Contains("Chiudere e riaprire SAP");
                Console.WriteLine("Inizializzazione: " + (done ? "terminata" : "NON terminata"));
                if (!done) errors++;
                foreach (string key in new[] { "DBUser", "DBPassword" })
                {
                    bool stored = PELBEVO_Config.GetInstance().getValue(key) != "";
                    Console.WriteLine("PELBEVO_Config2 " + key + ": " + (stored ? "salvato (cifrato)" : "MANCANTE"));
                    if (!stored) errors++;
                }
                List<string> missing = MissingObjects(args);
                Console.WriteLine("Oggetti non creati: " + missing.Count + (missing.Count > 0 ? " (" + string.Join(", ", missing) + ")" : ""));
                errors += missing.Count;
            }

            foreach (string setting in args.Skip(4))
            {
                string[] kv = setting.Split(new[] { '=' }, 2);
                bool stored = kv.Length == 2 && PELBEVO_Config.GetInstance().setValue(kv[0], kv[1]);
                Console.WriteLine("PELBEVO_Config2 " + kv[0] + ": " + (stored ? "salvato (cifrato)" : "NON salvato"));
                if (!stored) errors++;
            }

            foreach (string text in sbo.MessageBoxTexts) Console.WriteLine("MessageBox: " + text);
            List<string> logged = LoggedErrors(logFile, logStart);
            foreach (string entry in logged) Console.WriteLine("Errore: " + entry);
            errors += logged.Count;
            company.Disconnect();
            return errors == 0 ? 0 : 1;
        }

        // The user types the login into the "init" form and presses ok.
        private static void Confirm(Application sbo, string user, string password)
        {
            Form form = sbo.Forms.Item("init");
            ((EditText)form.Items.Item("sqluser").Specific).Value = user;
            ((EditText)form.Items.Item("sqlpass").Specific).Value = password;
            form.Items.Item("ok").Click();
        }

        private static bool WaitStatus(Application sbo, int from, string text, int seconds)
        {
            for (int i = 0; i < seconds * 10; i++)
            {
                lock (sbo.StatusBar.Texts)
                {
                    if (sbo.StatusBar.Texts.Skip(from).Contains(text)) return true;
                }
                Thread.Sleep(100);
            }
            return false;
        }

        private static string Connection(string[] args, string database)
        {
            return new SqlConnectionStringBuilder { DataSource = args[0], InitialCatalog = database, UserID = args[2], Password = args[3] }.ConnectionString;
        }

        private static bool Exists(string connectionString, string name)
        {
            using (var conn = new SqlConnection(connectionString))
            using (var cmd = new SqlCommand("SELECT COUNT(*) FROM sys.objects WHERE name = @name", conn))
            {
                cmd.Parameters.AddWithValue("@name", name);
                conn.Open();
                return Convert.ToInt32(cmd.ExecuteScalar()) > 0;
            }
        }

        // Every object GestInitDB checks (its CheckStructureTable calls, read from its source embedded in this
        // example) whose script creates it and that is not in the company database, or in BELVATRO_COMMON for the common ones, after the job.
        private static List<string> MissingObjects(string[] args)
        {
            string source;
            using (Stream stream = typeof(Program).Assembly.GetManifestResourceStream("GestInitDB.cs"))
            {
                source = new StreamReader(stream).ReadToEnd();
            }
            var missing = new List<string>();
            foreach (Match call in Regex.Matches(source, @"(\w+)\.CheckStructureTable\(""([^""]+)"",[^""]*""([^""]+)"""))
            {
                bool common = call.Groups[1].Value == "initcommondb";
                string name = call.Groups[2].Value;
                // A script that only adds rows (some *_RIGHE) creates no object of its name.
                Stream script = typeof(GestInitDB).Assembly.GetManifestResourceStream(call.Groups[3].Value);
                if (script != null && new StreamReader(script).ReadToEnd().IndexOf("CREATE ", StringComparison.OrdinalIgnoreCase) < 0) continue;
                string database = common ? "BELVATRO_COMMON" : args[1];
                if (!Exists(Connection(args, database), name) && !missing.Contains(database + "." + name))
                {
                    missing.Add(database + "." + name);
                }
            }
            return missing;
        }

        // The error entries the add-on wrote to its log during this run, one line each.
        private static List<string> LoggedErrors(string logFile, long start)
        {
            var errors = new List<string>();
            if (!File.Exists(logFile)) return errors;
            string text;
            using (var stream = new FileStream(logFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                stream.Seek(stream.Length >= start ? start : 0, SeekOrigin.Begin);
                text = new StreamReader(stream).ReadToEnd();
            }
            foreach (string entry in text.Split(new[] { "[Timestamp:" }, StringSplitOptions.RemoveEmptyEntries))
            {
                if (!entry.Contains("[Severity: Error]")) continue;
                int m = entry.IndexOf("Message: ", StringComparison.Ordinal);
                string message = (m >= 0 ? entry.Substring(m + 9) : entry).Split('\n')[0].Trim();
                errors.Add(message);
            }
            return errors;
        }
    }
}
