/*
 * Exposes password and user-check operations over WCF against the database tied to the caller's
 * session. Each call gets the UtentiBL business manager from BLManager, binds it to that database
 * and forwards the request. Any exception is logged and wrapped in a FaultException carrying its
 * message. The initial -1 in the int-returning methods never reaches the client, because every
 * failure throws instead of returning.
 */
using System;
using BelvaTro.Common.Business;
using BelvaTro.Common;
using BelvaTro.Common.Logging;
using BelvaTro.BusinessLayer.Server;
using System.Data;
using BelvaTro.Common.Data;
using BelvaTro.Server;
using System.ServiceModel;

namespace BelvaTro.Services.Server
{
    public class Utenti : IUtenti
    {
        /// <summary>
        /// The returned code is UtentiBL.CambiaPassword's result cast to int. This method adds no
        /// meaning to its values.
        /// </summary>
        public int CambiaPassword(string userCode, string oldPwd, string newPwd)
        {
            int idRead = -1;
            try
            {
                
                string dbName = SessionManager.GetInstance().GetDBName(SessionManager.GetIncomingSessionID());

                // The manager is bound to the session's database before the call, so the password
                // change runs against the caller's database. Every method here repeats this order.
                UtentiBL dm = BLManager.GetInstance().GetBusinessManager<UtentiBL>();
                dm.SetDatabase(Utils.GetDataBase(dbName));

                idRead = (int)dm.CambiaPassword(userCode, oldPwd, newPwd);

            }
            catch (Exception ei)
            {
                Logger.Error("VerificaUtente: Errore nella modifica della password");
                Logger.Error(ei);
                throw new FaultException(ei.Message);
            }
            return idRead;
        }

        /// <summary>
        /// Reports the password state for userCode as the int code returned by UtentiBL.
        /// </summary>
        public int GetStatoPassword(string userCode)
        {
            int idRead = -1;
            try
            {
               
                string dbName = SessionManager.GetInstance().GetDBName(SessionManager.GetIncomingSessionID());

                UtentiBL dm = BLManager.GetInstance().GetBusinessManager<UtentiBL>();
                dm.SetDatabase(Utils.GetDataBase(dbName));

                idRead = (int)dm.GetStatoPassword(userCode);

            }
            catch (Exception ei)
            {
                Logger.Error("VerificaUtente: Errore nella verifica dello stato password");
                Logger.Error(ei);
                throw new FaultException(ei.Message);
            }
            return idRead;
        }

        /// <summary>
        /// Overwrites the password for userCode without needing the old one, unlike CambiaPassword.
        /// </summary>
        public int ResetPassword(string userCode, string password)
        {
            int idRead = -1;
            try
            {
                
                string dbName = SessionManager.GetInstance().GetDBName(SessionManager.GetIncomingSessionID());

                UtentiBL dm = BLManager.GetInstance().GetBusinessManager<UtentiBL>();
                dm.SetDatabase(Utils.GetDataBase(dbName));

                idRead = (int)dm.ResetPassword(userCode, password);

            }
            catch (Exception ei)
            {
                Logger.Error("VerificaUtente: Errore nella sovrascrittura della password");
                Logger.Error(ei);
                throw new FaultException(ei.Message);
            }
            return idRead;
        }


        /// <summary>
        /// Checks a user described by a zipped DataTable. Its first row must hold UserCode,
        /// Password, UserUtilizzo and Note as strings. An empty table, a missing column or a DBNull
        /// in any of them makes the cast throw, which becomes a fault.
        /// </summary>
        public bool VerificaUtente(byte[] dati)
        {
            Boolean check = false;

            try
            {
                DataTable User = DataUtils.GetDataTableFromZipBytes(dati);
                string UserCode = (string)User.Rows[0]["UserCode"];
                string Password = (string)User.Rows[0]["Password"];
                string UserUtilizzo = (string)User.Rows[0]["UserUtilizzo"];
                string Note = (string)User.Rows[0]["Note"];
                               
                string dbName = SessionManager.GetInstance().GetDBName(SessionManager.GetIncomingSessionID());

                UtentiBL dm = BLManager.GetInstance().GetBusinessManager<UtentiBL>();
                dm.SetDatabase(Utils.GetDataBase(dbName));

                // Returns the manager's verdict on the code, password and UserUtilizzo read from
                // the request row.
                check = dm.VerificaUtente(UserCode, Password, UserUtilizzo);

            }
            catch (Exception ei)
            {
                Logger.Error("VerificaUtente: Errore nella verifica della password one shot");
                Logger.Error(ei);
                throw new FaultException(ei.Message);
            }

            return check;
        }
    }
}
