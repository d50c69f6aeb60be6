// Example: what the scheduler does with the posting of the stores' sales. It takes ContabilizzaVenBL from BLManager
// as the server does (with blCustom set the customer's ContabilizzaVenBLmineZo runs, which mirrors the documents to
// 4S), gives it the company database and runs it, printing every message the posting writes (_scrivi).
// Usage: Contabilizza.exe [company database, default SBODEMO]
using System;
using System.Configuration;
using BelvaTro.BusinessLayer.Server;
using BelvaTro.Common.Business;
using BelvaTro.Common.SAP;
using Microsoft.Practices.EnterpriseLibrary.Data.Sql;

namespace Contabilizza
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            string azienda = args.Length > 0 ? args[0] : "SBODEMO";
            // the DLL names of App.config are relative to the exe folder, as in the server
            Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;
            BLManager.GetInstance().SetCustomAssembly(ConfigurationManager.AppSettings["blCustom"]);
            BLManager.GetInstance().Initialize(new[] { ConfigurationManager.AppSettings["blDefault"], ConfigurationManager.AppSettings["blDefaultServer"] }, "Contabilizza", "*");
            CompanyManager.GetInstance().Inizialize();

            ContabilizzaVenBL posting = BLManager.GetInstance().GetBusinessManager<ContabilizzaVenBL>();
            posting.SetDatabase(new SqlDatabase(ConfigurationManager.ConnectionStrings[azienda].ConnectionString));
            Console.WriteLine(posting.GetType().Name + " su " + azienda);
            int documenti = posting.CreaConsegne((messaggio, acapo) =>
            {
                if (acapo) Console.WriteLine(messaggio); else Console.Write(messaggio);
            });
            CompanyManager.GetInstance().CloseConnection();
            return documenti >= 0 ? 0 : 1;
        }
    }
}
