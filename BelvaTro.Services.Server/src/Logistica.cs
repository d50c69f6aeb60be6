/*
 * Serves logistics lookups for the caller's session. Each method gets the database from the
 * incoming session ID, points a LogisticaBL at it and returns the result as a DataTable packed
 * with DataUtils.GetZipFromTable. Failures are logged and rethrown as a FaultException that
 * carries the exception message.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using BelvaTro.BusinessLayer;
using BelvaTro.BusinessLayer.Server;
using BelvaTro.Common.Data;
using BelvaTro.Common.Business;
using BelvaTro.BusinessObjects;
using System.Data;
using BelvaTro.Common.Logging;

namespace BelvaTro.Services.Server
{
    /// <summary>
    /// Implemetntazione dei metodi per la gestione della logistica
    /// </summary>
    public class Logistica : ILogistica
    {
        /// <summary>
        /// Metodo per reperire la tabella delle causali
        /// </summary>
        /// <returns></returns>
        public byte[] GetCausali()
        {
            byte[] dati = null;

            try
            {
                // nome db
                string dbName = BusinessObjects.Session.SessionManager.GetInstance().GetDBName(BusinessObjects.Session.SessionManager.GetIncomingSessionID());
                int company = BusinessObjects.Session.SessionManager.GetInstance().GetSOAID(BusinessObjects.Session.SessionManager.GetIncomingSessionID());                

                LogisticaBL logistica = BLManager.GetInstance().GetBusinessManager<LogisticaBL>();

                logistica.SetDatabase(BelvaTro.Server.Utils.GetDataBase(dbName));

                List<Causale> list = new List<Causale>();

                list = logistica.GetCausali();

                DataTable dt = new DataTable();
                // The list of causali is copied into a fixed two-column table named CAUSALI. An
                // empty list still yields that table, with its columns and no rows.
                dt.TableName = "CAUSALI";
                dt.Columns.Add("CausaleCod", typeof(string));
                dt.Columns.Add("CausaleDes", typeof(string));
                if (list.Count > 0)
                {
                    foreach (Causale c in list)
                    {
                        DataRow dr = dt.NewRow();
                        dr["CausaleCod"] = c.CausaleCod;
                        dr["CausaleDes"] = c.CausaleDes;

                        dt.Rows.Add(dr);
                    }

                }


                dati = DataUtils.GetZipFromTable(dt);
            }
            catch (Exception ex)
            {
                // The exception message is included both in the log line and in the fault sent to
                // the client.
                Logger.Error("Errore nel reperimento delle causali: " + ex.Message);
                Logger.Error(ex);
                throw new FaultException("Errore nel reperimento delle causali: " + ex.Message);
            }
            
            return dati;
        }

        /// <summary>
        /// Metodo che restituisce la tebella elencante i vettori definiti per il magazzino dell'utente
        /// </summary>
        /// <returns></returns>
        public byte[] GetVettori()
        {
            byte[] dati = null;

            try
            {
                // nome db
                string dbName = BusinessObjects.Session.SessionManager.GetInstance().GetDBName(BusinessObjects.Session.SessionManager.GetIncomingSessionID());
                int company = BusinessObjects.Session.SessionManager.GetInstance().GetSOAID(BusinessObjects.Session.SessionManager.GetIncomingSessionID());

                LogisticaBL logistica = BLManager.GetInstance().GetBusinessManager<LogisticaBL>();
                logistica.SetDatabase(BelvaTro.Server.Utils.GetDataBase(dbName));

                // The warehouse is not chosen by the client. A WarehousesBL on the same database
                // maps the session's company id to a warehouse code, which is then passed to
                // GetVettori.
                WarehousesBL warehouseBL = BLManager.GetInstance().GetBusinessManager<WarehousesBL>();
                warehouseBL.SetDatabase(BelvaTro.Server.Utils.GetDataBase(dbName));
                string whscode = warehouseBL.GetMagazzino(company);

                // The business layer's table is packed as it is, without being renamed.
                dati = DataUtils.GetZipFromTable(logistica.GetVettori(whscode));
            }
            catch (Exception ex)
            {
                Logger.Error("Errore nel reperimento dei vettori: " + ex.Message);
                Logger.Error(ex);
                throw new FaultException("Errore nel reperimento dei vettori: " + ex.Message);
            }

            return dati;
        }

    }
}
