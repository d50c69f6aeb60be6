// Example: what a till does with the libraries 002/003/006 on the company database. It sets up the till's host
// configuration (ConfigurationBL), adds a payment method (ModPagamentoBL), prepares the shelf labels of a goods
// receipt (EtichetteBL) and exports them to PDF (LabelManager.PdfFromTMP), printing what came back.
// Usage: mono Cassa.exe "<connection string of the company>" <document DocEntry> <label format> <output.pdf>
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using BelvaTro.BusinessLayer;
using BelvaTro.BusinessLayer.Client;
using BelvaTro.BusinessObjects;
using BelvaTro.Common.Business;
using BelvaTro.Common.DevExUtils.Etichette;
using Microsoft.Practices.EnterpriseLibrary.Data.Sql;

namespace Cassa
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            SqlDatabase db = new SqlDatabase(args[0]);
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            BLManager bl = BLManager.GetInstance();
            bl.Initialize(new[] { Path.Combine(dir, "BelvaTro.BusinessLayer.dll") }, "Cassa", "");

            // The till's host configuration: created once, then read back.
            string host = "CASSA-" + Environment.MachineName;
            ConfigurationBL configurazione = new ConfigurationBL(db);
            if (configurazione.GetHostConfig(host) == null)
                configurazione.CreateHostConfig(1, host, "manager", "02", "02");
            HostConfig cfg = configurazione.GetHostConfig(host);
            Console.WriteLine("Postazione " + cfg.HostName + ": cassa " + cfg.NumCassa + ", magazzino " + cfg.Magazzino);

            // A payment method of the store.
            ModPagamentoBL pagamenti = bl.GetBusinessManager<ModPagamentoBL>();
            pagamenti.SetDatabase(db);
            string codice = "BP" + DateTime.Now.ToString("HHmmss");
            ModPagamento mp = new ModPagamento { CodPag = codice, DescPag = "Buono pasto", TipPag = "C", Attivo = "Y", Standard = "N", Fidelity = "N", Divisa = "EUR", Cambio = 1, TotFis = "Y", FisNaz = "N", AttivoPPU = "N", CCCircuito = "-1", ElencoSoaID = new List<string>() };
            if (!pagamenti.AddModPag(mp))
            {
                Console.WriteLine("Pagamento non inserito: " + pagamenti.GetLastValidationErrors()[0].ErrorDescription);
                return 1;
            }
            ModPagamento letto = pagamenti.GetModPag(codice);
            Console.WriteLine("Pagamento " + letto.CodPag + " (" + letto.DescPag + "), attivo " + letto.Attivo);

            // The shelf labels of a goods receipt (ObjType 20) with prices of list 1 and 2, exported to PDF.
            EtichetteBL etichette = bl.GetBusinessManager<EtichetteBL>();
            etichette.SetDatabase(db);
            long ticks = etichette.PrepareLabelsFromDoc(new List<int> { int.Parse(args[1]) }, 20, 1, 2);
            if (ticks == 0)
            {
                Console.WriteLine("Etichette non preparate: " + string.Join(" ", etichette.GetLastValidationErrors().ConvertAll(e => e.ErrorDescription)));
                return 1;
            }
            Console.WriteLine("Etichette preparate: " + ticks);
            using (SqlConnection cn = (SqlConnection)db.CreateConnection())
            {
                cn.Open();
                byte[] pdf = new LabelManager().PdfFromTMP(args[2], ticks, cn, false, true, "2");
                File.WriteAllBytes(args[3], pdf);
                Console.WriteLine("PDF " + args[3] + ": " + pdf.Length + " byte");
            }
            return 0;
        }
    }
}
