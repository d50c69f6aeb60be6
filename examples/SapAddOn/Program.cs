// Example: plays SAP Business One's part around the add-on classes of 007 and runs the add-on's
// "initialise the database" job (GestInitDB). The client logs into the company database through the DI API,
// starts the add-on (its EventManager, the classes it registers, its configuration check), and the user opens
// the GestInitDB menu, answers "Si", and confirms the "init" form with a SQL login.
// Usage: SapAddOn.exe <server> <company db> <sql user> <sql password>
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using BelvaTro.Common;
using BelvaTro.Common.SAP;
using SAPbouiCOM;

namespace SapAddOn
{
    static class Program
    {
        // Scripts GestInitDB runs as plain batches (data, the configuration table, the common database); every
        // other DBScript.*.sql resource creates the object it is named after.
        private static readonly string[] DataScripts =
        {
            "BELVATRO_COMMON", "PELBEVO_Config", "PELBEVO_OITM_S1_QRY", "PELBEVO_TABLELIST_RIGHE", "PELBEVO_RETAIL_AUT_RIGHE",
            "PELBEVO_PROMO_DESC_RIGHE", "PELBEVO_CONDPAG_RIGHE", "PELBEVO_TXTLANGUAGE_RIGHE", "SYS_FIDELITY_CFG_RIGHE",
            "PELBEVO_RETAIL_WHSGIAC_MIGRATION", "SYS_RT_ADV_CFG_RIGHE", "PELBEVO_GRUPPO_RIGHE", "SYS_GRUPPO_RIGHE"
        };

        static int Main(string[] args)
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

            // The add-on's start: its event manager, the classes it registers, its menu entry.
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
            sbo.Menus.Item("8192").SubMenus.Add("GestInitDB", "Inizializzatore DB per Add-On BelvaTro", BoMenuType.mt_STRING, sbo.Menus.Item("8192").SubMenus.Count + 1);
            // Without its configuration table the add-on opens the "init" form for a SQL login.
            bool initialised = gestInitDB.ChkConfigExist();

            int errors = 0;
            if (!initialised)
            {
                // A blank password is refused and nothing is built.
                Confirm(sbo, args[2], " ");
                bool refused = sbo.MessageBoxTexts.LastOrDefault() == "Specificare utente e password" && Exists(company, "PELBEVO_Config2") == false;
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
                List<string> missing = MissingObjects(company);
                Console.WriteLine("Oggetti non creati: " + missing.Count + (missing.Count > 0 ? " (" + string.Join(", ", missing) + ")" : ""));
                errors += missing.Count;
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

        private static bool? Exists(SAPbobsCOM.Company company, string name, string database = null)
        {
            var rs = (SAPbobsCOM.Recordset)company.GetBusinessObject(SAPbobsCOM.BoObjectTypes.BoRecordset);
            string catalog = database == null ? "" : "[" + database + "].";
            try
            {
                rs.DoQuery("SELECT COUNT(*) AS n FROM " + catalog + "sys.objects WHERE name = '" + name.Replace("'", "''") + "'");
                return Convert.ToInt32(rs.Fields.Item("n").Value) > 0;
            }
            catch (Exception)
            {
                return null;
            }
        }

        // Every object named by a DBScript resource of the add-on that is not in the company database (or, for
        // the BelvaTroCommon scripts, in BELVATRO_COMMON) after the job.
        private static List<string> MissingObjects(SAPbobsCOM.Company company)
        {
            var missing = new List<string>();
            foreach (string resource in typeof(GestInitDB).Assembly.GetManifestResourceNames().OrderBy(r => r))
            {
                if (!resource.StartsWith("DBScript.") || !resource.EndsWith(".sql")) continue;
                string[] parts = resource.Substring(0, resource.Length - 4).Split('.');
                string name = parts[parts.Length - 1];
                if (DataScripts.Contains(name)) continue;
                string database = parts[1] == "BelvaTroCommon" ? "BELVATRO_COMMON" : null;
                if (Exists(company, name, database) != true) missing.Add((database != null ? database + "." : "") + name);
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
