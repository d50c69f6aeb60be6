/*
 * Queues order payloads in PELBEVO_ORDERS_QUEUE of the session's company database and reads a
 * queued order's state back. Each method resolves the database name from the incoming session ID
 * before running its SQL. InsertOrderQueue returns the row ID, which GetInsertedOrder takes as its
 * key. New rows start with Stato 'N' and NumSAP -1. Any exception is logged and rethrown to the
 * client as a FaultException carrying the exception message.
 */
using System;
using System.Data;
using System.Data.Common;
using System.ServiceModel;
using Microsoft.Practices.EnterpriseLibrary.Data;
using BelvaTro.Common.Data;
using BelvaTro.Common.Logging;
using BelvaTro.Services.Beans;
using BelvaTro.Server;
using BelvaTro.BusinessLayer.Server;
using BelvaTro.Common.Business;
using BelvaTro.BusinessObjects;
using BelvaTro.BusinessLayer;

namespace BelvaTro.Services.Server
{
    /// <summary>
    /// Implemetantazione dei metodi di gestione degli ordini
    /// </summary>
    public class Orders : IOrders
    {
        /// <summary>
        /// Accoda l'ordine nella tabella PELBEVO_ORDERS_QUEUE dell'azienda della sessione e ne restituisce l'ID; un record
        /// già accodato con lo stesso uniqueRecordID non viene accodato di nuovo (si restituisce l'ID esistente).
        /// </summary>
        public int InsertOrderQueue(Guid uniqueRecordID, byte[] dati)
        {
            int result = -1;

            try
            {
                // init
                string azienda = SessionManager.GetInstance().GetDBName(SessionManager.GetIncomingSessionID());

                int soaid = SessionManager.GetInstance().GetSOAID(SessionManager.GetIncomingSessionID());

                Database db = Utils.GetDataBase(azienda);

                // The check, insert and select run as one batch, so a repeat call with the same
                // uniqueRecordID inserts nothing and returns the existing row's ID; for example,
                // two calls with the same Guid both return the same ID.
                string query = @"IF NOT EXISTS (SELECT 1 FROM PELBEVO_ORDERS_QUEUE WHERE UniqueRecordID = @uid)
                                     INSERT INTO PELBEVO_ORDERS_QUEUE (UniqueRecordID, SOA_ID, Dati, DataInserimento, Stato, NumSAP)
                                     VALUES (@uid, @soa, @dati, @data, 'N', -1)
                                 SELECT ID FROM PELBEVO_ORDERS_QUEUE WHERE UniqueRecordID = @uid";

                using (DbCommand comm = db.GetSqlStringCommand(query))
                {
                    // The Guid is sent as its string form, so matching on UniqueRecordID compares
                    // text, not a uniqueidentifier.
                    db.AddInParameter(comm, "uid", DbType.String, uniqueRecordID.ToString());
                    db.AddInParameter(comm, "soa", DbType.Int32, soaid);
                    db.AddInParameter(comm, "dati", DbType.Binary, dati);
                    // The insertion time is the server's local clock at the moment of the call.
                    db.AddInParameter(comm, "data", DbType.DateTime, DateTime.Now);
                    // ExecuteScalar reads the ID from the final SELECT; if that returned no row,
                    // Convert.ToInt32(null) would give 0.
                    result = Convert.ToInt32(db.ExecuteScalar(comm));
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Errore nell'inserimento dell'ordine in coda");
                Logger.Error(ex);
                throw new FaultException(ex.Message);
            }

            return result;
        }

        /// <summary>
        /// Ordine accodato come è sul DB: dati inviati, stato e NumSAP (-1 finché non è stato scritto in SAP).
        /// </summary>
        public SyncReturn GetInsertedOrder(int orderID)
        {
            SyncReturn result = null;

            try
            {
                // init
                string azienda = SessionManager.GetInstance().GetDBName(SessionManager.GetIncomingSessionID());

                Database db = Utils.GetDataBase(azienda);

                string query = "SELECT Dati, Stato, NumSAP, Messaggio FROM PELBEVO_ORDERS_QUEUE WHERE ID = @id";

                using (DbCommand comm = db.GetSqlStringCommand(query))
                {
                    db.AddInParameter(comm, "id", DbType.Int32, orderID);
                    using (IDataReader reader = db.ExecuteReader(comm))
                    {
                        if (reader.Read())
                        {
                            result = new SyncReturn();
                            result.Dati = reader["Dati"] == DBNull.Value ? null : (byte[])reader["Dati"];
                            // A NULL NumSAP is read as -1, the same value the insert writes.
                            result.NumSAP = reader["NumSAP"] == DBNull.Value ? -1 : DataUtils.ReadInt(reader["NumSAP"]);
                            // Only a Stato of "X" makes Result false; any other value, including
                            // the 'N' set on insert, reads as true.
                            result.Result = !DataUtils.ReadString(reader["Stato"], false, true).Equals("X");
                            result.Message = DataUtils.ReadString(reader["Messaggio"], false, true);
                        }
                        else
                        {
                            // An unknown ID does not raise a fault: the caller gets Result false,
                            // NumSAP -1 and a not-found message.
                            result = new SyncReturn();
                            result.Result = false;
                            result.NumSAP = -1;
                            result.Message = "Ordine " + orderID.ToString() + " non trovato";
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Errore nella lettura dell'ordine in coda");
                Logger.Error(ex);
                throw new FaultException(ex.Message);
            }

            return result;
        }
    }
}
