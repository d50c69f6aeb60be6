/*
 * Serves software and data updates to clients over WCF. Most calls resolve the SOA id and database
 * name from the incoming session and then delegate to a new UpdateBusinessManager. Clients list
 * available updates, fetch an update through GetPartialUpdate with an offset and a size, and
 * report whether it was downloaded, applied or failed. Only GetUpdates and GetSwUpdates log
 * exceptions and convert them to FaultException. The other calls let exceptions from the session
 * lookup or the manager propagate unchanged. CreateSwUpdate instead builds an update package from
 * configured paths.
 */
using System;
using System.ServiceModel;
using BelvaTro.Common.Logging;
using BelvaTro.Services.Beans;
namespace BelvaTro.Services.Server
{
    public class Updates : IUpdates
    {
        public PackUpdate[] GetUpdates()
        {

            // The session lookups run before the try block, so a failure there is neither logged
            // nor wrapped by this method.
            string sessionID = SessionManager.GetIncomingSessionID();
            int SOAID = SessionManager.GetInstance().GetSOAID(sessionID);
            string dbName = SessionManager.GetInstance().GetDBName(sessionID);
            try
            {
                ServiceManager.UpdateBusinessManager um = new ServiceManager.UpdateBusinessManager();
                return um.GetUpdates(SOAID, dbName);
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                throw new FaultException(ex.Message);
            }
        }

        /// <summary>
        /// Returns a single software package for this SOA id and database, whereas GetUpdates
        /// returns an array.
        /// </summary>
        public PackUpdate GetSwUpdates()
        {
            string sessionID = SessionManager.GetIncomingSessionID();
            int SOAID = SessionManager.GetInstance().GetSOAID(sessionID);
            string dbName = SessionManager.GetInstance().GetDBName(sessionID);
            try
            {
                ServiceManager.UpdateBusinessManager um = new ServiceManager.UpdateBusinessManager();
                return um.GetSwUpdates(SOAID, dbName);
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                throw new FaultException(ex.Message);
            }
        }

        /// <summary>
        /// Passes startPos and buffer for update IDUpdate on to GetPartUpdate. The manager is keyed
        /// by the session id here rather than by the SOA id.
        /// </summary>
        public PartialUpdate GetPartialUpdate(int IDUpdate, int startPos, int buffer)
        {
            string sessionID = SessionManager.GetIncomingSessionID();
            int SOAID = SessionManager.GetInstance().GetSOAID(sessionID);
            string dbName = SessionManager.GetInstance().GetDBName(sessionID);
            ServiceManager.UpdateBusinessManager um = new ServiceManager.UpdateBusinessManager();
            return um.GetPartUpdate(sessionID, IDUpdate, startPos, buffer, dbName);
        }

        /// <summary>
        /// Records the download against the session's SOA id and update id in the session database.
        /// </summary>
        public void UpdateDownloaded(int IDUpdate)
        {
            string sessionID = SessionManager.GetIncomingSessionID();
            int SOAID = SessionManager.GetInstance().GetSOAID(sessionID);
            string dbName = SessionManager.GetInstance().GetDBName(sessionID);
            ServiceManager.UpdateBusinessManager um = new ServiceManager.UpdateBusinessManager();
            um.SetDownloaded(SOAID, IDUpdate, dbName);
        }
        public void UpdateApplied(int IDUpdate, DateTime Data)
        {
            string sessionID = SessionManager.GetIncomingSessionID();
            int SOAID = SessionManager.GetInstance().GetSOAID(sessionID);
            string dbName = SessionManager.GetInstance().GetDBName(sessionID);
            ServiceManager.UpdateBusinessManager um = new ServiceManager.UpdateBusinessManager();
            um.SetApplied(SOAID, IDUpdate, dbName);
        }
        /// <summary>
        /// Forwards the client's error description to SetFault along with the SOA id, update id and
        /// database.
        /// </summary>
        public void UpdateFault(int IDUpdate, DateTime Data, string errorDescription)
        {
            string sessionID = SessionManager.GetIncomingSessionID();
            int SOAID = SessionManager.GetInstance().GetSOAID(sessionID);
            string dbName = SessionManager.GetInstance().GetDBName(sessionID);
            ServiceManager.UpdateBusinessManager um = new ServiceManager.UpdateBusinessManager();
            um.SetFault(SOAID, IDUpdate, dbName, errorDescription);
        }
        /// <summary>
        /// Builds a software update package for the named database. Unlike the other calls, it
        /// takes the database from its argument rather than the session. It fails with a
        /// FaultException before touching the manager if SwPath or SwUri is missing or empty.
        /// </summary>
        public CreateSwUpdateResult CreateSwUpdate(string dbName)
        {
            string pathSw = System.Configuration.ConfigurationManager.AppSettings.Get("SwPath");
            string uriSw = System.Configuration.ConfigurationManager.AppSettings.Get("SwUri");
            if (string.IsNullOrEmpty(uriSw) || string.IsNullOrEmpty(pathSw))
            {
                throw new FaultException("Configurare i parametri SwUri e SwPath");
            }
            ServiceManager.UpdateBusinessManager um = new ServiceManager.UpdateBusinessManager();
            return um.CreateSwFile(dbName, uriSw, pathSw);
        }
    }
}
