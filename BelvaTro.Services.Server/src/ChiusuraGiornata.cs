/*
 * Records a day-closing submission and returns the business layer's result. The session's database
 * name and SOAID are looked up from the incoming session ID, and a RetailBL manager is pointed at
 * that database. Its ChiusuraGiornata result is then passed back to the caller. Any failure is
 * logged twice, the second time with the database and SOAID, and rethrown as a FaultException.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using BelvaTro.BusinessLayer.Server;
using BelvaTro.Common.Business;
using BelvaTro.Common.Logging;
using BelvaTro.Server;

namespace BelvaTro.Services.Server
{
    public class ChiusuraGiornata : IChiusuraGiornata
    {
        public long ChiudiGiornata(long localID,byte[] dati)
        {
            Microsoft.Practices.EnterpriseLibrary.Data.Database database = null;
            // Declared outside the try so the catch can log it. It stays 0 if the failure happens
            // before the SOAID lookup.
            int idMobile = 0;
            try
            {
                String dbName = SessionManager.GetInstance().GetDBName(SessionManager.GetIncomingSessionID());
                RetailBL serviceManager = BLManager.GetInstance().GetBusinessManager<RetailBL>();
                idMobile = SessionManager.GetInstance().GetSOAID(SessionManager.GetIncomingSessionID());
                database = BelvaTro.Server.Utils.GetDataBase(dbName);
                // The database has to be set on the manager before ChiusuraGiornata runs, because
                // the call works against whatever database was set last.
                serviceManager.SetDatabase(database);
                long or = serviceManager.ChiusuraGiornata(localID, dati);
                return or;
            }
            catch (Exception ex)
            {
                Logger.Error("Errore nella scrittura della chiusura giornata " + localID.ToString());
                Logger.Error(ex, database, "Errore nella scrittura della chiusura giornata " + localID.ToString() + ". DA SOAID: " + idMobile.ToString());
                throw new FaultException("Errore nella scrittura della chiusura giornata " + localID.ToString() + " -- " + ex.Message+"\n"+ex.StackTrace);
            }
        }

    }
}
