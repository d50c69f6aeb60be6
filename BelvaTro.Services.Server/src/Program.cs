/*
 * Hosts the services as a console process. For each service in the system.serviceModel/services
 * configuration, it finds the type of that name in this assembly and opens a ServiceHost on the
 * configured base address. It then blocks on an event until Ctrl+C or process exit signals it.
 * Hosts opened so far are closed on both the failure path and the normal stop. The process returns
 * 1 when startup fails and 0 after a normal stop.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.ServiceModel;
using System.ServiceModel.Configuration;
using System.Threading;
using BelvaTro.Common.Logging;

namespace BelvaTro.Services.Server
{
    /// <summary>
    /// Avvio del server: apre un ServiceHost per ogni servizio di system.serviceModel/services
    /// sull'indirizzo base ServiceBaseAddress e resta in attesa fino a Ctrl+C o alla chiusura del processo.
    /// </summary>
    public class Program
    {
        public static int Main(string[] args)
        {
            // I percorsi relativi della configurazione (blDefault, blDefaultServer, blCustom, SwPath)
            // sono riferiti alla cartella dell'eseguibile.
            Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;

            // The event starts unsignalled and both handlers set it. Setting Cancel to true keeps
            // Ctrl+C from ending the process at once, so the hosts get closed below.
            ManualResetEvent stop = new ManualResetEvent(false);
            Console.CancelKeyPress += (sender, e) => { e.Cancel = true; stop.Set(); };
            AppDomain.CurrentDomain.ProcessExit += (sender, e) => stop.Set();

            // A missing ServiceBaseAddress setting passes null to Uri, which throws before any
            // host starts.
            Uri baseAddress = new Uri(ConfigurationManager.AppSettings.Get("ServiceBaseAddress"));
            ServicesSection services = (ServicesSection)ConfigurationManager.GetSection("system.serviceModel/services");
            List<ServiceHost> hosts = new List<ServiceHost>();
            try
            {
                foreach (ServiceElement service in services.Services)
                {
                    // Service names must be full type names of types in this assembly. Names that
                    // do not resolve are reported and skipped, and are not counted as a startup
                    // failure.
                    Type serviceType = typeof(Program).Assembly.GetType(service.Name);
                    if (serviceType == null)
                    {
                        Write("Servizio " + service.Name + " non presente nell'assembly: non avviato", true);
                        continue;
                    }
                    // A failure opening any host ends startup entirely, and the catch closes the
                    // hosts already in the list.
                    ServiceHost host = new ServiceHost(serviceType, baseAddress);
                    host.Open();
                    hosts.Add(host);
                    foreach (var endpoint in host.Description.Endpoints)
                    {
                        Write("Servizio " + service.Name + " in ascolto su " + endpoint.Address.Uri, false);
                    }
                }
            }
            catch (Exception ex)
            {
                Write("Impossibile avviare i servizi: " + ex.Message, true);
                Logger.Error(ex);
                Close(hosts);
                return 1;
            }

            Write("Server avviato (" + hosts.Count + " servizi). Ctrl+C per terminare.", false);
            stop.WaitOne();
            Close(hosts);
            Write("Server terminato", false);
            return 0;
        }

        /// <summary>
        /// Each host gets up to five seconds to close. One that throws is aborted, and the loop
        /// carries on with the rest.
        /// </summary>
        private static void Close(List<ServiceHost> hosts)
        {
            foreach (ServiceHost host in hosts)
            {
                try
                {
                    host.Close(TimeSpan.FromSeconds(5));
                }
                catch (Exception)
                {
                    host.Abort();
                }
            }
        }

        /// <summary>
        /// Every message goes to the console and to the log, as an error entry or an ordinary one.
        /// </summary>
        private static void Write(string message, bool error)
        {
            Console.WriteLine(message);
            if (error)
                Logger.Error(message);
            else
                Logger.Log(message);
        }
    }
}
