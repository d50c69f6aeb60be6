/*
 * Serves plugin data to a remote client, always working against the database bound to the caller's
 * session. Each method first reads the database name and SOA id from the incoming session ID and
 * then gets a business manager from BLManager. It points that manager at the session's database
 * before calling any query on it. CheckPlugins returns a dictionary as is, while GetPlugin and
 * CheckPluginsGlobal return a DataTable packed into zip bytes. Any failure is logged with its
 * exception and then raised to the client as a FaultException carrying only a fixed Italian
 * message.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.ServiceModel;
using BelvaTro.BusinessLayer;
using BelvaTro.BusinessLayer.Server;
using BelvaTro.Common.Business;
using BelvaTro.Common.Data;
using BelvaTro.Common.Logging;
using BelvaTro.Services.Beans;
using BelvaTro.Services.ServiceManager;
using BelvaTro.Server;

namespace BelvaTro.Services.Server
{
    public class Plugins : IPlugins
    {
        /// <summary>
        /// Returns the plugin list as a plain dictionary straight from PluginsBL, with no zipping,
        /// unlike the other two methods.
        /// </summary>
        public Dictionary<string, string> CheckPlugins()
        {
            try
            {
                // The database is picked per call from the caller's session, so two clients can
                // get different plugin lists from the same method.
                string dataBaseName = SessionManager.GetInstance().GetDBName(SessionManager.GetIncomingSessionID());
                int iSOAID = SessionManager.GetInstance().GetSOAID(SessionManager.GetIncomingSessionID());
                ConnectionServiceManager manager = new ConnectionServiceManager();
                DBConfiguration configuration = manager.GetDBConfiguration(iSOAID, dataBaseName);

                WarehousesBL blWPOS = BLManager.GetInstance().GetBusinessManager<WarehousesBL>();
                blWPOS.SetDatabase(Utils.GetDataBase(dataBaseName));

                string CODICE_MAGAZZINO = blWPOS.GetMagazzino(iSOAID);



                PluginsBL blPlugin = BLManager.GetInstance().GetBusinessManager<PluginsBL>();
                // SetDatabase comes before CheckPlugins so the query reads the caller's database.
                blPlugin.SetDatabase(Utils.GetDataBase(dataBaseName));

                Dictionary<string, string> elencoPlugin = blPlugin.CheckPlugins();

                return elencoPlugin;
            }
            catch (Exception ex1)
            {
                // The exception detail goes only to the log; the client sees just the fixed text
                // in the FaultException.
                Logger.Error("Errore nel reperimento dell'elenco plugin");
                Logger.Error(ex1);
                throw new FaultException("Errore nel reperimento dell'elenco plugin");
            }
        }


        /// <summary>
        /// Looks up one plugin by name and returns its table as zip bytes.
        /// </summary>
        public byte[] GetPlugin(string NomePlugin)
        {
            try
            {
                string dataBaseName = SessionManager.GetInstance().GetDBName(SessionManager.GetIncomingSessionID());
                int iSOAID = SessionManager.GetInstance().GetSOAID(SessionManager.GetIncomingSessionID());
                ConnectionServiceManager manager = new ConnectionServiceManager();
                DBConfiguration configuration = manager.GetDBConfiguration(iSOAID, dataBaseName);

                PluginsBL blPlugin = BLManager.GetInstance().GetBusinessManager<PluginsBL>();
                blPlugin.SetDatabase(Utils.GetDataBase(dataBaseName));

                DataTable dt = blPlugin.GetPlugin(NomePlugin);
                // The table is renamed to Plugins before zipping, so the packed table carries that
                // name whatever PluginsBL called it.
                dt.TableName = "Plugins";
                byte[] ret = DataUtils.GetZipFromTable(dt);
                //restituisco i dati del plugin
                return ret; ;
            }
            catch (Exception ex1)
            {
                // Unlike the other two methods, the log text and the fault text include the
                // requested plugin name.
                Logger.Error("Errore nel reperimento del plugin " + NomePlugin);
                Logger.Error(ex1);
                throw new FaultException("Errore nel reperimento del plugin " + NomePlugin);
            }
        }

        /// <summary>
        /// Does the same lookup as CheckPlugins across PluginsBL.CheckPluginsGlobal, but returns a
        /// zipped DataTable named Plugins instead of a dictionary.
        /// </summary>
        public byte[] CheckPluginsGlobal()
        {
            try
            {
                string dataBaseName = SessionManager.GetInstance().GetDBName(SessionManager.GetIncomingSessionID());
                int iSOAID = SessionManager.GetInstance().GetSOAID(SessionManager.GetIncomingSessionID());
                ConnectionServiceManager manager = new ConnectionServiceManager();
                DBConfiguration configuration = manager.GetDBConfiguration(iSOAID, dataBaseName);

                PluginsBL blPlugin = BLManager.GetInstance().GetBusinessManager<PluginsBL>();
                blPlugin.SetDatabase(Utils.GetDataBase(dataBaseName));

                DataTable dt = blPlugin.CheckPluginsGlobal();
                dt.TableName = "Plugins";
                byte[] ret = DataUtils.GetZipFromTable(dt);
                //restituisco i dati dei plugin
                return ret; ;
            }
            catch (Exception ex1)
            {
                Logger.Error("Errore nel reperimento dell'elenco plugin");
                Logger.Error(ex1);
                throw new FaultException("Errore nel reperimento dell'elenco plugin");
            }
        }
    }
}
