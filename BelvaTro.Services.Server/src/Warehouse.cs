/*
 * Exposes warehouse, document-matching, packing-list, inventory and payment operations. Each
 * public operation first turns the caller's session into a company database name and an integer
 * SOAID, points a business-layer object at that company's database, hands it the work and packages
 * the answer. Tabular data travels both ways as zip-compressed bytes: requests are unpacked with
 * DataUtils into a DataTable or a DataSet whose tables are found by fixed names such as TESTATA
 * and RIGHE or PELBEVO_DOCUMENT, and answers are zipped with GetZipFromTable. Write operations
 * turn the BL's last validation errors into service error lists, and when the returned number is
 * positive many of them stamp the session's SOAID on the new document through SetSoaIdProvenienza.
 * Most operations log a failure and rethrow it as a FaultException carrying only the message.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Runtime.Remoting.Messaging;
using System.ServiceModel;
using System.Threading;
using ICSharpCode.SharpZipLib.Zip;
using Microsoft.Practices.EnterpriseLibrary.Data;
using SAPbobsCOM;
using BelvaTro.BusinessLayer;
using BelvaTro.BusinessLayer.Server;
using BelvaTro.BusinessObjects;
using BelvaTro.Common.Business;
using BelvaTro.Common.Data;
using BelvaTro.Common.Logging;
using BelvaTro.Common.SAP;
using BelvaTro.Server;
using BelvaTro.Server.Services.Beans;
using BelvaTro.Services.Beans;
using BelvaTro.Services.ServiceManager;
using Utils = BelvaTro.Server.Utils;

namespace BelvaTro.Services.Server
{
    /// <summary>
    /// The class declares no fields, so each call works only from session data and its own
    /// arguments; whatever two concurrent calls share lives in SessionManager, BLManager and the
    /// business objects they return, not here.
    /// </summary>
    public class Warehouse : IWarehouse
    {

        /// <summary>
        /// Reports whether the session company can be reached, but waits at most about 20 seconds.
        /// The check runs through an asynchronous delegate call and this thread waits on its
        /// handle. On timeout an ApplicationException is thrown and caught at once, so the result
        /// is false. The background call is not cancelled and keeps running, and its EndInvoke is
        /// never made. Exceptions of other types, for example from the session lookup, are not
        /// caught here and leave the method unchanged.
        /// </summary>
        public bool CheckSAPCompany()
        {
            bool result = false;


            try
            {
                // The company name is read here, on the request thread, and handed to the worker
                // as an argument, so the delegate does not have to reach the incoming session
                // itself.
                string azienda = SessionManager.GetInstance().GetDBName(SessionManager.GetIncomingSessionID());

                // Upper bound for the wait below: 20000 ms is 20 seconds. Raising it lengthens how
                // long a caller can be blocked before receiving false.
                int timeoutMilliseconds = 20000;

                // BeginInvoke on a delegate queues CheckSAPCompanyAsync on a thread-pool thread;
                // this asynchronous delegate pattern is available on .NET Framework, not on .NET
                // Core.
                WorkDelegate call = new WorkDelegate(CheckSAPCompanyAsync);
                IAsyncResult r = call.BeginInvoke(azienda, null, null);

                // When the worker has already finished, the wait is skipped and EndInvoke collects
                // the result at once.
                if (!r.IsCompleted)
                {
                    // wait timeoutMiliseconds for completion...
                    r.AsyncWaitHandle.WaitOne(timeoutMilliseconds, false);

                    // call didn't complete within timeoutMilliseconds...
                    if (!r.IsCompleted)
                    {
                        // Thrown only to reach the catch below; it never leaves the method.
                        throw new ApplicationException("Timeout");
                    }
                }

                // EndInvoke returns the worker's bool. Since CheckSAPCompanyAsync catches every
                // exception itself, EndInvoke has nothing to rethrow from CheckCompany.
                result = call.EndInvoke(r);
            }
            catch (ApplicationException)
            {
                // The timeout and any other ApplicationException both end as false, so a caller
                // cannot tell a slow company check from a failed one.
                result = false;
            }

            return result;
        }

        /// <summary>
        /// Worker run through WorkDelegate. Any exception from CompanyManager.CheckCompany is
        /// logged and swallowed, which makes the result false and lets EndInvoke in CheckSAPCompany
        /// return normally. The company name arrives as a parameter because this code runs off the
        /// request thread.
        /// </summary>
        private bool CheckSAPCompanyAsync(string azienda)
        {
            bool result = false;
            CompanyManager comp = CompanyManager.GetInstance();

            try
            {
                // false also stays the answer when CheckCompany throws, since the assignment is
                // skipped.
                result = comp.CheckCompany(azienda);
            }
            catch (Exception ex)
            {
                Logger.Error("Errore nel reperimento dei documenti da riscontrare");
                Logger.Error(ex);
            }
            return result;
        }

        /// <summary>
        /// Reperimento documenti da riscontrare
        /// </summary>
        /// <returns></returns>
        public byte[] GetDocDaRiscontrare()
        {
            // null stays the answer when the BL returns no table, so a client must handle a null
            // byte array as well as an empty zipped table.
            byte[] result = null;

            try
            {
                // init
                string azienda = SessionManager.GetInstance().GetDBName(SessionManager.GetIncomingSessionID());

                // The session's SOAID is the only argument passed to the BL for this list, so the
                // result depends on which store the session belongs to.
                int soaid = SessionManager.GetInstance().GetSOAID(SessionManager.GetIncomingSessionID());

                // business

                var whBL = BLManager.GetInstance().GetBusinessManager<WarehousesBL>();

                // Binds the business object to the session company's database, obtained through
                // Utils.GetDataBase, before any query runs; every operation below repeats this
                // step before calling the BL.
                whBL.SetDatabase(Utils.GetDataBase(azienda));

                // The BL builds the table; this method only zips it.
                var dt = whBL.GetDocumentiDaRiscontrare(soaid);

                if (dt != null)
                {
                    // Compresses the table into the byte array returned to the client; the list
                    // methods that check for null skip this step when no table comes back.
                    result = DataUtils.GetZipFromTable(dt);
                }

            }
            catch (Exception ex)
            {
                // The log gets the full exception; the client gets only the message through the
                // FaultException below.
                Logger.Error("Errore nel reperimento dei documenti da riscontrare");
                Logger.Error(ex);

                // Only ex.Message crosses the service boundary; the exception type and stack trace
                // stay in the log.
                throw new FaultException(ex.Message);
            }

            return result;
        }

        /// <summary>
        /// Reperimento documenti da riscontrare
        /// </summary>
        /// <returns></returns>
        public byte[] GetAllDocDaRiscontrare()
        {
            // Same null-means-null contract as GetDocDaRiscontrare: no table from the BL leaves
            // the answer null.
            byte[] result = null;

            try
            {
                // init
                string azienda = SessionManager.GetInstance().GetDBName(SessionManager.GetIncomingSessionID());

                int soaid = SessionManager.GetInstance().GetSOAID(SessionManager.GetIncomingSessionID());

                // business

                var whBL = BLManager.GetInstance().GetBusinessManager<WarehousesBL>();

                whBL.SetDatabase(Utils.GetDataBase(azienda));

                // Same session setup as GetDocDaRiscontrare; only the BL query differs, and the
                // SOAID is again its only argument.
                var dt = whBL.GetAllDocumentiDaRiscontrare(soaid);

                if (dt != null)
                {
                    // Zipped only when the BL returned a table.
                    result = DataUtils.GetZipFromTable(dt);
                }

            }
            catch (Exception ex)
            {
                Logger.Error("Errore nel reperimento dei documenti da riscontrare");
                Logger.Error(ex);

                throw new FaultException(ex.Message);
            }

            return result;
        }

        /// <summary>
        /// Reperimento ordini da riscontrare
        /// </summary>
        /// <returns></returns>
        public byte[] GetAllOrdDaRiscontrare(string ObjType)
        {

            // Stays null when the BL returns no table for this object type.
            byte[] result = null;

            try
            {
                // init
                string azienda = SessionManager.GetInstance().GetDBName(SessionManager.GetIncomingSessionID());

                int soaid = SessionManager.GetInstance().GetSOAID(SessionManager.GetIncomingSessionID());

                // business

                var whBL = BLManager.GetInstance().GetBusinessManager<WarehousesBL>();

                whBL.SetDatabase(Utils.GetDataBase(azienda));

                // The caller's ObjType reaches the BL unchecked alongside the SOAID; an unknown or
                // empty type is passed as it is.
                var dt = whBL.GetAllOrdDaRiscontrare(soaid, ObjType);

                if (dt != null)
                {
                    result = DataUtils.GetZipFromTable(dt);
                }

            }
            catch (Exception ex)
            {
                Logger.Error("Errore nel reperimento dei documenti da riscontrare");
                Logger.Error(ex);

                throw new FaultException(ex.Message);
            }

            return result;
        }

        /// <summary>
        /// Reperimento ordini da riscontrare
        /// </summary>
        /// <returns></returns>
        public byte[] GetAllOrdB2C(string ObjType)
        {

            // Null when the BL has nothing to return.
            byte[] result = null;

            try
            {
                // init
                string azienda = SessionManager.GetInstance().GetDBName(SessionManager.GetIncomingSessionID());

                int soaid = SessionManager.GetInstance().GetSOAID(SessionManager.GetIncomingSessionID());

                // business

                var whBL = BLManager.GetInstance().GetBusinessManager<WarehousesBL>();

                whBL.SetDatabase(Utils.GetDataBase(azienda));

                // B2C variant of the order list: same SOAID and caller ObjType, different BL
                // query.
                var dt = whBL.GetAllOrdB2C(soaid, ObjType);

                if (dt != null)
                {
                    result = DataUtils.GetZipFromTable(dt);
                }

            }
            catch (Exception ex)
            {
                Logger.Error("Errore nel reperimento dei documenti da riscontrare");
                Logger.Error(ex);

                throw new FaultException(ex.Message);
            }

            return result;
        }

        /// <summary>
        /// Reperimento ordini da riscontrare
        /// </summary>
        /// <returns></returns>
        public byte[] GetAllResiB2C(string ObjType)
        {

            // Null when the BL has nothing to return.
            byte[] result = null;

            try
            {
                // init
                string azienda = SessionManager.GetInstance().GetDBName(SessionManager.GetIncomingSessionID());

                int soaid = SessionManager.GetInstance().GetSOAID(SessionManager.GetIncomingSessionID());

                // business

                var whBL = BLManager.GetInstance().GetBusinessManager<WarehousesBL>();

                whBL.SetDatabase(Utils.GetDataBase(azienda));

                // Returns list for the same SOAID and ObjType pair, through the BL's GetAllResiB2C
                // query.
                var dt = whBL.GetAllResiB2C(soaid, ObjType);

                if (dt != null)
                {
                    result = DataUtils.GetZipFromTable(dt);
                }

            }
            catch (Exception ex)
            {
                Logger.Error("Errore nel reperimento dei documenti da riscontrare");
                Logger.Error(ex);

                throw new FaultException(ex.Message);
            }

            return result;
        }

        /// <summary>
        /// Reperimento documenti da riscontrare
        /// </summary>
        /// <returns></returns>
        public byte[] GetDocDaRiscontrareCV()
        {

            // Null when the BL returns no table.
            byte[] result = null;

            try
            {
                // init
                string azienda = SessionManager.GetInstance().GetDBName(SessionManager.GetIncomingSessionID());

                int soaid = SessionManager.GetInstance().GetSOAID(SessionManager.GetIncomingSessionID());

                // business

                var whBL = BLManager.GetInstance().GetBusinessManager<WarehousesBL>();

                whBL.SetDatabase(Utils.GetDataBase(azienda));

                // CV variant of the pending-documents list; the SOAID is again the only argument.
                var dt = whBL.GetDocumentiDaRiscontrareCV(soaid);

                if (dt != null)
                {
                    result = DataUtils.GetZipFromTable(dt);
                }

            }
            catch (Exception ex)
            {
                Logger.Error("Errore nel reperimento dei documenti da riscontrare");
                Logger.Error(ex);

                throw new FaultException(ex.Message);
            }

            return result;
        }

        /// <summary>
        /// Reperimento documenti da riscontrare
        /// </summary>
        /// <returns></returns>
        public byte[] GetAllDocDaRiscontrareCV()
        {

            // Null when the BL returns no table.
            byte[] result = null;

            try
            {
                // init
                string azienda = SessionManager.GetInstance().GetDBName(SessionManager.GetIncomingSessionID());

                int soaid = SessionManager.GetInstance().GetSOAID(SessionManager.GetIncomingSessionID());

                // business

                var whBL = BLManager.GetInstance().GetBusinessManager<WarehousesBL>();

                whBL.SetDatabase(Utils.GetDataBase(azienda));

                // Full CV list, by SOAID only; zipped only when a table comes back.
                var dt = whBL.GetAllDocumentiDaRiscontrareCV(soaid);

                if (dt != null)
                {
                    result = DataUtils.GetZipFromTable(dt);
                }

            }
            catch (Exception ex)
            {
                Logger.Error("Errore nel reperimento dei documenti da riscontrare");
                Logger.Error(ex);

                throw new FaultException(ex.Message);
            }

            return result;
        }

        /// <summary>
        /// Elimina un documento da riscontrare
        /// </summary>
        /// <param name="DocEntry"></param>
        /// <returns></returns>
        public bool EliminaRiscontro(int DocEntry)
        {
            // false is returned without a fault when the BL declines the deletion; only exceptions
            // become faults.
            bool result = false;

            try
            {
                // init
                string azienda = SessionManager.GetInstance().GetDBName(SessionManager.GetIncomingSessionID());

                int soaid = SessionManager.GetInstance().GetSOAID(SessionManager.GetIncomingSessionID());


                var whBL = BLManager.GetInstance().GetBusinessManager<WarehousesBL>();

                whBL.SetDatabase(Utils.GetDataBase(azienda));

                // The company's add-on type goes to the BL together with SOAID and DocEntry, so
                // the same DocEntry may be handled differently for different add-on setups.
                if (whBL.EliminaRiscontro(soaid, DocEntry, Utils.GetAddOnType(azienda)))
                {
                    result = true;
                }

            }
            catch (Exception ex)
            {
                // DocEntry is included in the log text so the failed document can be found.
                Logger.Error("Errore nell' eliminazione del documento da riscontrare: ID " + DocEntry);
                Logger.Error(ex);

                throw new FaultException(ex.Message);
            }

            return result;
        }

        /// <summary>
        /// Reperimento righe del documento da riscontrare
        /// </summary>
        /// <param name="dati"></param>
        /// <returns></returns>
        public byte[] GetDettaglioDocDaRiscontrare(byte[] dati)
        {
            // No null check on the BL table below, unlike the list methods.
            byte[] result = null;

            try
            {
                // init
                string azienda = SessionManager.GetInstance().GetDBName(SessionManager.GetIncomingSessionID());

                int soaid = SessionManager.GetInstance().GetSOAID(SessionManager.GetIncomingSessionID());

                // business

                var whBL = BLManager.GetInstance().GetBusinessManager<WarehousesBL>();

                whBL.SetDatabase(Utils.GetDataBase(azienda));

                // The request is a one-row zipped table; only Rows[0] is read, so extra rows are
                // ignored and an empty table throws, which the client receives as a fault.
                var dtInput = DataUtils.GetDataTableFromZipBytes(dati);

                // The unboxing cast needs DocEntry stored as Int32; a column typed Int64, Decimal
                // or string throws InvalidCastException.
                var docEntry = (int)dtInput.Rows[0]["DocEntry"];

                var dt = whBL.GetDettaglioDocDaRiscontrare(soaid, docEntry, Utils.GetAddOnType(azienda));

                // Zipped without a null check, so what a null table produces here depends on
                // DataUtils.GetZipFromTable.
                result = DataUtils.GetZipFromTable(dt);
            }
            catch (Exception ex)
            {
                Logger.Error("Errore nel reperimento delle righe del documento");
                Logger.Error(ex);

                throw new FaultException(ex.Message);
            }

            return result;
        }

        /// <summary>
        /// Reperimento righe del documento da riscontrare
        /// </summary>
        /// <param name="dati"></param>
        /// <returns></returns>
        public byte[] GetDettaglioDocDaRiscontrareWithObjType(byte[] dati)
        {
            // Same as GetDettaglioDocDaRiscontrare, with ObjType added from the request row.
            byte[] result = null;

            try
            {
                // init
                string azienda = SessionManager.GetInstance().GetDBName(SessionManager.GetIncomingSessionID());

                int soaid = SessionManager.GetInstance().GetSOAID(SessionManager.GetIncomingSessionID());

                // business

                var whBL = BLManager.GetInstance().GetBusinessManager<WarehousesBL>();

                whBL.SetDatabase(Utils.GetDataBase(azienda));

                var dtInput = DataUtils.GetDataTableFromZipBytes(dati);

                var docEntry = (int)dtInput.Rows[0]["DocEntry"];
                // ObjType is read as text through ToString, so any column type works; DBNull
                // becomes an empty string and is passed on as such.
                var objType = dtInput.Rows[0]["ObjType"].ToString();

                // SOAID, DocEntry, add-on type and ObjType, in that order.
                var dt = whBL.GetDettaglioDocDaRiscontrareWithObjType(soaid, docEntry, Utils.GetAddOnType(azienda), objType);

                result = DataUtils.GetZipFromTable(dt);
            }
            catch (Exception ex)
            {
                Logger.Error("Errore nel reperimento delle righe del documento");
                Logger.Error(ex);

                throw new FaultException(ex.Message);
            }

            return result;
        }

        public byte[] GetAllDocRiscontrati(byte[] dati)
        {
            // Null when the BL returns no table for the date.
            byte[] result = null;

            try
            {
                // init
                string azienda = SessionManager.GetInstance().GetDBName(SessionManager.GetIncomingSessionID());

                int soaid = SessionManager.GetInstance().GetSOAID(SessionManager.GetIncomingSessionID());

                // business

                var whBL = BLManager.GetInstance().GetBusinessManager<WarehousesBL>();

                whBL.SetDatabase(Utils.GetDataBase(azienda));

                var dtInput = DataUtils.GetDataTableFromZipBytes(dati);

                // Returns documents already matched on one date, taken from the Data column of the
                // first request row; the cast throws for DBNull or a string, which becomes a
                // fault.
                DateTime data = (DateTime)dtInput.Rows[0]["Data"];

                // The add-on type is passed after the date, as in the other detail queries.
                var dt = whBL.GetAllDocRiscontrati(soaid, data, Utils.GetAddOnType(azienda));

                if (dt != null)
                {
                    result = DataUtils.GetZipFromTable(dt);
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Errore nel reperimento dei documenti riscontrati");
                Logger.Error(ex);

                throw new FaultException(ex.Message);
            }

            return result;
        }

        /// <summary>
        /// Reperimento righe del documento da riscontrare
        /// </summary>
        /// <param name="dati"></param>
        /// <returns></returns>
        public byte[] GetDettaglioOrdDaRiscontrareWithObjType(byte[] dati)
        {
            // Null only if the zipped table cannot be produced; there is no null check on the BL
            // result.
            byte[] result = null;

            try
            {
                // init
                string azienda = SessionManager.GetInstance().GetDBName(SessionManager.GetIncomingSessionID());

                int soaid = SessionManager.GetInstance().GetSOAID(SessionManager.GetIncomingSessionID());

                // business

                var whBL = BLManager.GetInstance().GetBusinessManager<WarehousesBL>();

                whBL.SetDatabase(Utils.GetDataBase(azienda));

                var dtInput = DataUtils.GetDataTableFromZipBytes(dati);

                var docEntry = (int)dtInput.Rows[0]["DocEntry"];
                var objType = dtInput.Rows[0]["ObjType"].ToString();
                DataTable dt;
                // Exact, case-sensitive comparison on the ObjType text: "10005" goes to the lists
                // query, every other value, including "" from DBNull, to the ordinary query.
                if (objType == "10005")
                {
                    // NUOVE LISTE
                    dt = whBL.GetDettaglioOrdDaRiscontrareFromListe(soaid, docEntry, Utils.GetAddOnType(azienda), objType);

                }
                else
                {
                    // Ordinary detail query, receiving the same four arguments as the lists query.
                    dt = whBL.GetDettaglioOrdDaRiscontrareWithObjType(soaid, docEntry, Utils.GetAddOnType(azienda), objType);
                }

                result = DataUtils.GetZipFromTable(dt);
            }
            catch (Exception ex)
            {
                Logger.Error("Errore nel reperimento delle righe del documento");
                // Message and StackTrace are logged as two lines here, instead of the exception
                // object the other operations log.
                Logger.Error(ex.Message);
                Logger.Error(ex.StackTrace);

                throw new FaultException(ex.Message);
            }

            return result;
        }

        /// <summary>
        /// Reperimento righe del documento da riscontrare
        /// </summary>
        /// <param name="dati"></param>
        /// <returns></returns>
        public byte[] GetDettaglioOrdB2CDaRiscontrareWithObjType(byte[] dati)
        {
            // Same flow as GetDettaglioOrdDaRiscontrareWithObjType but with the B2C queries.
            byte[] result = null;

            try
            {
                // init
                string azienda = SessionManager.GetInstance().GetDBName(SessionManager.GetIncomingSessionID());

                int soaid = SessionManager.GetInstance().GetSOAID(SessionManager.GetIncomingSessionID());

                // business

                var whBL = BLManager.GetInstance().GetBusinessManager<WarehousesBL>();

                whBL.SetDatabase(Utils.GetDataBase(azienda));

                var dtInput = DataUtils.GetDataTableFromZipBytes(dati);

                var docEntry = (int)dtInput.Rows[0]["DocEntry"];
                var objType = dtInput.Rows[0]["ObjType"].ToString();
                DataTable dt;
                // Same text test as the non-B2C method; only the called BL methods differ.
                if (objType == "10005")
                {
                    // NUOVE LISTE
                    dt = whBL.GetDettaglioOrdB2CDaRiscontrareFromListe(soaid, docEntry, Utils.GetAddOnType(azienda), objType);

                }
                else
                {
                    // B2C detail query for every ObjType other than "10005".
                    dt = whBL.GetDettaglioOrdB2CDaRiscontrareWithObjType(soaid, docEntry, Utils.GetAddOnType(azienda), objType);
                }

                result = DataUtils.GetZipFromTable(dt);
            }
            catch (Exception ex)
            {
                Logger.Error("Errore nel reperimento delle righe del documento");
                Logger.Error(ex.Message);
                Logger.Error(ex.StackTrace);

                throw new FaultException(ex.Message);
            }

            return result;
        }

        /// <summary>
        /// Reperimento righe del documento da riscontrare - NUOVE LISTE
        /// </summary>
        /// <param name="dati"></param>
        /// <returns></returns>
        public byte[] GetDettaglioOrdDaRiscontrareFromListe(byte[] dati)
        {
            // Stays null only if the zipped table cannot be produced.
            byte[] result = null;

            try
            {
                // init
                string azienda = SessionManager.GetInstance().GetDBName(SessionManager.GetIncomingSessionID());

                int soaid = SessionManager.GetInstance().GetSOAID(SessionManager.GetIncomingSessionID());

                // business

                var whBL = BLManager.GetInstance().GetBusinessManager<WarehousesBL>();

                whBL.SetDatabase(Utils.GetDataBase(azienda));

                var dtInput = DataUtils.GetDataTableFromZipBytes(dati);

                var docEntry = (int)dtInput.Rows[0]["DocEntry"];
                // ObjType is still read and passed on; a request without an ObjType column throws
                // ArgumentException from the row indexer before the query runs.
                var objType = dtInput.Rows[0]["ObjType"].ToString();

                // NUOVE LISTE: always the lists query, as the "10005" branch of
                // GetDettaglioOrdDaRiscontrareWithObjType.
                var dt = whBL.GetDettaglioOrdDaRiscontrareFromListe(soaid, docEntry, Utils.GetAddOnType(azienda), objType);

                // Zipped without a null check.
                result = DataUtils.GetZipFromTable(dt);
            }
            catch (Exception ex)
            {
                Logger.Error("Errore nel reperimento delle righe del documento");
                Logger.Error(ex.Message);
                Logger.Error(ex.StackTrace);

                throw new FaultException(ex.Message);
            }

            return result;
        }

        /// <summary>
        /// Reperimento righe del documento per Certificati di Valore
        /// </summary>
        /// <param name="dati"></param>
        /// <returns></returns>
        public byte[] GetDettaglioDocDaRiscontrareCV(byte[] dati)
        {
            // CV detail lines for one DocEntry.
            byte[] result = null;

            try
            {
                // init
                string azienda = SessionManager.GetInstance().GetDBName(SessionManager.GetIncomingSessionID());

                int soaid = SessionManager.GetInstance().GetSOAID(SessionManager.GetIncomingSessionID());

                // business

                var whBL = BLManager.GetInstance().GetBusinessManager<WarehousesBL>();

                whBL.SetDatabase(Utils.GetDataBase(azienda));

                var dtInput = DataUtils.GetDataTableFromZipBytes(dati);

                var docEntry = (int)dtInput.Rows[0]["DocEntry"];

                // DocEntry comes from the first request row with the same Int32 cast rule as the
                // other detail methods.
                var dt = whBL.GetDettaglioDocDaRiscontrareCV(soaid, docEntry, Utils.GetAddOnType(azienda));

                result = DataUtils.GetZipFromTable(dt);

            }
            catch (Exception ex)
            {
                Logger.Error("Errore nel reperimento delle righe del documento");
                Logger.Error(ex);

                throw new FaultException(ex.Message);
            }

            return result;
        }

        /// <summary>
        /// Reperimento righe del documento per Certificati di Valore
        /// </summary>
        /// <param name="dati"></param>
        /// <returns></returns>
        public byte[] GetDettaglioDocDaRiscontrareCVWithObjType(byte[] dati)
        {
            // CV detail lines with the object type added.
            byte[] result = null;

            try
            {
                // init
                string azienda = SessionManager.GetInstance().GetDBName(SessionManager.GetIncomingSessionID());

                int soaid = SessionManager.GetInstance().GetSOAID(SessionManager.GetIncomingSessionID());

                // business

                var whBL = BLManager.GetInstance().GetBusinessManager<WarehousesBL>();

                whBL.SetDatabase(Utils.GetDataBase(azienda));


                var dtInput = DataUtils.GetDataTableFromZipBytes(dati);

                var docEntry = (int)dtInput.Rows[0]["DocEntry"];
                var objType = dtInput.Rows[0]["ObjType"].ToString();

                // Same argument order as GetDettaglioDocDaRiscontrareWithObjType.
                var dt = whBL.GetDettaglioDocDaRiscontrareCVWithObjType(soaid, docEntry, Utils.GetAddOnType(azienda), objType);

                result = DataUtils.GetZipFromTable(dt);
            }
            catch (Exception ex)
            {
                Logger.Error("Errore nel reperimento delle righe del documento");
                Logger.Error(ex);

                throw new FaultException(ex.Message);
            }

            return result;
        }

        /// <summary>
        /// Reperimento pagamenti aperti da Ordine di Vendita/DdT/Fatture
        /// </summary>
        /// <param name="cardcods"></param>
        /// <param name="datefrom"></param>
        /// <returns></returns>
        public byte[] GetDTPagamentiAperti(string[] cardcods, DateTime datefrom)
        {
            // The BL produces the zipped bytes itself.
            byte[] result = null;

            try
            {
                // init
                string azienda = SessionManager.GetInstance().GetDBName(SessionManager.GetIncomingSessionID());

                int soaid = SessionManager.GetInstance().GetSOAID(SessionManager.GetIncomingSessionID());

                // business

                var whBL = BLManager.GetInstance().GetBusinessManager<WarehousesBL>();

                whBL.SetDatabase(Utils.GetDataBase(azienda));

                // cardcods and datefrom pass through unchanged, followed by the SOAID; no table
                // passes through this method.
                result = whBL.GetDTPagamentiAperti(cardcods, datefrom, soaid);

            }
            catch (Exception ex)
            {
                Logger.Error("Errore nel reperimento dei pagamenti aperti");
                Logger.Error(ex);
                throw new FaultException(ex.Message);
            }

            return result;
        }


        /// <summary>
        /// Scrittura trasferimento magazzino
        /// </summary>
        /// <param name="dati"></param>
        /// <returns></returns>
        public DocServiceResult WriteStockTransfer(byte[] dati)
        {
            // Stays null only when an exception is rethrown as a fault.
            DocServiceResult result = null;

            try
            {
                // init
                string azienda = SessionManager.GetInstance().GetDBName(SessionManager.GetIncomingSessionID());

                int soaid = SessionManager.GetInstance().GetSOAID(SessionManager.GetIncomingSessionID());

                // The extended-warehouse BL gets the same database binding as WarehousesBL below,
                // so both read the same company.
                var dataBL = BLManager.GetInstance().GetBusinessManager<WareHouseExtBL>();
                dataBL.SetDatabase(Utils.GetDataBase(azienda));

                // The session store's own extended record; the destination is resolved separately
                // from the header further down.
                var wExt = dataBL.GetWarehouseExtFromSOAID(soaid);

                var whBL = BLManager.GetInstance().GetBusinessManager<WarehousesBL>();

                whBL.SetDatabase(Utils.GetDataBase(azienda));


                // The payload is opened as an in-memory zip archive; a payload that is not a valid
                // zip throws here and becomes a fault.
                var ms = new MemoryStream(dati);
                ZipFile zip = new ZipFile(ms);

                // GetDSFromZip rebuilds the DataSet. The header and lines are found by the names
                // TESTATA and RIGHE; a missing name gives null from the Tables indexer and a
                // NullReferenceException on first use.
                var exportData = DataUtils.GetDSFromZip(zip);

                var testata = exportData.Tables["TESTATA"];
                var righe = exportData.Tables["RIGHE"];

                // GESTIONE APOSTROFI
                for (int i = 0; i < righe.Rows.Count; i++)
                {
                    // Undoes doubled apostrophes: an item code sent as "L''ABITO" becomes
                    // "L'ABITO", a code with a single apostrophe is unchanged, and a DBNull code
                    // becomes an empty string.
                    righe.Rows[i]["ItemCode"] = righe.Rows[i]["ItemCode"].ToString().Replace("''", "'");
                }

                // ANAGRAFICA ASSOCIATA AL MAGAZZINO DESTINAZIONE DAL FORMATO TT.NNNN

                var whsTo = (string)testata.Rows[0]["WhsTo"];

                WarehouseExt wExtTO = null;

                // First lookup by the header's raw WhsTo code. The string cast above throws for
                // DBNull, so a header without a destination fails before this lookup.
                wExtTO = dataBL.GetWarehouseExt(whsTo);

                // Without an extended record there is no business partner to use, so the transfer
                // is refused with the warehouse code in the message.
                if (wExtTO == null)
                {
                    throw new Exception("Nessuna informazione estesa trovata per il magazzino " + whsTo);
                }

                // BpAssociato has to be read now, because wExtTO is overwritten on the next line.
                var bpAssociato = wExtTO.BpAssociato;

                // Second lookup for the same code; its WhsCode, not the raw WhsTo, is the
                // destination passed to the BL. If this returns null, reading WhsCode throws
                // NullReferenceException and the call ends in a fault.
                wExtTO = dataBL.GetWarehouseExtDestinazione(whsTo);

                // fine recupero anagrafica magazzino destinazione

                int outDocEntry = -1;


                Dictionary<string, int> listIndtag = null;

                // Passes the store's record, the destination's business partner and resolved
                // destination code, both tables, the company, the add-on type and two by-reference
                // values; outDocEntry is filled by the BL, and res decides success below.
                var res = whBL.WrtiteStockTransfer(wExt, bpAssociato, wExtTO.WhsCode, testata, righe, azienda, ref outDocEntry, Utils.GetAddOnType(azienda), ref listIndtag);

                // Taken right after the write, so it holds the BL's latest validation errors; they
                // are returned even when res is positive.
                var validationErrors = ValidationErrorConverter.ConvertToServiceValidationErrorList(whBL.GetLastValidationErrors());

                // res and outDocEntry travel back to the client together with the converted
                // errors.
                result = new DocServiceResult(res, outDocEntry, validationErrors);
                // Only a positive res stamps the SOAID, using the stock-transfer object type and
                // res, not outDocEntry, as the DocEntry key.
                if (res > 0)
                    SetSoaIdProvenienza(Convert.ToInt32(BoObjectTypes.oStockTransfer), res, azienda, soaid);
            }
            catch (Exception ex)
            {
                Logger.Error("Errore nell scrittura del trasferimento merce: " + ex.Message);
                Logger.Error(ex);
                throw new FaultException(ex.Message);
            }

            return result;
        }

        /// <summary>
        /// Asks the BL whether a transfer matching the zipped query table already exists for the
        /// caller's store. The warehouse code comes from the session store's extended record, not
        /// from the request.
        /// </summary>
        public bool CheckTransfRecordExists(byte[] dati)
        {
            bool result = false;

            try
            {
                // init
                string azienda = SessionManager.GetInstance().GetDBName(SessionManager.GetIncomingSessionID());

                int soaid = SessionManager.GetInstance().GetSOAID(SessionManager.GetIncomingSessionID());

                var dataBL = BLManager.GetInstance().GetBusinessManager<WareHouseExtBL>();
                dataBL.SetDatabase(Utils.GetDataBase(azienda));

                // A session without an extended warehouse record gives null here, and reading
                // wExt.WhsCode below throws NullReferenceException, returned as a fault.
                var wExt = dataBL.GetWarehouseExtFromSOAID(soaid);

                var whBL = BLManager.GetInstance().GetBusinessManager<WarehousesBL>();
                whBL.SetDatabase(Utils.GetDataBase(azienda));

                // The query table is passed to the BL as it is, to be matched against the session
                // store's warehouse code.
                var query = DataUtils.GetDataTableFromZipBytes(dati);

                // The whole table is handed over; which columns it must contain is decided by the
                // BL.
                result = whBL.CheckTransfRecordExists(query, wExt.WhsCode);
            }
            catch (Exception ex)
            {
                // The log text names CheckIDExists rather than this method.
                Logger.Error("Errore nel metodo CheckIDExists");
                Logger.Error(ex);
                throw new FaultException(ex.Message);
            }

            return result;
        }

        /// <summary>
        /// Scrittura scarico giacenze e carico intercompany
        /// </summary>
        /// <param name="dati"></param>
        /// <returns></returns>
        public DocServiceResult WriteMovIntercompany(byte[] dati)
        {
            // Stays null only when a fault is thrown.
            DocServiceResult result = null;

            try
            {
                // init
                string azienda = SessionManager.GetInstance().GetDBName(SessionManager.GetIncomingSessionID());

                int soaid = SessionManager.GetInstance().GetSOAID(SessionManager.GetIncomingSessionID());

                var dataBL = BLManager.GetInstance().GetBusinessManager<WareHouseExtBL>();
                dataBL.SetDatabase(Utils.GetDataBase(azienda));

                // The session store's code, wExt.WhsCode, is the first warehouse given to the BL;
                // the header's WhsTo is the second.
                var wExt = dataBL.GetWarehouseExtFromSOAID(soaid);

                var whBL = BLManager.GetInstance().GetBusinessManager<WarehousesBL>();

                whBL.SetDatabase(Utils.GetDataBase(azienda));

                var ms = new MemoryStream(dati);
                ZipFile zip = new ZipFile(ms);

                // Same TESTATA and RIGHE layout as WriteStockTransfer.
                var exportData = DataUtils.GetDSFromZip(zip);

                var testata = exportData.Tables["TESTATA"];
                var righe = exportData.Tables["RIGHE"];

                // GESTIONE APOSTROFI
                for (int i = 0; i < righe.Rows.Count; i++)
                {
                    // Same apostrophe undo as WriteStockTransfer, applied before the lines reach
                    // the BL.
                    righe.Rows[i]["ItemCode"] = righe.Rows[i]["ItemCode"].ToString().Replace("''", "'");
                }

                // Raw WhsTo from the header, used without the extended-record lookups that
                // WriteStockTransfer performs.
                var whsTo = (string)testata.Rows[0]["WhsTo"];

                int outDocEntry = -1;
                // Filled by reference by the BL; it is then both returned to the client and
                // converted to the object type used for stamping.
                String inter_Compagny = "";

                // outDocEntry and inter_Compagny both come back by reference; res is the success
                // indicator.
                var res = whBL.WriteMovIntercompany(wExt.WhsCode, whsTo, testata, righe, azienda, ref outDocEntry, ref inter_Compagny, Utils.GetAddOnType(azienda));

                var validationErrors = ValidationErrorConverter.ConvertToServiceValidationErrorList(whBL.GetLastValidationErrors());

                // The four-argument DocServiceResult constructor carries inter_Compagny to the
                // client next to the document numbers.
                result = new DocServiceResult(res, outDocEntry, inter_Compagny, validationErrors);
                // Convert.ToInt32 parses the string: if the BL leaves it as "", a FormatException
                // follows after the document is already written and the client receives a fault; a
                // numeric string becomes the ObjType key of the update.
                if (res > 0)
                    SetSoaIdProvenienza(Convert.ToInt32(inter_Compagny), res, azienda, soaid);
            }
            catch (Exception ex)
            {
                Logger.Error("Errore nell scrittura del movimento intercompany: " + ex.Message);
                Logger.Error(ex);
                throw new FaultException(ex.Message);
            }

            return result;
        }

        /// <summary>
        /// Reperimento della lista dei magazzini configurati
        /// </summary>
        /// <returns></returns>
        public byte[] GetListWhsDestinazione()
        {
            // The BL returns zipped bytes directly.
            byte[] result = null;

            try
            {
                // init
                string azienda = SessionManager.GetInstance().GetDBName(SessionManager.GetIncomingSessionID());

                int soaid = SessionManager.GetInstance().GetSOAID(SessionManager.GetIncomingSessionID());

                // business

                var whBL = BLManager.GetInstance().GetBusinessManager<WarehousesBL>();

                whBL.SetDatabase(Utils.GetDataBase(azienda));

                // The SOAID alone selects the destination list.
                result = whBL.GetListWhsDestinazione(soaid);

            }
            catch (Exception ex)
            {
                Logger.Error("Errore nel reperimento della lista dei magazzini di destinazione");
                Logger.Error(ex);

                throw new FaultException(ex.Message);
            }

            return result;
        }

        /// <summary>
        /// Same shape as GetListWhsDestinazione but through the BL's GetListWhsStessaPIVA; the BL
        /// builds the zipped bytes from the SOAID alone.
        /// </summary>
        public byte[] GetListWhsStessaPIVA()
        {
            byte[] result = null;

            try
            {
                // init
                string azienda = SessionManager.GetInstance().GetDBName(SessionManager.GetIncomingSessionID());

                int soaid = SessionManager.GetInstance().GetSOAID(SessionManager.GetIncomingSessionID());

                // business

                var whBL = BLManager.GetInstance().GetBusinessManager<WarehousesBL>();

                whBL.SetDatabase(Utils.GetDataBase(azienda));

                result = whBL.GetListWhsStessaPIVA(soaid);

            }
            catch (Exception ex)
            {
                Logger.Error("Errore nel reperimento della lista dei magazzini stessa PIVA");
                Logger.Error(ex);

                throw new FaultException(ex.Message);
            }

            return result;
        }

        /// <summary>
        /// Calls the GetListWhsDestinazione overload that also takes userCode, so the answer
        /// depends on both the session store and the user code given by the caller.
        /// </summary>
        public byte[] GetWhsDestinazione(string userCode)
        {
            byte[] result = null;

            try
            {
                // init
                string azienda = SessionManager.GetInstance().GetDBName(SessionManager.GetIncomingSessionID());

                int soaid = SessionManager.GetInstance().GetSOAID(SessionManager.GetIncomingSessionID());

                // business

                var whBL = BLManager.GetInstance().GetBusinessManager<WarehousesBL>();

                whBL.SetDatabase(Utils.GetDataBase(azienda));

                // The BL returns the zipped bytes itself.
                result = whBL.GetListWhsDestinazione(soaid, userCode);

            }
            catch (Exception ex)
            {
                Logger.Error("Errore nel reperimento della lista dei magazzini di destinazione");
                Logger.Error(ex);

                throw new FaultException(ex.Message);
            }

            return result;
        }

        /// <summary>
        /// Intercompany variant of the destination lookup, keyed only by the SOAID; the bytes come
        /// straight from the BL.
        /// </summary>
        public byte[] GetWhsDestinazioneIntercompany()
        {
            byte[] result = null;

            try
            {
                // init
                string azienda = SessionManager.GetInstance().GetDBName(SessionManager.GetIncomingSessionID());

                int soaid = SessionManager.GetInstance().GetSOAID(SessionManager.GetIncomingSessionID());

                // business

                var whBL = BLManager.GetInstance().GetBusinessManager<WarehousesBL>();

                whBL.SetDatabase(Utils.GetDataBase(azienda));

                // No conversion or null check here; a null from the BL is returned as null.
                result = whBL.GetWhsDestinazioneIntercompany(soaid);

            }
            catch (Exception ex)
            {
                Logger.Error("Errore nel reperimento della lista dei magazzini di destinazione");
                Logger.Error(ex);

                throw new FaultException(ex.Message);
            }

            return result;
        }

        /// <summary>
        /// Reperimento lista magazzini attivi
        /// </summary>
        /// <returns></returns>
        public byte[] GetListAvailableWhs(string userCode)
        {

            // Only the company and the user code matter here; no SOAID is read or passed.
            byte[] result = null;

            try
            {
                // init
                string azienda = SessionManager.GetInstance().GetDBName(SessionManager.GetIncomingSessionID());

                // business

                var whBL = BLManager.GetInstance().GetBusinessManager<WarehousesBL>();

                whBL.SetDatabase(Utils.GetDataBase(azienda));

                // The BL produces the zipped list from userCode alone.
                result = whBL.GetListAvailableWhs(userCode);

            }
            catch (Exception ex)
            {
                Logger.Error("Errore nel reperimento della lista dei magazzini disponibili per l'utente");
                Logger.Error(ex);

                throw new FaultException(ex.Message);
            }

            return result;
        }

        /// <summary>
        /// Reperimento lista magazzini giacenza attivi
        /// </summary>
        /// <returns></returns>
        public byte[] GetListGiacWhs(string userCode)
        {

            // Same pattern as GetListAvailableWhs, through GetListGiacWhs.
            byte[] result = null;

            try
            {
                // init
                string azienda = SessionManager.GetInstance().GetDBName(SessionManager.GetIncomingSessionID());

                // business

                var whBL = BLManager.GetInstance().GetBusinessManager<WarehousesBL>();

                whBL.SetDatabase(Utils.GetDataBase(azienda));

                // No SOAID is passed, so sessions of different stores with the same user code get
                // the same call.
                result = whBL.GetListGiacWhs(userCode);

            }
            catch (Exception ex)
            {
                Logger.Error("Errore nel reperimento della lista dei magazzini giacenza per l'utente");
                Logger.Error(ex);

                throw new FaultException(ex.Message);
            }

            return result;
        }

        /// <summary>
        /// Lists warehouses for the session company; neither SOAID nor a user code is passed.
        /// </summary>
        public byte[] GetListWhs()
        {
            byte[] result = null;

            try
            {
                // init
                string azienda = SessionManager.GetInstance().GetDBName(SessionManager.GetIncomingSessionID());

                // business

                var whBL = BLManager.GetInstance().GetBusinessManager<WarehousesBL>();

                whBL.SetDatabase(Utils.GetDataBase(azienda));

                // Parameterless BL call; the database binding above is the only input.
                result = whBL.GetListWhs();

            }
            catch (Exception ex)
            {
                Logger.Error("Errore nel reperimento della lista dei magazzini");
                Logger.Error(ex);

                throw new FaultException(ex.Message);
            }

            return result;
        }

        /// <summary>
        /// Scrittura riscontro bolla/fattura
        /// </summary>
        /// <param name="dati"></param>
        /// <returns></returns>
        public BoolServiceResult WriteRiscontro(byte[] dati)
        {
            // Stays null only when a fault is thrown.
            BoolServiceResult result = null;

            try
            {
                // init
                string azienda = SessionManager.GetInstance().GetDBName(SessionManager.GetIncomingSessionID());

                int soaid = SessionManager.GetInstance().GetSOAID(SessionManager.GetIncomingSessionID());

                var whBL = BLManager.GetInstance().GetBusinessManager<WarehousesBL>();

                whBL.SetDatabase(Utils.GetDataBase(azienda));


                var ms = new MemoryStream(dati);
                ZipFile zip = new ZipFile(ms);

                var exportData = DataUtils.GetDSFromZip(zip);

                var testata = exportData.Tables["TESTATA"];
                var righe = exportData.Tables["RIGHE"];

                // Same apostrophe undo as WriteStockTransfer: "L''ABITO" becomes "L'ABITO" before
                // the BL sees the lines.
                for (int i = 0; i < righe.Rows.Count; i++)
                {
                    righe.Rows[i]["ItemCode"] = righe.Rows[i]["ItemCode"].ToString().Replace("''", "'");
                }

                // The BL gets header, lines, SOAID, company name and add-on type, and answers with
                // a bool.
                var res = whBL.WriteRiscontro(testata, righe, soaid, azienda, Utils.GetAddOnType(azienda));

                var validationErrors = ValidationErrorConverter.ConvertToServiceValidationErrorList(whBL.GetLastValidationErrors());

                // The bool and the converted validation errors travel together, so false can come
                // back with the reasons.
                result = new BoolServiceResult(res, validationErrors);

            }
            catch (Exception ex)
            {
                Logger.Error("Errore nella scrittura del riscontro");
                Logger.Error(ex);
                throw new FaultException(ex.Message);
            }

            return result;
        }

        /// <summary>
        /// Same flow as WriteRiscontro, routed to the BL's WriteRiscontroWithObjType; the payload
        /// still has to carry TESTATA and RIGHE tables.
        /// </summary>
        public BoolServiceResult WriteRiscontroWithObjType(byte[] dati)
        {
            BoolServiceResult result = null;

            try
            {
                // init
                string azienda = SessionManager.GetInstance().GetDBName(SessionManager.GetIncomingSessionID());

                int soaid = SessionManager.GetInstance().GetSOAID(SessionManager.GetIncomingSessionID());

                var whBL = BLManager.GetInstance().GetBusinessManager<WarehousesBL>();

                whBL.SetDatabase(Utils.GetDataBase(azienda));


                var ms = new MemoryStream(dati);
                ZipFile zip = new ZipFile(ms);

                var exportData = DataUtils.GetDSFromZip(zip);

                var testata = exportData.Tables["TESTATA"];
                var righe = exportData.Tables["RIGHE"];

                for (int i = 0; i < righe.Rows.Count; i++)
                {
                    righe.Rows[i]["ItemCode"] = righe.Rows[i]["ItemCode"].ToString().Replace("''", "'");
                }

                // Header, lines, SOAID, company and add-on type, in the same order as
                // WriteRiscontro.
                var res = whBL.WriteRiscontroWithObjType(testata, righe, soaid, azienda, Utils.GetAddOnType(azienda));

                var validationErrors = ValidationErrorConverter.ConvertToServiceValidationErrorList(whBL.GetLastValidationErrors());

                result = new BoolServiceResult(res, validationErrors);

            }
            catch (Exception ex)
            {
                Logger.Error("Errore nella scrittura del riscontro");
                Logger.Error(ex);
                throw new FaultException(ex.Message);
            }

            return result;
        }

        /// <summary>
        /// Scrittura riscontro ddt fornitore / fattura da ddt fornitore o da Ordine di Vendita
        /// </summary>
        /// <param name="dati"></param>
        /// <returns></returns>
        public DocServiceResult WriteRiscontroOrdWithObjType(byte[] dati)
        {
            // Stays null only when a fault is thrown.
            DocServiceResult result = null;

            try
            {
                // init
                int outDocEntry = -1;
                int outDocNum = -1;

                string azienda = SessionManager.GetInstance().GetDBName(SessionManager.GetIncomingSessionID());

                int soaid = SessionManager.GetInstance().GetSOAID(SessionManager.GetIncomingSessionID());

                var whBL = BLManager.GetInstance().GetBusinessManager<WarehousesBL>();

                whBL.SetDatabase(Utils.GetDataBase(azienda));


                var ms = new MemoryStream(dati);
                ZipFile zip = new ZipFile(ms);

                var exportData = DataUtils.GetDSFromZip(zip);

                var testata = exportData.Tables["TESTATA"];
                var righe = exportData.Tables["RIGHE"];

                for (int i = 0; i < righe.Rows.Count; i++)
                {
                    righe.Rows[i]["ItemCode"] = righe.Rows[i]["ItemCode"].ToString().Replace("''", "'");
                }

                // outDocEntry comes back through an out parameter; res, the BL's return value,
                // decides success and is later the DocEntry key for stamping.
                var res = whBL.WriteRiscontroOrdWithObjType(testata, righe, soaid, out outDocEntry, azienda, Utils.GetAddOnType(azienda));

                var validationErrors = ValidationErrorConverter.ConvertToServiceValidationErrorList(whBL.GetLastValidationErrors());

                // res and outDocEntry are returned together with the validation errors.
                result = new DocServiceResult(res, outDocEntry, validationErrors);
                // Stamping runs only after a positive res.
                if (res > 0)
                {
                    // -1 stays when the header's ObjType is none of the values tested below, and
                    // the stamping update then targets ObjType -1.
                    int objOrigine = -1;
                    // Text of the first header row; DBNull gives "" and falls through to -1.
                    string objType = testata.Rows[0]["ObjType"].ToString();
                    // "15" and "17" both map to oDeliveryNotes, "22" to oPurchaseDeliveryNotes,
                    // "13" to oInvoices and "14" to oCreditNotes, each converted to the enum's
                    // integer value. Example: header ObjType "22" with res 120 stamps the row
                    // whose ObjType is oPurchaseDeliveryNotes' value and whose DocEntry is 120.
                    if (objType == "15")
                        objOrigine = Convert.ToInt32(BoObjectTypes.oDeliveryNotes);
                    else if (objType == "17")
                        objOrigine = Convert.ToInt32(BoObjectTypes.oDeliveryNotes);
                    else if (objType == "22")
                        objOrigine = Convert.ToInt32(BoObjectTypes.oPurchaseDeliveryNotes);
                    else if (objType == "13")
                        objOrigine = Convert.ToInt32(BoObjectTypes.oInvoices);
                    else if (objType == "14")
                        objOrigine = Convert.ToInt32(BoObjectTypes.oCreditNotes);

                    // The stamp uses the mapped object type, not the header's own ObjType text.
                    SetSoaIdProvenienza(objOrigine, res, azienda, soaid);

                }
            }
            catch (Exception ex)
            {
                Logger.Error("Errore nella scrittura del riscontro ddt fornitore");
                Logger.Error(ex);
                throw new FaultException(ex.Message);
            }

            return result;
        }


        /// <summary>
        /// Rebuilds a PackList from the zipped TESTATA and TAGLIE tables with PopolaPackingList and
        /// saves it through PackingListBL. Any validation error is raised as an exception carrying
        /// the first error's description, so the client receives a fault instead of false.
        /// </summary>
        public bool WritePackingList(byte[] dati)
        {
            bool res = false;

            try
            {
                string azienda = SessionManager.GetInstance().GetDBName(SessionManager.GetIncomingSessionID());

                int soaid = SessionManager.GetInstance().GetSOAID(SessionManager.GetIncomingSessionID());

                var packingBO = BLManager.GetInstance().GetBusinessManager<PackingListBL>();

                packingBO.SetDatabase(Utils.GetDataBase(azienda));


                var ms = new MemoryStream(dati);
                ZipFile zip = new ZipFile(ms);

                var exportData = DataUtils.GetDSFromZip(zip);

                // Cast or missing-table errors while building the object surface here as
                // exceptions and become faults before anything is saved.
                PackList packingIstance = PopolaPackingList(exportData);

                // res is assigned before the validation check, but when errors exist the throw
                // below discards it.
                res = packingBO.AddPackList(packingIstance);

                // Only the first error's description reaches the client; the rest are not
                // reported.
                if (packingBO.GetLastValidationErrors().Count > 0)
                    throw new Exception(packingBO.GetLastValidationErrors()[0].ErrorDescription);
            }
            catch (Exception ex)
            {
                Logger.Error("Errore nella scrittura della packing list");
                Logger.Error(ex);
                throw new FaultException(ex.Message);
            }

            return res;
        }

        /// <summary>
        /// Reads the packs of one document by DocEntry and ObjType, with the company's add-on type,
        /// and zips the table.
        /// </summary>
        public byte[] GetPackingList(int docentry, string ObjType)
        {
            byte[] custom = null;

            try
            {
                string azienda = SessionManager.GetInstance().GetDBName(SessionManager.GetIncomingSessionID());

                int soaid = SessionManager.GetInstance().GetSOAID(SessionManager.GetIncomingSessionID());

                var packingBO = BLManager.GetInstance().GetBusinessManager<PackingListBL>();

                packingBO.SetDatabase(Utils.GetDataBase(azienda));

                // The BL returns a DataTable; no null check is made before zipping.
                DataTable res = packingBO.GetDTPackFromDocEntry(docentry, ObjType, Utils.GetAddOnType(azienda));

                // custom is the zipped answer returned to the client.
                custom = DataUtils.GetZipFromTable(res);

            }
            catch (Exception ex)
            {
                Logger.Error("Errore nella lettura della packing list");
                Logger.Error(ex);
                throw new FaultException(ex.Message);
            }

            return custom;
        }

        /// <summary>
        /// METODO CHE RESTITUISCE 1 ALLA PRIMA CHIAMATA, DOPODICHE INCREMENTA L'ULTIMO PACKNUM DEL DOCUMENTO ORIGINE
        /// </summary>
        /// <param name="docentry"></param>
        /// <param name="ObjType"></param>
        /// <returns></returns>
        public int GetNextPackNum(int docentry, string ObjType)
        {
            // Starts at 1, but the BL's value replaces it; a BL failure becomes a fault, so 1 is
            // never returned from a failed call.
            int custom = 1;

            try
            {
                string azienda = SessionManager.GetInstance().GetDBName(SessionManager.GetIncomingSessionID());

                int soaid = SessionManager.GetInstance().GetSOAID(SessionManager.GetIncomingSessionID());

                var packingBO = BLManager.GetInstance().GetBusinessManager<PackingListBL>();

                packingBO.SetDatabase(Utils.GetDataBase(azienda));


                // The next number is worked out by the BL from DocEntry and ObjType only; the
                // SOAID read above is not passed.
                custom = packingBO.GetNextPackNum(docentry, ObjType);

            }
            catch (Exception ex)
            {
                Logger.Error("Errore nel reperimento del successivo PackNum");
                Logger.Error(ex);
                throw new FaultException(ex.Message);
            }

            return custom;
        }

        /// <summary>
        /// Deletes one pack by wrapping packnum in a single-item list for the BL's EliminaPack,
        /// which takes a list.
        /// </summary>
        public bool EliminaPack(int docentry, string ObjType, int packnum)
        {
            bool result = false;

            try
            {
                string azienda = SessionManager.GetInstance().GetDBName(SessionManager.GetIncomingSessionID());

                int soaid = SessionManager.GetInstance().GetSOAID(SessionManager.GetIncomingSessionID());

                var packingBO = BLManager.GetInstance().GetBusinessManager<PackingListBL>();

                packingBO.SetDatabase(Utils.GetDataBase(azienda));


                // A one-element list: EliminaPack(42, type, 3) becomes a BL call with [3].
                List<int> arrPacks = new List<int>();
                arrPacks.Add(packnum);

                result = packingBO.EliminaPack(docentry, ObjType, arrPacks);

                // Same rule as WritePackingList: a validation error becomes an exception with the
                // first description, then a fault.
                if (packingBO.GetLastValidationErrors().Count > 0)
                    throw new Exception(packingBO.GetLastValidationErrors()[0].ErrorDescription);

            }
            catch (Exception ex)
            {
                Logger.Error("Errore nella eliminazione del collo " + packnum + " doc. " + docentry);
                Logger.Error(ex);
                throw new FaultException(ex.Message);
            }

            return result;
        }

        /// <summary>
        /// Deletes every pack of one document; the BL's validation errors are raised as a fault
        /// with the first description.
        /// </summary>
        public bool EliminaPacks(int docentry, string ObjType)
        {
            bool result = false;

            try
            {
                string azienda = SessionManager.GetInstance().GetDBName(SessionManager.GetIncomingSessionID());

                int soaid = SessionManager.GetInstance().GetSOAID(SessionManager.GetIncomingSessionID());

                var packingBO = BLManager.GetInstance().GetBusinessManager<PackingListBL>();

                packingBO.SetDatabase(Utils.GetDataBase(azienda));

                // The bool from the BL is returned unless validation errors force a fault.
                result = packingBO.EliminaPacks(docentry, ObjType);

                if (packingBO.GetLastValidationErrors().Count > 0)
                    throw new Exception(packingBO.GetLastValidationErrors()[0].ErrorDescription);
            }
            catch (Exception ex)
            {
                Logger.Error("Errore nella eliminazione dei colli documento " + docentry);
                Logger.Error(ex);
                throw new FaultException(ex.Message);
            }

            return result;
        }

        /// <summary>
        /// Builds the PackList from the first TESTATA row and groups TAGLIE rows by ItemCode into
        /// lines, each holding its size rows in Taglie. Header values are unboxed with direct
        /// casts, so integer columns must hold Int32 and measures Decimal; a mismatch throws
        /// InvalidCastException, which WritePackingList turns into a fault. When TAGLIE is absent,
        /// Righe stays an empty list.
        /// </summary>
        private PackList PopolaPackingList(DataSet packing)
        {
            PackList result = new PackList();
            var testata = packing.Tables["TESTATA"];
            var taglie = packing.Tables["TAGLIE"];
            DataRow row = null;

            // A missing TESTATA table or an empty one throws here, before anything else is read.
            result.DocEntry = (int)testata.Rows[0]["DocEntry"];
            // Writes the DocEntry to the log on every call, not only on failure.
            Logger.Log("docentry packing =>" + result.DocEntry);
            result.DocNum = (int)testata.Rows[0]["DocNum"];
            result.PackageNum = (int)testata.Rows[0]["PackageNum"];
            result.PackageTyp = testata.Rows[0]["PackageTyp"].ToString();
            // Weight, Height, Width and Length must be Decimal in the payload; a Double column
            // fails the cast.
            result.Weight = (decimal)testata.Rows[0]["Weight"];
            result.WeightUnit = (int)testata.Rows[0]["WeightUnit"];
            result.Height = (decimal)testata.Rows[0]["Height"];
            result.HeightUnit = (int)testata.Rows[0]["HeightUnit"];
            result.Width = (decimal)testata.Rows[0]["Width"];
            result.WidthUnit = (int)testata.Rows[0]["WidthUnit"];
            result.Length = (decimal)testata.Rows[0]["Length"];
            result.LengthUnit = (int)testata.Rows[0]["LengthUnit"];
            result.ObjType = testata.Rows[0]["ObjType"].ToString();
            result.LogInstanc = (int)testata.Rows[0]["LogInstanc"];



            // Created before the loop, so the search below works on an empty list for the first
            // row and a missing TAGLIE table still leaves a non-null list.
            result.Righe = new List<PackList_Righe>();

            // TAGLIE is optional; without it the pack has a header and no lines.
            if (taglie != null)
            {
                // These first instances are replaced inside the loop before use.
                PackList_Docmis pagtmp = new PackList_Docmis();
                PackList_Righe riga = new PackList_Righe();
                for (int i = 0; i <= taglie.Rows.Count - 1; i++)
                {
                    row = taglie.Rows[i];
                    // A new object per size row, so each size stays a separate entry even when
                    // rows share an item.
                    pagtmp = new PackList_Docmis();

                    // Each size row takes DocEntry, PackageNum and ObjType from the header, not
                    // from TAGLIE.
                    pagtmp.DocEntry = result.DocEntry;
                    pagtmp.PackageNum = result.PackageNum;
                    pagtmp.ObjType = result.ObjType;
                    pagtmp.ItemCode = row["ItemCode"].ToString();
                    pagtmp.IndTag = (int)row["IndTag"];
                    pagtmp.Quantity = (decimal)row["Quantity"];

                    // Linear search of the lines built so far, matching ItemCode exactly and
                    // case-sensitively; with n size rows and m lines this costs up to n·m
                    // comparisons.
                    var r = result.Righe.Where(p => p.ItemCode == pagtmp.ItemCode).FirstOrDefault();

                    if (r != null)
                    {
                        // Existing line: the size row is appended while the line's Quantity keeps
                        // the first size row's value. Example: TAGLIE rows (A, size 1, qty 2), (A,
                        // size 2, qty 3), (B, size 1, qty 1) give line A with Quantity 2 and two
                        // size entries, and line B with Quantity 1 and one.
                        r.Taglie.Add(pagtmp);
                    }
                    else
                    {
                        // First size row of a new item: the line takes its ItemCode and Quantity
                        // from that row.
                        riga = new PackList_Righe();

                        riga.Taglie = new List<PackList_Docmis>();


                        riga.DocEntry = result.DocEntry;
                        riga.PackageNum = result.PackageNum;
                        riga.ItemCode = pagtmp.ItemCode;
                        riga.Quantity = pagtmp.Quantity;
                        // LogInstanc on lines is always 0, cast to short, whatever the header's
                        // LogInstanc is.
                        riga.LogInstanc = (short)0;
                        riga.ObjType = result.ObjType;

                        riga.Taglie.Add(pagtmp);

                        result.Righe.Add(riga);
                    }


                }

            }

            // Lines appear in the order their items first occur in TAGLIE.
            return result;
        }

        /// <summary>
        /// Scrittura riscontro ddt fornitore / fattura da ddt fornitore o da Ordine di Vendita
        /// </summary>
        /// <param name="dati"></param>
        /// <returns></returns>
        public DocServiceResult WriteRiscontroOrdB2CWithObjType(byte[] dati)
        {
            // Stays null only when a fault is thrown.
            DocServiceResult result = null;

            try
            {
                // init
                int outDocEntry = -1;
                int outDocNum = -1;

                string azienda = SessionManager.GetInstance().GetDBName(SessionManager.GetIncomingSessionID());

                int soaid = SessionManager.GetInstance().GetSOAID(SessionManager.GetIncomingSessionID());

                var whBL = BLManager.GetInstance().GetBusinessManager<WarehousesBL>();

                whBL.SetDatabase(Utils.GetDataBase(azienda));


                var ms = new MemoryStream(dati);
                ZipFile zip = new ZipFile(ms);

                var exportData = DataUtils.GetDSFromZip(zip);

                var testata = exportData.Tables["TESTATA"];
                var righe = exportData.Tables["RIGHE"];

                for (int i = 0; i < righe.Rows.Count; i++)
                {
                    righe.Rows[i]["ItemCode"] = righe.Rows[i]["ItemCode"].ToString().Replace("''", "'");
                }

                // Same arguments as WriteRiscontroOrdWithObjType, sent to the B2C writer.
                var res = whBL.WriteRiscontroOrdB2CWithObjType(testata, righe, soaid, out outDocEntry, azienda, Utils.GetAddOnType(azienda));

                var validationErrors = ValidationErrorConverter.ConvertToServiceValidationErrorList(whBL.GetLastValidationErrors());

                result = new DocServiceResult(res, outDocEntry, validationErrors);
                if (res > 0)
                {
                    int objOrigine = -1;
                    string objType = testata.Rows[0]["ObjType"].ToString();
                    // Same mapping as WriteRiscontroOrdWithObjType plus "16" to oReturns; any
                    // other value still leaves -1.
                    if (objType == "15")
                        objOrigine = Convert.ToInt32(BoObjectTypes.oDeliveryNotes);
                    else if (objType == "17")
                        objOrigine = Convert.ToInt32(BoObjectTypes.oDeliveryNotes);
                    else if (objType == "22")
                        objOrigine = Convert.ToInt32(BoObjectTypes.oPurchaseDeliveryNotes);
                    else if (objType == "13")
                        objOrigine = Convert.ToInt32(BoObjectTypes.oInvoices);
                    else if (objType == "14")
                        objOrigine = Convert.ToInt32(BoObjectTypes.oCreditNotes);
                    else if (objType == "16")
                        objOrigine = Convert.ToInt32(BoObjectTypes.oReturns);

                    // Stamped with the mapped type and res as the DocEntry key.
                    SetSoaIdProvenienza(objOrigine, res, azienda, soaid);

                }
            }
            catch (Exception ex)
            {
                Logger.Error("Errore nella scrittura del riscontro ddt fornitore");
                Logger.Error(ex);
                throw new FaultException(ex.Message);
            }

            return result;
        }

        /// <summary>
        /// Scrittura riscontro Certificati di Valore
        /// </summary>
        /// <param name="dati"></param>
        /// <returns></returns>
        public BoolServiceResult WriteRiscontroCV(byte[] dati)
        {
            // Stays null only when a fault is thrown.
            BoolServiceResult result = null;

            try
            {
                // init
                string azienda = SessionManager.GetInstance().GetDBName(SessionManager.GetIncomingSessionID());

                int soaid = SessionManager.GetInstance().GetSOAID(SessionManager.GetIncomingSessionID());

                var whBL = BLManager.GetInstance().GetBusinessManager<WarehousesBL>();

                whBL.SetDatabase(Utils.GetDataBase(azienda));


                var ms = new MemoryStream(dati);
                ZipFile zip = new ZipFile(ms);

                var exportData = DataUtils.GetDSFromZip(zip);

                var testata = exportData.Tables["TESTATA"];
                var righe = exportData.Tables["RIGHE"];

                for (int i = 0; i < righe.Rows.Count; i++)
                {
                    righe.Rows[i]["ItemCode"] = righe.Rows[i]["ItemCode"].ToString().Replace("''", "'");
                }

                // CV writer with the same arguments as WriteRiscontro; the bool and the errors
                // form the result.
                var res = whBL.WriteRiscontroCV(testata, righe, soaid, azienda, Utils.GetAddOnType(azienda));

                var validationErrors = ValidationErrorConverter.ConvertToServiceValidationErrorList(whBL.GetLastValidationErrors());

                result = new BoolServiceResult(res, validationErrors);

            }
            catch (Exception ex)
            {
                Logger.Error("Errore nella scrittura del riscontro");
                Logger.Error(ex);
                throw new FaultException(ex.Message);
            }

            return result;
        }

        /// <summary>
        /// Scrittura riscontro Certificati di Valore
        /// </summary>
        /// <param name="dati"></param>
        /// <returns></returns>
        public BoolServiceResult WriteRiscontroCVWithObjType(byte[] dati)
        {
            // Stays null only when a fault is thrown.
            BoolServiceResult result = null;

            try
            {
                // init
                string azienda = SessionManager.GetInstance().GetDBName(SessionManager.GetIncomingSessionID());

                int soaid = SessionManager.GetInstance().GetSOAID(SessionManager.GetIncomingSessionID());

                var whBL = BLManager.GetInstance().GetBusinessManager<WarehousesBL>();

                whBL.SetDatabase(Utils.GetDataBase(azienda));


                var ms = new MemoryStream(dati);
                ZipFile zip = new ZipFile(ms);

                var exportData = DataUtils.GetDSFromZip(zip);

                var testata = exportData.Tables["TESTATA"];
                var righe = exportData.Tables["RIGHE"];

                for (int i = 0; i < righe.Rows.Count; i++)
                {
                    righe.Rows[i]["ItemCode"] = righe.Rows[i]["ItemCode"].ToString().Replace("''", "'");
                }

                // Same arguments as WriteRiscontroCV, routed to the ObjType-aware BL method.
                var res = whBL.WriteRiscontroCVWithObjType(testata, righe, soaid, azienda, Utils.GetAddOnType(azienda));

                var validationErrors = ValidationErrorConverter.ConvertToServiceValidationErrorList(whBL.GetLastValidationErrors());

                result = new BoolServiceResult(res, validationErrors);

            }
            catch (Exception ex)
            {
                Logger.Error("Errore nella scrittura del riscontro");
                Logger.Error(ex);
                throw new FaultException(ex.Message);
            }

            return result;
        }

        /// <summary>
        /// Transfer orders for the session store, zipped by the BL.
        /// </summary>
        public byte[] GetOrdiniTrasferimento(bool approvati)
        {
            byte[] result = null;

            try
            {
                // init
                string azienda = SessionManager.GetInstance().GetDBName(SessionManager.GetIncomingSessionID());

                int soaid = SessionManager.GetInstance().GetSOAID(SessionManager.GetIncomingSessionID());

                // business

                var whBL = BLManager.GetInstance().GetBusinessManager<WarehousesBL>();

                whBL.SetDatabase(Utils.GetDataBase(azienda));

                // The approvati flag passes straight through with the SOAID.
                result = whBL.GetOrdiniTrasferimento(soaid, approvati);

            }
            catch (Exception ex)
            {
                Logger.Error("Errore nel reperimento dei documenti da riscontrare");
                Logger.Error(ex);

                throw new FaultException(ex.Message);
            }

            return result;
        }

        /// <summary>
        /// Lines of one transfer order, zipped by the BL.
        /// </summary>
        public byte[] GetDettaglioOrdiniTrasferimento(int docEntry)
        {
            byte[] result = null;

            try
            {
                // init
                string azienda = SessionManager.GetInstance().GetDBName(SessionManager.GetIncomingSessionID());

                int soaid = SessionManager.GetInstance().GetSOAID(SessionManager.GetIncomingSessionID());

                // business

                var whBL = BLManager.GetInstance().GetBusinessManager<WarehousesBL>();

                whBL.SetDatabase(Utils.GetDataBase(azienda));

                // DocEntry first, then SOAID, the reverse of most other BL calls here.
                result = whBL.GetDettaglioOrdiniTrasferimento(docEntry, soaid);

            }
            catch (Exception ex)
            {
                Logger.Error("Errore nel reperimento delle righe del documento");
                Logger.Error(ex);

                throw new FaultException(ex.Message);
            }

            return result;
        }

        /// <summary>
        /// Back-office document list for a type and a date range taken from the first row of the
        /// zipped request.
        /// </summary>
        public byte[] GetElencoDocBackOffice(byte[] dati)
        {
            byte[] result = null;

            try
            {
                // init
                string azienda = SessionManager.GetInstance().GetDBName(SessionManager.GetIncomingSessionID());

                int soaid = SessionManager.GetInstance().GetSOAID(SessionManager.GetIncomingSessionID());

                // business

                var whBL = BLManager.GetInstance().GetBusinessManager<WarehousesBL>();

                whBL.SetDatabase(Utils.GetDataBase(azienda));


                // Column names OBJTYPE, DATADA and DATAA are expected in the request table.
                var dt = Common.Data.DataUtils.GetDataTableFromZipBytes(dati);

                // Read as text so that the enum parse below can accept it.
                string objType = dt.Rows[0]["OBJTYPE"].ToString();
                // DateTime casts: DBNull or a string in DATADA or DATAA throws, which becomes a
                // fault.
                DateTime dataDa = (DateTime)dt.Rows[0]["DATADA"];
                DateTime dataA = (DateTime)dt.Rows[0]["DATAA"];

                // Enum.Parse is case-sensitive here and accepts a TypeBackOffice member name or a
                // numeric string; a numeric string is accepted even when no member has that value,
                // and an unknown name throws ArgumentException, returned as a fault.
                result = whBL.GetElencoDocBackOffice((TypeBackOffice)Enum.Parse(typeof(TypeBackOffice), objType), dataDa, dataA, soaid);

            }
            catch (Exception ex)
            {
                Logger.Error("Errore nel reperimento della lista dei documenti backoffice");
                Logger.Error(ex);

                throw new FaultException(ex.Message);
            }

            return result;
        }

        /// <summary>
        /// Closes several documents in one call: every row's DocEntry is collected, while ObjType
        /// and ID_Locale are read from the first row only; values in later rows for those two
        /// columns are not read.
        /// </summary>
        public bool ChiudiOrdineIRetail(byte[] dati)
        {
            bool result = false;

            // Declared outside the try but filled only inside it.
            List<int> docs = new List<int>();

            try
            {
                // init
                string azienda = SessionManager.GetInstance().GetDBName(SessionManager.GetIncomingSessionID());

                int soaid = SessionManager.GetInstance().GetSOAID(SessionManager.GetIncomingSessionID());

                // business

                var whBL = BLManager.GetInstance().GetBusinessManager<WarehousesBL>();

                whBL.SetDatabase(Utils.GetDataBase(azienda));

                var dt = Common.Data.DataUtils.GetDataTableFromZipBytes(dati);
                // Walks every row; an empty table adds nothing here and then fails on Rows[0]
                // below.
                for (int i = 0; i <= dt.Rows.Count - 1; i++)
                {
                    // int.Parse of the text accepts DocEntry stored as Int32, Int64 or a string
                    // such as "125"; text that is not an integer throws FormatException.
                    docs.Add(Int32.Parse(dt.Rows[i]["DocEntry"].ToString()));
                }

                // On an empty request table this line throws, which becomes a fault.
                string objTy = dt.Rows[0]["ObjType"].ToString();
                // ID_Locale must be an Int32 for the unboxing cast.
                int idlocale = (int)dt.Rows[0]["ID_Locale"];

                // The BL also receives the company name and SOAID besides the collected DocEntry
                // list.
                result = whBL.ChiudiOrdiniIRetail(docs, azienda, idlocale, objTy, soaid);

            }
            catch (Exception ex)
            {
                Logger.Error("Errore nella chiusura ordini IRetail ");
                Logger.Error(ex);

                throw new FaultException(ex.Message);
            }

            return result;
        }

        /// <summary>
        /// Document list for a customer and object type, zipped by the BL.
        /// </summary>
        public byte[] GetElencoOrdiniIRetail(byte[] dati)
        {
            byte[] result = null;

            try
            {
                // init
                string azienda = SessionManager.GetInstance().GetDBName(SessionManager.GetIncomingSessionID());

                int soaid = SessionManager.GetInstance().GetSOAID(SessionManager.GetIncomingSessionID());

                // business

                var whBL = BLManager.GetInstance().GetBusinessManager<WarehousesBL>();

                whBL.SetDatabase(Utils.GetDataBase(azienda));


                var dt = Common.Data.DataUtils.GetDataTableFromZipBytes(dati);

                // First request row only; DBNull CardCode becomes "".
                var cardCode = dt.Rows[0]["CardCode"].ToString();
                string objType = dt.Rows[0]["ObjType"].ToString();


                // CardCode, ObjType and SOAID in that order.
                result = whBL.GetElencoOrdiniIRetail(cardCode, objType, soaid);

            }
            catch (Exception ex)
            {
                Logger.Error("Errore nel reperimento dell'elenco documenti iRetail");
                Logger.Error(ex);

                throw new FaultException(ex.Message);
            }

            return result;
        }

        /// <summary>
        /// Lines of one document, zipped by the BL.
        /// </summary>
        public byte[] GetRigheOrdiniIRetail(byte[] dati)
        {
            byte[] result = null;

            try
            {
                // init
                string azienda = SessionManager.GetInstance().GetDBName(SessionManager.GetIncomingSessionID());

                int soaid = SessionManager.GetInstance().GetSOAID(SessionManager.GetIncomingSessionID());

                // business

                var whBL = BLManager.GetInstance().GetBusinessManager<WarehousesBL>();

                whBL.SetDatabase(Utils.GetDataBase(azienda));


                var dt = Common.Data.DataUtils.GetDataTableFromZipBytes(dati);

                // Parsed from text, so DocEntry may arrive as any type whose string form is an
                // integer.
                var docentry = int.Parse(dt.Rows[0]["DocEntry"].ToString());
                string objType = dt.Rows[0]["ObjType"].ToString();

                // DocEntry, ObjType and SOAID.
                result = whBL.GetRigheOrdiniIRetail(docentry, objType, soaid);

            }
            catch (Exception ex)
            {
                Logger.Error("Errore nel reperimento dell'elenco documenti iRetail");
                Logger.Error(ex);

                throw new FaultException(ex.Message);
            }

            return result;
        }

        /// <summary>
        /// Properties of one document, same request shape as GetRigheOrdiniIRetail.
        /// </summary>
        public byte[] GetPropOrdiniIRetail(byte[] dati)
        {
            byte[] result = null;

            try
            {
                // init
                string azienda = SessionManager.GetInstance().GetDBName(SessionManager.GetIncomingSessionID());

                int soaid = SessionManager.GetInstance().GetSOAID(SessionManager.GetIncomingSessionID());

                // business

                var whBL = BLManager.GetInstance().GetBusinessManager<WarehousesBL>();

                whBL.SetDatabase(Utils.GetDataBase(azienda));


                var dt = Common.Data.DataUtils.GetDataTableFromZipBytes(dati);

                // Same text parse of DocEntry as GetRigheOrdiniIRetail.
                var docentry = int.Parse(dt.Rows[0]["DocEntry"].ToString());
                string objType = dt.Rows[0]["ObjType"].ToString();

                // Only the BL method differs from GetRigheOrdiniIRetail.
                result = whBL.GetPropOrdiniIRetail(docentry, objType, soaid);

            }
            catch (Exception ex)
            {
                Logger.Error("Errore nel reperimento delle proprietà documenti iRetail");
                Logger.Error(ex);

                throw new FaultException(ex.Message);
            }

            return result;
        }

        /// <summary>
        /// Requests an item for the caller's store by one of two paths chosen by the company
        /// setting CausRichiestaDiretta. A blank setting writes a transfer order for the store's
        /// associated business partner. Any other value writes a stock transfer at once, using the
        /// setting as the causale. Both return a BoolServiceResult with the BL's validation errors;
        /// the second turns a numeric result into a bool with res &gt; 0.
        /// </summary>
        public BoolServiceResult RichiediArticolo(string itemCode, int indTag, decimal qta, string userCode, string whsCodeRichiesta)
        {
            BoolServiceResult result = null;

            try
            {
                var azienda = SessionManager.GetInstance().GetDBName(SessionManager.GetIncomingSessionID());

                int soaid = SessionManager.GetInstance().GetSOAID(SessionManager.GetIncomingSessionID());

                // One Database object is shared by both BLs and the raw query below.
                var dbManage = Utils.GetDataBase(azienda);

                var exBl = BLManager.GetInstance().GetBusinessManager<WareHouseExtBL>();
                exBl.SetDatabase(dbManage);

                var whBL = BLManager.GetInstance().GetBusinessManager<WarehousesBL>();
                whBL.SetDatabase(dbManage);

                // The session store's own warehouse code, looked up by SOAID.
                var whs = whBL.GetMagazzino(soaid);

                // Its extended record supplies BpAssociato on both paths; a null record throws
                // NullReferenceException on either path, returned as a fault.
                var wExt = exBl.GetWarehouseExt(whs);

                // Read from the company database on every call, so changing the setting switches
                // paths without a restart.
                string causRichDir = PELBEVO_Config.GetInstance().getValue(dbManage, "CausRichiestaDiretta");
                // Trim means a value made only of spaces counts as blank.
                if (causRichDir.Trim() == "")
                {
                    // Only the transfer-order path checks for a business partner; the direct path
                    // passes wExt.BpAssociato without this check.
                    if (string.IsNullOrEmpty(wExt.BpAssociato))
                    {
                        throw new Exception("Nessun BP associato al magazzino " + whs);
                    }

                    // Parameterized: itemCode is bound, not concatenated into the text. isnull
                    // turns missing referenza, colore and variante into empty strings, while
                    // CODTAG is taken as read. The join through CODTAGOPE means an item without a
                    // matching PELBEVO_TAG_OPT row returns no row.
                    var dargs = "Select isnull(referenza, ''), isnull(colore, ''), " +
                        "                               isnull(variante, ''), z.CODTAG" +
                        "                               From" +
                        "                               PELBEVO_OITM_S1 s1" +
                        "                               join PELBEVO_TAG_OPT as z ON S1.CODTAGOPE = z.CODTAGOPE " +
                        "                               where s1.ItemCode = @itemcode";

                    // Empty defaults kept when the query returns nothing.
                    string referenza = "";
                    string colore = "";
                    string variante = "";
                    string codtag = "";

                    using (DbCommand dcmd = dbManage.GetSqlStringCommand(dargs))
                    {
                        dbManage.AddInParameter(dcmd, "itemcode", DbType.String, itemCode);

                        using (IDataReader reader = dbManage.ExecuteReader(dcmd))
                        {
                            // Only the first row is used. An item with no row in PELBEVO_OITM_S1 (or
                            // no matching size operation) keeps all four values as empty strings
                            // and is still ordered.
                            if (reader.Read())
                            {
                                referenza = reader[0].ToString();
                                colore = reader[1].ToString();
                                variante = reader[2].ToString();
                                codtag = reader[3].ToString();
                            }
                        }
                    }

                    // A fresh empty schema from GetDocumentDataSet; an override in a subclass
                    // changes which columns exist here.
                    var docData = GetDocumentDataSet();

                    var dtRighe = docData.Tables["PELBEVO_DOCUMENT_LINE"];

                    // The row follows PELBEVO_DOCUMENT_LINE's columns; "U_Indtag" and "U_Codtag"
                    // below resolve to U_INDTAG and U_CODTAG because DataTable column lookup falls
                    // back to a case-insensitive match.
                    var dr = dtRighe.NewRow();

                    dr["ItemCode"] = itemCode;
                    // Quantity is the column the filter below reads; Qta stays DBNull on this
                    // path.
                    dr["Quantity"] = qta;
                    dr["Referenza"] = referenza;
                    dr["Colore"] = colore;
                    dr["Variante"] = variante;
                    dr["U_Indtag"] = indTag;
                    dr["U_Codtag"] = codtag;
                    // The requested warehouse is written on the line as well as passed to the BL.
                    dr["WhsCode"] = whsCodeRichiesta;

                    dtRighe.Rows.Add(dr);

                    // Keeps rows with Quantity above zero, sorted by ItemCode; with this single
                    // row a qta of 0 or less leaves an empty array, which is still passed to
                    // WriteOrdineTrasferimento.
                    var rows = dtRighe.Select("Quantity > 0", "ItemCode");

                    // The requested warehouse and the store's business partner are the variable
                    // inputs; the remaining arguments are fixed literals.
                    var bres = whBL.WriteOrdineTrasferimento(BoYesNoEnum.tYES, wExt.BpAssociato, "", whsCodeRichiesta, rows, azienda, Utils.GetAddOnType(azienda), "", "", "", -1, true);

                    var validationErrors = ValidationErrorConverter.ConvertToServiceValidationErrorList(whBL.GetLastValidationErrors());

                    // The bool from the BL is returned as it is, with the converted errors.
                    result = new BoolServiceResult(bres, validationErrors);
                }
                else
                {
                    // Extended record of the requested warehouse. It goes in the position where
                    // WriteStockTransfer passes the session store's record, while the session
                    // store's code whs goes where WriteStockTransfer passes the destination code.
                    var whExt = exBl.GetWarehouseExt(whsCodeRichiesta);

                    // Minimal tables holding only the columns set here: Causale in TESTATA, and
                    // ItemCode, INDTAG and Qta in RIGHE, with one row each.
                    DataTable testata = new DataTable("TESTATA");
                    DataTable righe = new DataTable("RIGHE");
                    testata.Columns.Add("Causale", typeof(string));
                    // Rows.Add() with no values adds a row of DBNull, filled on the next line.
                    testata.Rows.Add();
                    testata.Rows[0]["Causale"] = causRichDir;

                    righe.Columns.Add("ItemCode", typeof(string));
                    righe.Columns.Add("INDTAG", typeof(int));
                    righe.Columns.Add("Qta", typeof(decimal));
                    // Same empty-row-then-fill pattern for the single line.
                    righe.Rows.Add();
                    righe.Rows[0]["ItemCode"] = itemCode;
                    righe.Rows[0]["INDTAG"] = indTag;
                    righe.Rows[0]["Qta"] = qta;

                    int outDocEntry = -1;

                    Dictionary<string, int> listIndtag = null;
                    // outDocEntry and listIndtag are filled by the BL; only res is used below.
                    var res = whBL.WrtiteStockTransfer(whExt, wExt.BpAssociato, whs, testata, righe, azienda, ref outDocEntry, Utils.GetAddOnType(azienda), ref listIndtag);

                    var validationErrors = ValidationErrorConverter.ConvertToServiceValidationErrorList(whBL.GetLastValidationErrors());

                    // res > 0 means success; zero or a negative value gives false.
                    result = new BoolServiceResult((res > 0), validationErrors);
                }


            }
            catch (Exception ex)
            {
                Logger.Error("Errore nella generazione dell'ordine di trasferimento");
                Logger.Error(ex);

                throw new FaultException(ex.Message);
            }

            return result;
        }

        /// <summary>
        /// Returns the code of the deposit warehouse from the BL, or "" when the BL returns null.
        /// There is no try/catch here, so an exception leaves the method unlogged and is not
        /// wrapped in a FaultException.
        /// </summary>
        public string GetMagazzinoDeposito()
        {
            string result = "";

            var azienda = SessionManager.GetInstance().GetDBName(SessionManager.GetIncomingSessionID());

            var whBL = BLManager.GetInstance().GetBusinessManager<WarehousesBL>();
            whBL.SetDatabase(Utils.GetDataBase(azienda));

            // The BL answers with an object carrying WhsCode, or null.
            var res = whBL.GetMagazzinoDeposito();

            // null leaves the empty-string default.
            if (res != null)
                result = res.WhsCode;


            return result;

        }

        /// <summary>
        /// Empty schema shared with client payloads: header table PELBEVO_DOCUMENT and lines table
        /// PELBEVO_DOCUMENT_LINE. Column names and types must match what the BL writers read. Virtual
        /// so a subclass can add columns.
        /// </summary>
        public virtual DataSet GetDocumentDataSet()
        {
            // A new DataSet on every call, so callers can fill it without affecting each other.
            DataSet result = new DataSet();
            DataTable testata = new DataTable();
            DataTable righe = new DataTable();

            testata.TableName = "PELBEVO_DOCUMENT";
            testata.Columns.Add("CardCode", typeof(string));
            // ObjType is an int column here, while methods reading client headers use ToString or
            // int.Parse and so accept other types too.
            testata.Columns.Add("ObjType", typeof(int));
            testata.Columns.Add("TaxDate", typeof(DateTime));
            testata.Columns.Add("DocDueDate", typeof(DateTime));
            testata.Columns.Add("NumAtCard", typeof(string));
            testata.Columns.Add("DocTotal", typeof(decimal));
            testata.Columns.Add("Saldo", typeof(decimal));
            testata.Columns.Add("CoFi", typeof(string));
            testata.Columns.Add("PIva", typeof(string));
            testata.Columns.Add("DocNum", typeof(string));
            // SlpCode is Int16 in both header and lines; values above 32767 cannot be stored.
            testata.Columns.Add("SlpCode", typeof(short));
            testata.Columns.Add("Comments", typeof(string));
            testata.Columns.Add("Causale", typeof(string));
            testata.Columns.Add("Address2", typeof(string));
            testata.Columns.Add("U_CAMPACQU", typeof(string));
            testata.Columns.Add("U_BRAND", typeof(short));
            testata.Columns.Add("U_Vettore1", typeof(string));
            testata.Columns.Add("U_Vettore2", typeof(string));
            // U_N_Colli and U_Peso are Double while the money columns are Decimal.
            testata.Columns.Add("U_N_Colli", typeof(double));
            testata.Columns.Add("U_Peso", typeof(double));
            testata.Columns.Add("U_VETERINARIO", typeof(string));
            testata.Columns.Add("U_STATORICETTA", typeof(int));
            testata.Columns.Add("U_NUMRIC", typeof(int));

            righe.TableName = "PELBEVO_DOCUMENT_LINE";
            righe.Columns.Add("ItemCode", typeof(string));
            righe.Columns.Add("ItemName", typeof(string));
            righe.Columns.Add("Dscription", typeof(string));
            // Both Qta and Quantity exist; RichiediArticolo fills Quantity and filters on it.
            righe.Columns.Add("Qta", typeof(decimal));
            righe.Columns.Add("Quantity", typeof(decimal));
            righe.Columns.Add("WhsCode", typeof(string));
            righe.Columns.Add("DiscPrcnt", typeof(decimal));
            righe.Columns.Add("UnitePrice", typeof(decimal));
            righe.Columns.Add("VatPrcnt", typeof(decimal));
            righe.Columns.Add("VatGroup", typeof(string));
            righe.Columns.Add("UpdInvntry", typeof(string));
            righe.Columns.Add("BaseType", typeof(int));
            righe.Columns.Add("BaseEntry", typeof(int));
            righe.Columns.Add("BaseLine", typeof(int));
            righe.Columns.Add("Text", typeof(string));
            righe.Columns.Add("ItmsGrpNam", typeof(string));
            righe.Columns.Add("Classe", typeof(string));
            righe.Columns.Add("SlpCode", typeof(short));
            righe.Columns.Add("PriceAfVat", typeof(decimal));
            righe.Columns.Add("CampAcqu", typeof(string));
            righe.Columns.Add("Barcode", typeof(string));
            righe.Columns.Add("Messaggio", typeof(string));
            righe.Columns.Add("Referenza", typeof(string));
            righe.Columns.Add("Colore", typeof(string));
            righe.Columns.Add("Variante", typeof(string));
            righe.Columns.Add("Misura", typeof(string));
            // Photos travel as raw bytes inside the line table.
            righe.Columns.Add("Foto", typeof(byte[]));
            righe.Columns.Add("U_NOTE", typeof(string));
            righe.Columns.Add("U_BASELINEPRICE", typeof(decimal));
            righe.Columns.Add("U_BASELINEDISC", typeof(decimal));
            righe.Columns.Add("U_CAUSVEN", typeof(string));
            righe.Columns.Add("U_SCRIG1", typeof(decimal));
            righe.Columns.Add("U_SCRIG2", typeof(decimal));
            righe.Columns.Add("U_SCRIG3", typeof(decimal));
            righe.Columns.Add("U_SCRIG4", typeof(decimal));
            righe.Columns.Add("U_CODTAG", typeof(string));
            righe.Columns.Add("U_INDTAG", typeof(int));

            // Header added before lines; callers look both up by name, not by position.
            result.Tables.Add(testata);
            result.Tables.Add(righe);

            return result;
        }

        /// <summary>
        /// Hands the whole zipped payload to the BL without unpacking it here. The BL returns a
        /// result number and the new DocEntry, and a positive result is stamped as a stock transfer
        /// with that number as the key.
        /// </summary>
        public DocServiceResult WriteStockTransferDaOrdine(byte[] dati)
        {
            DocServiceResult result = null;

            try
            {
                // init
                string azienda = SessionManager.GetInstance().GetDBName(SessionManager.GetIncomingSessionID());

                int soaid = SessionManager.GetInstance().GetSOAID(SessionManager.GetIncomingSessionID());

                var whBL = BLManager.GetInstance().GetBusinessManager<WarehousesBL>();

                whBL.SetDatabase(Utils.GetDataBase(azienda));

                int outDocEntry = -1;

                // Unlike the other writers, the BL receives the raw bytes and does its own
                // unpacking.
                var res = whBL.WriteStockTransferDaOrdine(dati, soaid, azienda, Utils.GetAddOnType(azienda), out outDocEntry);

                var validationErrors = ValidationErrorConverter.ConvertToServiceValidationErrorList(whBL.GetLastValidationErrors());

                result = new DocServiceResult(res, outDocEntry, validationErrors);
                // Stock-transfer object type with res as the DocEntry key.
                if (res > 0)
                    SetSoaIdProvenienza(Convert.ToInt32(BoObjectTypes.oStockTransfer), res, azienda, soaid);

            }
            catch (Exception ex)
            {
                Logger.Error("Errore nella scrittura del trasferimento merce da");
                Logger.Error(ex);
                throw new FaultException(ex.Message);
            }

            return result;
        }


        /// <summary>
        /// Scrittura reso merce verso fornitori
        /// </summary>
        /// <param name="dati"></param>
        /// <returns></returns>
        public DocServiceResult WriteResoFornitore(byte[] dati)
        {
            // Stays null only when a fault is thrown.
            DocServiceResult result = null;

            try
            {
                // init
                string azienda = SessionManager.GetInstance().GetDBName(SessionManager.GetIncomingSessionID());

                int soaid = SessionManager.GetInstance().GetSOAID(SessionManager.GetIncomingSessionID());

                var ms = new MemoryStream(dati);
                ZipFile zip = new ZipFile(ms);

                var exportData = DataUtils.GetDSFromZip(zip);

                // This payload uses the table names of GetDocumentDataSet, PELBEVO_DOCUMENT and
                // PELBEVO_DOCUMENT_LINE, not TESTATA and RIGHE.
                var testata = exportData.Tables["PELBEVO_DOCUMENT"];
                var righe = exportData.Tables["PELBEVO_DOCUMENT_LINE"];

                // Casting the first line's WhsCode makes an empty line table, a missing one or a
                // DBNull code fail here, before the BL is called.
                var whsCode = (string)righe.Rows[0]["WhsCode"];

                int outDocEntry = -1;

                var whBL = BLManager.GetInstance().GetBusinessManager<WarehousesBL>();

                whBL.SetDatabase(Utils.GetDataBase(azienda));



                // No apostrophe handling on this path; item codes reach the BL as sent.
                var res = whBL.WriteResoFornitore(testata, righe, azienda, out outDocEntry, Utils.GetAddOnType(azienda));

                var validationErrors = ValidationErrorConverter.ConvertToServiceValidationErrorList(whBL.GetLastValidationErrors());

                result = new DocServiceResult(res, outDocEntry, validationErrors);
                // Stamped as oPurchaseReturns with res as the DocEntry key.
                if (res > 0)
                    SetSoaIdProvenienza(Convert.ToInt32(BoObjectTypes.oPurchaseReturns), res, azienda, soaid);
            }
            catch (Exception ex)
            {
                Logger.Error("Errore nella scrittura del reso merce");
                Logger.Error(ex);
                throw new FaultException(ex.Message);
            }


            return result;
        }

        /// <summary>
        /// Writes one SAP document whose kind comes from the header's ObjType. Each listed value
        /// calls its own BL writer and wraps the result with validation errors. 17 goes through
        /// WriteOrdineCliente after some extra preparation, and any other value returns one WHSSRV
        /// error without writing. No case here calls SetSoaIdProvenienza.
        /// </summary>
        public DocServiceResult WriteSAPDocument(byte[] dati)
        {
            DocServiceResult result = null;
            try
            {
                // The zip is opened before the session is consulted, so a malformed payload fails
                // first.
                var ms = new MemoryStream(dati);
                ZipFile zip = new ZipFile(ms);

                var exportData = DataUtils.GetDSFromZip(zip);

                var testata = exportData.Tables["PELBEVO_DOCUMENT"];
                var righe = exportData.Tables["PELBEVO_DOCUMENT_LINE"];

                string azienda = SessionManager.GetInstance().GetDBName(SessionManager.GetIncomingSessionID());

                int soaid = SessionManager.GetInstance().GetSOAID(SessionManager.GetIncomingSessionID());

                var whBL = BLManager.GetInstance().GetBusinessManager<WarehousesBL>();

                whBL.SetDatabase(Utils.GetDataBase(azienda));

                // int.Parse of the text: DBNull gives "" and a FormatException, returned as a
                // fault.
                int ObjType = int.Parse(testata.Rows[0]["ObjType"].ToString());
                int outDocEntry = -1;
                // -1 stays in res for the paths that return without writing.
                int res = -1;
                // Each case builds result from its own error conversion right after its BL call,
                // so the errors belong to that write.
                switch (ObjType)
                {
                    case 13: //Fattura ProForma
                        res = whBL.WriteFatturaProForma(testata, righe, azienda, out outDocEntry, Utils.GetAddOnType(azienda));
                        var validationErrorsInv = ValidationErrorConverter.ConvertToServiceValidationErrorList(whBL.GetLastValidationErrors());

                        result = new DocServiceResult(res, outDocEntry, validationErrorsInv);

                        break;
                    // 15 hands the same tables to WriteConsegna.
                    case 15:
                        res = whBL.WriteConsegna(testata, righe, azienda, out outDocEntry, Utils.GetAddOnType(azienda));
                        var validationErrorsDeli = ValidationErrorConverter.ConvertToServiceValidationErrorList(whBL.GetLastValidationErrors());

                        result = new DocServiceResult(res, outDocEntry, validationErrorsDeli);
                        break;
                    // 20 goes to WriteCarico.
                    case 20:
                        res = whBL.WriteCarico(testata, righe, azienda, out outDocEntry, Utils.GetAddOnType(azienda));
                        var validationErrorsRec = ValidationErrorConverter.ConvertToServiceValidationErrorList(whBL.GetLastValidationErrors());

                        result = new DocServiceResult(res, outDocEntry, validationErrorsRec);
                        break;
                    // 21 reuses WriteResoFornitore, the same BL method as the WriteResoFornitore
                    // operation, without that operation's stamping.
                    case 21:
                        res = whBL.WriteResoFornitore(testata, righe, azienda, out outDocEntry, Utils.GetAddOnType(azienda));
                        var validationErrorsRecRes = ValidationErrorConverter.ConvertToServiceValidationErrorList(whBL.GetLastValidationErrors());

                        result = new DocServiceResult(res, outDocEntry, validationErrorsRecRes);
                        break;
                    // Same BL writer as the WriteCaricoGenerico operation, again without stamping.
                    case 59: //Carico Generico
                        res = whBL.WriteCaricoGenerico(testata, righe, azienda, out outDocEntry, Utils.GetAddOnType(azienda));
                        var validationErrorsCarGen = ValidationErrorConverter.ConvertToServiceValidationErrorList(whBL.GetLastValidationErrors());

                        result = new DocServiceResult(res, outDocEntry, validationErrorsCarGen);
                        break;
                    case 60: //Uscita Generica
                        res = whBL.WriteUscitaGenerica(testata, righe, azienda, out outDocEntry, Utils.GetAddOnType(azienda));
                        var validationErrorsUscGen = ValidationErrorConverter.ConvertToServiceValidationErrorList(whBL.GetLastValidationErrors());

                        result = new DocServiceResult(res, outDocEntry, validationErrorsUscGen);
                        break;
                    // 14 goes to WriteNotaCreditoVendita.
                    case 14://Nota Credito
                        res = whBL.WriteNotaCreditoVendita(testata, righe, azienda, out outDocEntry, Utils.GetAddOnType(azienda));
                        var validationErrorsNCVen = ValidationErrorConverter.ConvertToServiceValidationErrorList(whBL.GetLastValidationErrors());

                        result = new DocServiceResult(res, outDocEntry, validationErrorsNCVen);
                        break;
                    case 17:
                        string cardCode = testata.Rows[0]["CardCode"].ToString();
                        // For 17 the warehouse is the session store's, from GetMagazzino, not a
                        // value from the payload.
                        string whsCode = whBL.GetMagazzino(soaid);
                        // TaxDate must be a DateTime; DBNull throws and becomes a fault.
                        DateTime taxdate = (DateTime)testata.Rows[0]["TaxDate"];
                        string campacq = "";
                        // DBNull Comments becomes "".
                        string commenti = testata.Rows[0]["Comments"].ToString();
                        // objFinale is optional: a missing column or DBNull falls back to "17".
                        string objOrigine = testata.Columns.Contains("objFinale") && testata.Rows[0]["objFinale"] != DBNull.Value ? testata.Rows[0]["objFinale"].ToString() : "17";

                        BoObjectTypes objTypeDoc = BoObjectTypes.oOrders;
                        BoYesNoEnum borrowed = BoYesNoEnum.tNO;
                        // "15" writes a delivery-note type with borrowed set to tYES; "17" and
                        // every other value write an order with tNO, so the default repeats the
                        // "17" case.
                        switch (objOrigine)
                        {
                            case "17":
                                objTypeDoc = BoObjectTypes.oOrders;
                                borrowed = BoYesNoEnum.tNO;
                                break;
                            case "15":
                                objTypeDoc = BoObjectTypes.oDeliveryNotes;
                                borrowed = BoYesNoEnum.tYES;
                                break;
                            default:
                                objTypeDoc = BoObjectTypes.oOrders;
                                borrowed = BoYesNoEnum.tNO;
                                break;
                        }

                        // Only companies with the CAMPAGNA_ACQUISTI add-on need a purchase
                        // campaign for TaxDate; for the others campacq stays "".
                        if (Utils.GetAddOnType(azienda) == AddOnType.CAMPAGNA_ACQUISTI)
                        {
                            //leggo campagna acquisti
                            campacq = whBL.GetCampAcquisti(taxdate);
                            // A blank campaign sets result to a WHSSD error with res and
                            // outDocEntry still -1; the null check below then skips the write.
                            if (campacq.Trim().Equals(""))
                            {
                                ServiceValidationError sve = new ServiceValidationError("WHSSD", "Nessuna campagna acquisti per la data inserita");
                                List<ServiceValidationError> wsl = new List<ServiceValidationError>();
                                wsl.Add(sve);
                                result = new DocServiceResult(res, outDocEntry, wsl);

                            }
                        }

                        // result is still null unless the campaign check failed.
                        if (result == null)
                        {
                            // The borrowed flag, customer, comments, store warehouse and line
                            // table go in, followed by the campaign and the document type chosen
                            // above; the header table itself is not passed.
                            res = whBL.WriteOrdineCliente(borrowed, cardCode, commenti, whsCode, righe, azienda, Utils.GetAddOnType(azienda), "", campacq, out outDocEntry, objTypeDoc);
                            var validationErrorsOCliente = ValidationErrorConverter.ConvertToServiceValidationErrorList(whBL.GetLastValidationErrors());

                            result = new DocServiceResult(res, outDocEntry, validationErrorsOCliente);
                        }

                        break;
                    default:
                        // Unknown ObjType: for example 99 returns "ObjType 99 non valido" and
                        // writes nothing; outDocEntry and res are both still -1 here.
                        List<ServiceValidationError> lista = new List<ServiceValidationError>();
                        lista.Add(new ServiceValidationError("WHSSRV", "ObjType " + ObjType.ToString() + " non valido"));
                        result = new DocServiceResult(outDocEntry, res, lista);
                        break;

                }

            }
            catch (Exception ex)
            {
                // The message is logged in the text line as well as in the exception entry.
                Logger.Error("Errore nella scrittura del documento: " + ex.Message);
                Logger.Error(ex);
                throw new FaultException(ex.Message);
            }
            return result;
        }

        /// <summary>
        /// Scrittura incasso
        /// </summary>
        /// <param name="dati"></param>
        /// <returns></returns>
        public IntServiceResult WriteSAPInPayment(byte[] dati)
        {
            // Stays null only when a fault is thrown.
            IntServiceResult result = null;

            try
            {
                var ms = new MemoryStream(dati);
                // Collects the errors this method raises itself, separate from BL validation
                // errors.
                List<ServiceValidationError> lisError = new List<ServiceValidationError>();
                ZipFile zip = new ZipFile(ms);

                var exportData = DataUtils.GetDSFromZip(zip);

                // Payment header table; a missing table gives null and fails at the ObjType_Doc
                // read.
                var testata = exportData.Tables["PELBEVO_PAYMENT_M"];

                // Instalment rows are optional. An empty table stands in when PELBEVO_PAYM_ROW is
                // absent, so righe is never null below.
                DataTable righe = new DataTable();
                // Tables.Contains checks by name before the indexer is used.
                if (exportData.Tables.Contains("PELBEVO_PAYM_ROW"))
                {
                    righe = exportData.Tables["PELBEVO_PAYM_ROW"];
                }

                string azienda = SessionManager.GetInstance().GetDBName(SessionManager.GetIncomingSessionID());

                int soaid = SessionManager.GetInstance().GetSOAID(SessionManager.GetIncomingSessionID());

                ConnectionServiceManager csm = new ConnectionServiceManager();
                // Store configuration for this SOAID and company; its Magazzino is the warehouse
                // passed to both payment writers.
                DBConfiguration conf = csm.GetDBConfiguration(soaid, azienda);

                var whBL = BLManager.GetInstance().GetBusinessManager<WarehousesBL>();

                whBL.SetDatabase(Utils.GetDataBase(azienda));

                // The unboxing cast needs ObjType_Doc stored as Int32.
                int ObjType = (int)testata.Rows[0]["ObjType_Doc"];
                // Only 13 is accepted; any other value returns -1 with a WHSPYM error and no BL
                // call.
                if (ObjType == 13)
                {
                    List<ServiceValidationError> validationErrors = null;
                    int res = -1;
                    // No instalment rows: the BL works from the invoice named by FatturaDocEntry
                    // in the header, which must be an Int32.
                    if (righe == null || righe.Rows.Count == 0)
                    {
                        //leggere le righe dalla fattura
                        res = whBL.WriteFattPayment(testata, (int)testata.Rows[0]["FatturaDocEntry"], azienda, soaid, conf.Magazzino);
                        validationErrors = ValidationErrorConverter.ConvertToServiceValidationErrorList(whBL.GetLastValidationErrors());

                        result = new IntServiceResult(res, validationErrors);
                    }
                    else
                    {

                        // Select returns the rows whose TransType differs from 'FC'; the payment
                        // is written only when there are none. Example: rows FC, FC go to
                        // WriteInPayment; rows FC, RC return -1 with an error. A row table without
                        // a TransType column makes Select throw, which becomes a fault.
                        if (righe.Select("TransType<>'FC'").Length == 0)
                        {

                            res = whBL.WriteInPayment(testata, righe, azienda, soaid, conf.Magazzino);
                            validationErrors = ValidationErrorConverter.ConvertToServiceValidationErrorList(whBL.GetLastValidationErrors());

                            result = new IntServiceResult(res, validationErrors);

                        }
                        else
                        {
                            // Rejection keeps the WHSPYM code and returns -1 with no BL call.
                            lisError.Add(new ServiceValidationError("WHSPYM", "ObjType " + ObjType.ToString() + " della rata non valido"));
                            result = new IntServiceResult(-1, lisError);
                        }
                    }
                }
                else
                {
                    // Same error code for a header type other than 13.
                    lisError.Add(new ServiceValidationError("WHSPYM", "ObjType " + ObjType.ToString() + " non valido"));
                    result = new IntServiceResult(-1, lisError);
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Errore nella scrittura del pagamento in entrata");
                Logger.Error(ex);
                throw new FaultException(ex.Message);
            }

            return result;
        }

        public IntServiceResult WriteR1MoneyMovement(byte[] dati)
        {
            // Stays null only when a fault is thrown.
            IntServiceResult result = null;

            try
            {
                var ms = new MemoryStream(dati);
                List<ServiceValidationError> lisError = new List<ServiceValidationError>();
                ZipFile zip = new ZipFile(ms);

                var exportData = DataUtils.GetDSFromZip(zip);

                // Movement header; it is passed on even when null.
                var testata = exportData.Tables["PELBEVO_VENPAG_T"];

                // Both detail tables are optional. Empty tables stand in when PELBEVO_VENPAG_P or
                // PELBEVO_VEN_S are missing, so the BL never receives null.
                DataTable righe = new DataTable();
                // Each optional table is swapped in only when present by name.
                if (exportData.Tables.Contains("PELBEVO_VENPAG_P"))
                {
                    righe = exportData.Tables["PELBEVO_VENPAG_P"];
                }

                DataTable incassi = new DataTable();
                if (exportData.Tables.Contains("PELBEVO_VEN_S"))
                {
                    incassi = exportData.Tables["PELBEVO_VEN_S"];
                }

                string azienda = SessionManager.GetInstance().GetDBName(SessionManager.GetIncomingSessionID());

                int soaid = SessionManager.GetInstance().GetSOAID(SessionManager.GetIncomingSessionID());

                ConnectionServiceManager csm = new ConnectionServiceManager();
                // Store configuration for this SOAID; its Magazzino is passed to
                // WriteMoneyMovement.
                DBConfiguration conf = csm.GetDBConfiguration(soaid, azienda);

                var whBL = BLManager.GetInstance().GetBusinessManager<WarehousesBL>();

                whBL.SetDatabase(Utils.GetDataBase(azienda));

                int docEntry = -1;
                List<ServiceValidationError> validationErrors = null;

                // Records the movement from header, row table and collections table, with company,
                // SOAID and store warehouse; the returned number goes back as the result with no
                // ObjType check and no stamping.
                docEntry = whBL.WriteMoneyMovement(testata, righe, incassi, azienda, soaid, conf.Magazzino);
                validationErrors = ValidationErrorConverter.ConvertToServiceValidationErrorList(whBL.GetLastValidationErrors());

                result = new IntServiceResult(docEntry, validationErrors);
            }
            catch (Exception ex)
            {
                Logger.Error("Errore nella scrittura del movimento di cassa");
                Logger.Error(ex);
                throw new FaultException(ex.Message);
            }

            return result;
        }


        /// <summary>
        /// Reperimento clienti
        /// </summary>
        /// <returns></returns>
        public byte[] GetClientiCard(string whsCode, string[] options)
        {

            // Null only if the BL returns null.
            byte[] result = null;

            try
            {
                // init
                string azienda = SessionManager.GetInstance().GetDBName(SessionManager.GetIncomingSessionID());

                // business

                var whBL = BLManager.GetInstance().GetBusinessManager<WarehousesBL>();

                whBL.SetDatabase(Utils.GetDataBase(azienda));

                // whsCode and options pass straight through; no SOAID is read.
                result = whBL.GetClientiCard(whsCode, options);

            }
            catch (Exception ex)
            {
                Logger.Error("Errore nel reperimento dei documenti da riscontrare");
                Logger.Error(ex);

                throw new FaultException(ex.Message);
            }

            return result;
        }

        /// <summary>
        /// Reperimento fornitori
        /// </summary>
        /// <returns></returns>
        public byte[] GetFornitori()
        {

            // Null only if the BL returns null.
            byte[] result = null;

            try
            {
                // init
                string azienda = SessionManager.GetInstance().GetDBName(SessionManager.GetIncomingSessionID());

                // business

                var whBL = BLManager.GetInstance().GetBusinessManager<WarehousesBL>();

                whBL.SetDatabase(Utils.GetDataBase(azienda));
                // The SOAID is set as a property on the BL rather than passed as an argument, and
                // it has to be set before GetFornitori runs.
                whBL.SOAID = SessionManager.GetInstance().GetSOAID(SessionManager.GetIncomingSessionID());

                result = whBL.GetFornitori();

            }
            catch (Exception ex)
            {
                Logger.Error("Errore nel reperimento dei documenti da riscontrare");
                Logger.Error(ex);

                throw new FaultException(ex.Message);
            }

            return result;
        }

        /// <summary>
        /// Zipped list from the BL's GetListMerceDaConsegnareDaProforma for the given cardCode,
        /// with the SOAID.
        /// </summary>
        public byte[] GetListMerceDaConsegnareDaProforma(string cardCode)
        {

            byte[] result = null;

            try
            {
                // init
                string azienda = SessionManager.GetInstance().GetDBName(SessionManager.GetIncomingSessionID());

                int soaid = SessionManager.GetInstance().GetSOAID(SessionManager.GetIncomingSessionID());

                // business

                var whBL = BLManager.GetInstance().GetBusinessManager<WarehousesBL>();

                whBL.SetDatabase(Utils.GetDataBase(azienda));
                // SOAID first, then the customer code.
                result = whBL.GetListMerceDaConsegnareDaProforma(soaid, cardCode);

            }
            catch (Exception ex)
            {
                Logger.Error("Errore nel reperimento dei documenti da riscontrare");
                Logger.Error(ex);

                throw new FaultException(ex.Message);
            }

            return result;
        }

        /// <summary>
        /// Zipped supplier-order lines for a supplier code, from the BL.
        /// </summary>
        public byte[] GetListRigheOrdiniFornitore(string codiceFornitore)
        {

            byte[] result = null;

            try
            {
                // init
                string azienda = SessionManager.GetInstance().GetDBName(SessionManager.GetIncomingSessionID());

                int soaid = SessionManager.GetInstance().GetSOAID(SessionManager.GetIncomingSessionID());

                // business

                var whBL = BLManager.GetInstance().GetBusinessManager<WarehousesBL>();

                whBL.SetDatabase(Utils.GetDataBase(azienda));
                // The add-on type is passed as well, unlike GetListMerceDaConsegnareDaProforma.
                result = whBL.GetListRigheOrdiniFornitore(soaid, codiceFornitore, Utils.GetAddOnType(azienda));

            }
            catch (Exception ex)
            {
                Logger.Error("Errore nel reperimento dei documenti da riscontrare");
                Logger.Error(ex);

                throw new FaultException(ex.Message);
            }

            return result;
        }

        /// <summary>
        /// Pass-through with an untyped object[] in and an object out: the BL receives SOAID,
        /// company name and add-on type ahead of the caller's parameters, and whatever it returns
        /// goes back unchanged.
        /// </summary>
        public object CustomMethod1(object[] parametri)
        {

            object result = null;

            try
            {
                // init
                string azienda = SessionManager.GetInstance().GetDBName(SessionManager.GetIncomingSessionID());

                int soaid = SessionManager.GetInstance().GetSOAID(SessionManager.GetIncomingSessionID());

                // business
                var whBL = BLManager.GetInstance().GetBusinessManager<WarehousesBL>();

                whBL.SetDatabase(Utils.GetDataBase(azienda));

                // No checks on parametri here; their number and types are left to the BL.
                result = whBL.CustomMethod1(soaid, azienda, Utils.GetAddOnType(azienda), parametri);

            }
            catch (Exception ex)
            {
                // The log text is identical in all four CustomMethod operations; the logged
                // exception is what identifies which one failed.
                Logger.Error("Errore nel metodo GetLista1");
                Logger.Error(ex);

                throw new FaultException(ex.Message);
            }

            return result;
        }

        /// <summary>
        /// Same pass-through contract as CustomMethod1, routed to the BL's CustomMethod2.
        /// </summary>
        public object CustomMethod2(object[] parametri)
        {

            object result = null;

            try
            {
                // init
                string azienda = SessionManager.GetInstance().GetDBName(SessionManager.GetIncomingSessionID());

                int soaid = SessionManager.GetInstance().GetSOAID(SessionManager.GetIncomingSessionID());

                // business
                var whBL = BLManager.GetInstance().GetBusinessManager<WarehousesBL>();

                whBL.SetDatabase(Utils.GetDataBase(azienda));

                result = whBL.CustomMethod2(soaid, azienda, Utils.GetAddOnType(azienda), parametri);

            }
            catch (Exception ex)
            {
                Logger.Error("Errore nel metodo GetLista1");
                Logger.Error(ex);

                throw new FaultException(ex.Message);
            }

            return result;
        }

        /// <summary>
        /// Same pass-through contract as CustomMethod1, routed to the BL's CustomMethod3.
        /// </summary>
        public object CustomMethod3(object[] parametri)
        {

            object result = null;

            try
            {
                // init
                string azienda = SessionManager.GetInstance().GetDBName(SessionManager.GetIncomingSessionID());

                int soaid = SessionManager.GetInstance().GetSOAID(SessionManager.GetIncomingSessionID());

                // business
                var whBL = BLManager.GetInstance().GetBusinessManager<WarehousesBL>();

                whBL.SetDatabase(Utils.GetDataBase(azienda));

                result = whBL.CustomMethod3(soaid, azienda, Utils.GetAddOnType(azienda), parametri);

            }
            catch (Exception ex)
            {
                Logger.Error("Errore nel metodo GetLista1");
                Logger.Error(ex);

                throw new FaultException(ex.Message);
            }

            return result;
        }

        /// <summary>
        /// Same pass-through contract as CustomMethod1, routed to the BL's CustomMethod4.
        /// </summary>
        public object CustomMethod4(object[] parametri)
        {

            object result = null;

            try
            {
                // init
                string azienda = SessionManager.GetInstance().GetDBName(SessionManager.GetIncomingSessionID());

                int soaid = SessionManager.GetInstance().GetSOAID(SessionManager.GetIncomingSessionID());

                // business
                var whBL = BLManager.GetInstance().GetBusinessManager<WarehousesBL>();

                whBL.SetDatabase(Utils.GetDataBase(azienda));

                result = whBL.CustomMethod4(soaid, azienda, Utils.GetAddOnType(azienda), parametri);

            }
            catch (Exception ex)
            {
                Logger.Error("Errore nel metodo GetLista1");
                Logger.Error(ex);

                throw new FaultException(ex.Message);
            }

            return result;
        }

        /// <summary>
        /// Reperimento della lista dei magazzini di reso
        /// </summary>
        /// <returns></returns>
        public byte[] GetMagazziniReso()
        {
            // Null only if zipping fails, since the BL table is not checked.
            byte[] result = null;

            try
            {
                // init
                string azienda = SessionManager.GetInstance().GetDBName(SessionManager.GetIncomingSessionID());

                int soaid = SessionManager.GetInstance().GetSOAID(SessionManager.GetIncomingSessionID());

                // business

                var whBL = BLManager.GetInstance().GetBusinessManager<WarehousesBL>();

                whBL.SetDatabase(Utils.GetDataBase(azienda));

                // Return warehouses for the session store, zipped without a null check.
                DataTable dt = whBL.GetMagazziniReso(soaid);

                result = DataUtils.GetZipFromTable(dt);
            }
            catch (Exception ex)
            {
                Logger.Error("Errore nel reperimento dei documenti da riscontrare");
                Logger.Error(ex);

                throw new FaultException(ex.Message);
            }

            return result;
        }

        /// <summary>
        /// Scrittura trasferimento reso a fornitore
        /// </summary>
        /// <param name="dati"></param>
        /// <returns></returns>
        public DocServiceResult WriteTrasferimentoResoAFornitore(byte[] dati)
        {
            // Stays null only when a fault is thrown.
            DocServiceResult result = null;

            try
            {
                // init
                string azienda = SessionManager.GetInstance().GetDBName(SessionManager.GetIncomingSessionID());

                int soaid = SessionManager.GetInstance().GetSOAID(SessionManager.GetIncomingSessionID());

                var dataBL = BLManager.GetInstance().GetBusinessManager<WareHouseExtBL>();
                dataBL.SetDatabase(Utils.GetDataBase(azienda));

                var whBL = BLManager.GetInstance().GetBusinessManager<WarehousesBL>();
                whBL.SetDatabase(Utils.GetDataBase(azienda));

                // The session store's extended record is passed to the BL as wExt.
                var wExt = dataBL.GetWarehouseExtFromSOAID(soaid);

                var ms = new MemoryStream(dati);
                ZipFile zip = new ZipFile(ms);

                var exportData = DataUtils.GetDSFromZip(zip);

                // Item codes in RIGHE are not unescaped on this path, unlike WriteStockTransfer.
                var testata = exportData.Tables["TESTATA"];
                var righe = exportData.Tables["RIGHE"];

                var whsTo = "";

                // The warehouse here is the session store's own code from GetMagazzino; the
                // header's WhsTo is not read.
                whsTo = whBL.GetMagazzino(soaid);

                int outDocEntry = -1;

                Dictionary<string, int> listIndtag = null;

                // Results come back through out parameters; listIndtag is not read afterwards.
                var res = whBL.WriteTrasferimentoResoAFornitore(whsTo, wExt, testata, righe, azienda, out outDocEntry, Utils.GetAddOnType(azienda), out listIndtag);

                var validationErrors = ValidationErrorConverter.ConvertToServiceValidationErrorList(whBL.GetLastValidationErrors());

                result = new DocServiceResult(res, outDocEntry, validationErrors);
                // Stock-transfer type with res as the DocEntry key.
                if (res > 0)
                    SetSoaIdProvenienza(Convert.ToInt32(BoObjectTypes.oStockTransfer), res, azienda, soaid);
            }
            catch (Exception ex)
            {
                Logger.Error("Errore nell scrittura del trasferimento merce: " + ex.Message);
                Logger.Error(ex);
                throw new FaultException(ex.Message);
            }

            return result;
        }

        /// <summary>
        /// Scrittura trasferimento reso da fornitore
        /// </summary>
        /// <param name="dati"></param>
        /// <returns></returns>
        public DocServiceResult WriteTrasferimentoResoDaFornitore(byte[] dati)
        {
            // Stays null only when a fault is thrown.
            DocServiceResult result = null;

            try
            {
                // init
                string azienda = SessionManager.GetInstance().GetDBName(SessionManager.GetIncomingSessionID());

                int soaid = SessionManager.GetInstance().GetSOAID(SessionManager.GetIncomingSessionID());

                var dataBL = BLManager.GetInstance().GetBusinessManager<WareHouseExtBL>();
                dataBL.SetDatabase(Utils.GetDataBase(azienda));

                var whBL = BLManager.GetInstance().GetBusinessManager<WarehousesBL>();
                whBL.SetDatabase(Utils.GetDataBase(azienda));

                var wExt = dataBL.GetWarehouseExtFromSOAID(soaid);

                var ms = new MemoryStream(dati);
                ZipFile zip = new ZipFile(ms);

                var exportData = DataUtils.GetDSFromZip(zip);

                // Same TESTATA and RIGHE layout as WriteStockTransfer, without the apostrophe
                // step.
                var testata = exportData.Tables["TESTATA"];
                var righe = exportData.Tables["RIGHE"];

                // ANAGRAFICA ASSOCIATA AL MAGAZZINO DESTINAZIONE DAL FORMATO TT.NNNN

                var whsTo = (string)testata.Rows[0]["WhsTo"];

                WarehouseExt wExtTO = null;

                // Same two-step destination resolution as WriteStockTransfer: this lookup supplies
                // only the business partner.
                wExtTO = dataBL.GetWarehouseExt(whsTo);

                if (wExtTO == null)
                {
                    throw new Exception("Nessuna informazione estesa trovata per il magazzino " + whsTo);
                }

                // Read before wExtTO is reassigned below.
                var bpAssociato = wExtTO.BpAssociato;

                // A null here makes wExtTO.WhsCode throw below, returned as a fault.
                wExtTO = dataBL.GetWarehouseExtDestinazione(whsTo);

                // fine recupero anagrafica magazzino destinazione



                int outDocEntry = -1;

                Dictionary<string, int> listIndtag = null;

                // Same argument layout as WriteStockTransfer, with out parameters instead of ref.
                var res = whBL.WriteTrasferimentoResoDaFornitore(wExt, bpAssociato, wExtTO.WhsCode, testata, righe, azienda, out outDocEntry, Utils.GetAddOnType(azienda), out listIndtag);

                var validationErrors = ValidationErrorConverter.ConvertToServiceValidationErrorList(whBL.GetLastValidationErrors());

                result = new DocServiceResult(res, outDocEntry, validationErrors);
                // Stock-transfer type with res as the DocEntry key.
                if (res > 0)
                    SetSoaIdProvenienza(Convert.ToInt32(BoObjectTypes.oStockTransfer), res, azienda, soaid);
            }
            catch (Exception ex)
            {
                Logger.Error("Errore nell scrittura del trasferimento merce: " + ex.Message);
                Logger.Error(ex);
                throw new FaultException(ex.Message);
            }

            return result;
        }

        /// <summary>
        /// Reperimento merce inviata a fornitore
        /// </summary>
        /// <param name="parametri"></param>
        /// <returns></returns>
        public object GetMerceInviataAFornitore(object[] parametri)
        {
            // Null only if the BL returns null.
            object result = null;

            try
            {
                // init
                string azienda = SessionManager.GetInstance().GetDBName(SessionManager.GetIncomingSessionID());

                int soaid = SessionManager.GetInstance().GetSOAID(SessionManager.GetIncomingSessionID());

                // business
                var whBL = BLManager.GetInstance().GetBusinessManager<WarehousesBL>();

                whBL.SetDatabase(Utils.GetDataBase(azienda));

                // parametri pass through with the SOAID; the BL's object comes back unchanged.
                result = whBL.GetMerceInviataAFornitore(soaid, parametri);

            }
            catch (Exception ex)
            {
                Logger.Error("Errore nel metodo GetMerceInviataAFornitore");
                Logger.Error(ex);

                throw new FaultException(ex.Message);
            }

            return result;
        }

        /// <summary>
        /// Reperimento merce di terzi
        /// </summary>
        /// <param name="parametri"></param>
        /// <returns></returns>
        public object GetMerceTerzi(object[] parametri)
        {
            // Null only if the BL returns null.
            object result = null;

            try
            {
                // init
                string azienda = SessionManager.GetInstance().GetDBName(SessionManager.GetIncomingSessionID());

                int soaid = SessionManager.GetInstance().GetSOAID(SessionManager.GetIncomingSessionID());

                // business
                var whBL = BLManager.GetInstance().GetBusinessManager<WarehousesBL>();

                whBL.SetDatabase(Utils.GetDataBase(azienda));

                // Same pass-through shape as GetMerceInviataAFornitore.
                result = whBL.GetMerceTerzi(soaid, parametri);

            }
            catch (Exception ex)
            {
                Logger.Error("Errore nel metodo GetMerceTerzi");
                Logger.Error(ex);

                throw new FaultException(ex.Message);
            }

            return result;
        }

        /// <summary>
        /// Unpacks the PELBEVO_DOCUMENT tables, writes through the BL with the SOAID as first
        /// argument, and stamps a positive returned number as an inventory entry.
        /// </summary>
        public DocServiceResult WriteCaricoGenericoPerRiparazione(byte[] dati)
        {
            DocServiceResult result = null;

            try
            {
                int outDocEntry = -1;
                int outDocNum = -1;
                var ms = new MemoryStream(dati);
                ZipFile zip = new ZipFile(ms);

                var exportData = DataUtils.GetDSFromZip(zip);

                var testata = exportData.Tables["PELBEVO_DOCUMENT"];
                var righe = exportData.Tables["PELBEVO_DOCUMENT_LINE"];

                var azienda = SessionManager.GetInstance().GetDBName(SessionManager.GetIncomingSessionID());

                int soaid = SessionManager.GetInstance().GetSOAID(SessionManager.GetIncomingSessionID());

                var whBL = BLManager.GetInstance().GetBusinessManager<WarehousesBL>();
                whBL.SetDatabase(Utils.GetDataBase(azienda));

                // The BL's return goes into outDocNum, which then becomes the first value of the
                // result and the DocEntry key for stamping; outDocEntry arrives through out.
                outDocNum = whBL.WriteCaricoGenericoPerRiparazione(soaid, testata, righe, azienda, out outDocEntry, Utils.GetAddOnType(azienda));

                var validationErrors = ValidationErrorConverter.ConvertToServiceValidationErrorList(whBL.GetLastValidationErrors());

                result = new DocServiceResult(outDocNum, outDocEntry, validationErrors);

                // oInventoryGenEntry type with outDocNum as the key.
                if (outDocNum > 0)
                    SetSoaIdProvenienza(Convert.ToInt32(BoObjectTypes.oInventoryGenEntry), outDocNum, azienda, soaid);
            }
            catch (Exception ex)
            {
                Logger.Error("Errore nella scrittura del documento: " + ex.Message);
                Logger.Error(ex);
                throw new FaultException(ex.Message);
            }

            return result;
        }

        /// <summary>
        /// Exit counterpart of WriteCaricoGenericoPerRiparazione, stamped as oInventoryGenExit.
        /// </summary>
        public DocServiceResult WriteUscitaGenericaPerRiparazione(byte[] dati)
        {
            DocServiceResult result = null;

            try
            {
                int outDocEntry = -1;
                int outDocNum = -1;
                var ms = new MemoryStream(dati);
                ZipFile zip = new ZipFile(ms);

                var exportData = DataUtils.GetDSFromZip(zip);

                var testata = exportData.Tables["PELBEVO_DOCUMENT"];
                var righe = exportData.Tables["PELBEVO_DOCUMENT_LINE"];

                var azienda = SessionManager.GetInstance().GetDBName(SessionManager.GetIncomingSessionID());

                int soaid = SessionManager.GetInstance().GetSOAID(SessionManager.GetIncomingSessionID());

                var whBL = BLManager.GetInstance().GetBusinessManager<WarehousesBL>();
                whBL.SetDatabase(Utils.GetDataBase(azienda));

                // SOAID first, as in the entry variant.
                outDocNum = whBL.WriteUscitaGenericaPerRiparazione(soaid, testata, righe, azienda, out outDocEntry, Utils.GetAddOnType(azienda));

                var validationErrors = ValidationErrorConverter.ConvertToServiceValidationErrorList(whBL.GetLastValidationErrors());

                result = new DocServiceResult(outDocNum, outDocEntry, validationErrors);
                if (outDocNum > 0)
                    SetSoaIdProvenienza(Convert.ToInt32(BoObjectTypes.oInventoryGenExit), outDocNum, azienda, soaid);

            }
            catch (Exception ex)
            {
                Logger.Error("Errore nella scrittura del documento: " + ex.Message);
                Logger.Error(ex);
                throw new FaultException(ex.Message);
            }

            return result;
        }

        /// <summary>
        /// Writes a generic exit from the PELBEVO_DOCUMENT tables and stamps a positive number as
        /// oInventoryGenExit.
        /// </summary>
        public DocServiceResult WriteUscitaGenerica(byte[] dati)
        {
            DocServiceResult result = null;

            try
            {
                int outDocEntry = -1;
                int outDocNum = -1;
                var ms = new MemoryStream(dati);
                ZipFile zip = new ZipFile(ms);

                var exportData = DataUtils.GetDSFromZip(zip);

                var testata = exportData.Tables["PELBEVO_DOCUMENT"];
                var righe = exportData.Tables["PELBEVO_DOCUMENT_LINE"];

                var azienda = SessionManager.GetInstance().GetDBName(SessionManager.GetIncomingSessionID());

                int soaid = SessionManager.GetInstance().GetSOAID(SessionManager.GetIncomingSessionID());

                var whBL = BLManager.GetInstance().GetBusinessManager<WarehousesBL>();
                whBL.SetDatabase(Utils.GetDataBase(azienda));

                // No SOAID is passed to the BL here, unlike the repair variant; it is used only
                // for stamping.
                outDocNum = whBL.WriteUscitaGenerica(testata, righe, azienda, out outDocEntry, Utils.GetAddOnType(azienda));

                var validationErrors = ValidationErrorConverter.ConvertToServiceValidationErrorList(whBL.GetLastValidationErrors());

                result = new DocServiceResult(outDocNum, outDocEntry, validationErrors);
                if (outDocNum > 0)
                    SetSoaIdProvenienza(Convert.ToInt32(BoObjectTypes.oInventoryGenExit), outDocNum, azienda, soaid);

            }
            catch (Exception ex)
            {
                Logger.Error("Errore nella scrittura del documento: " + ex.Message);
                Logger.Error(ex);
                throw new FaultException(ex.Message);
            }

            return result;
        }

        /// <summary>
        /// Writes a generic entry from the PELBEVO_DOCUMENT tables and stamps a positive number as
        /// oInventoryGenEntry.
        /// </summary>
        public DocServiceResult WriteCaricoGenerico(byte[] dati)
        {
            DocServiceResult result = null;

            try
            {
                int outDocEntry = -1;
                int outDocNum = -1;
                var ms = new MemoryStream(dati);
                ZipFile zip = new ZipFile(ms);

                var exportData = DataUtils.GetDSFromZip(zip);

                var testata = exportData.Tables["PELBEVO_DOCUMENT"];
                var righe = exportData.Tables["PELBEVO_DOCUMENT_LINE"];

                var azienda = SessionManager.GetInstance().GetDBName(SessionManager.GetIncomingSessionID());

                int soaid = SessionManager.GetInstance().GetSOAID(SessionManager.GetIncomingSessionID());

                var whBL = BLManager.GetInstance().GetBusinessManager<WarehousesBL>();
                whBL.SetDatabase(Utils.GetDataBase(azienda));

                // Same BL call as case 59 of WriteSAPDocument, which does not stamp.
                outDocNum = whBL.WriteCaricoGenerico(testata, righe, azienda, out outDocEntry, Utils.GetAddOnType(azienda));

                var validationErrors = ValidationErrorConverter.ConvertToServiceValidationErrorList(whBL.GetLastValidationErrors());

                result = new DocServiceResult(outDocNum, outDocEntry, validationErrors);
                if (outDocNum > 0)
                    SetSoaIdProvenienza(Convert.ToInt32(BoObjectTypes.oInventoryGenEntry), outDocNum, azienda, soaid);

            }
            catch (Exception ex)
            {
                Logger.Error("Errore nella scrittura del documento: " + ex.Message);
                Logger.Error(ex);
                throw new FaultException(ex.Message);
            }

            return result;
        }

        /// <summary>
        /// Writes a delivery from the PELBEVO_DOCUMENT tables and stamps a positive number as
        /// oDeliveryNotes.
        /// </summary>
        public DocServiceResult WriteConsegna(byte[] dati)
        {
            DocServiceResult result = null;

            try
            {
                int outDocEntry = -1;
                int outDocNum = -1;
                var ms = new MemoryStream(dati);
                ZipFile zip = new ZipFile(ms);

                var exportData = DataUtils.GetDSFromZip(zip);

                var testata = exportData.Tables["PELBEVO_DOCUMENT"];
                var righe = exportData.Tables["PELBEVO_DOCUMENT_LINE"];

                var azienda = SessionManager.GetInstance().GetDBName(SessionManager.GetIncomingSessionID());

                int soaid = SessionManager.GetInstance().GetSOAID(SessionManager.GetIncomingSessionID());

                var whBL = BLManager.GetInstance().GetBusinessManager<WarehousesBL>();
                whBL.SetDatabase(Utils.GetDataBase(azienda));

                // Same BL call as case 15 of WriteSAPDocument.
                outDocNum = whBL.WriteConsegna(testata, righe, azienda, out outDocEntry, Utils.GetAddOnType(azienda));

                var validationErrors = ValidationErrorConverter.ConvertToServiceValidationErrorList(whBL.GetLastValidationErrors());

                result = new DocServiceResult(outDocNum, outDocEntry, validationErrors);
                // Key is outDocNum, the BL's return, not outDocEntry.
                if (outDocNum > 0)
                    SetSoaIdProvenienza(Convert.ToInt32(BoObjectTypes.oDeliveryNotes), outDocNum, azienda, soaid);

            }
            catch (Exception ex)
            {
                Logger.Error("Errore nella scrittura del documento: " + ex.Message);
                Logger.Error(ex);
                throw new FaultException(ex.Message);
            }

            return result;
        }

        /// <summary>
        /// Same flow as WriteResoFornitore, without reading the first line's WhsCode, through the
        /// repair-specific BL writer.
        /// </summary>
        public DocServiceResult WriteResoFornitoreDaRiparazione(byte[] dati)
        {
            DocServiceResult result = null;

            try
            {
                // init
                string azienda = SessionManager.GetInstance().GetDBName(SessionManager.GetIncomingSessionID());

                int soaid = SessionManager.GetInstance().GetSOAID(SessionManager.GetIncomingSessionID());

                var ms = new MemoryStream(dati);
                ZipFile zip = new ZipFile(ms);

                var exportData = DataUtils.GetDSFromZip(zip);

                var testata = exportData.Tables["PELBEVO_DOCUMENT"];
                var righe = exportData.Tables["PELBEVO_DOCUMENT_LINE"];

                int outDocEntry = -1;

                var whBL = BLManager.GetInstance().GetBusinessManager<WarehousesBL>();

                whBL.SetDatabase(Utils.GetDataBase(azienda));

                // Company, tables and add-on type; the SOAID is used only for stamping.
                var res = whBL.WriteResoFornitoreDaRiparazione(testata, righe, azienda, out outDocEntry, Utils.GetAddOnType(azienda));

                var validationErrors = ValidationErrorConverter.ConvertToServiceValidationErrorList(whBL.GetLastValidationErrors());

                result = new DocServiceResult(res, outDocEntry, validationErrors);
                if (res > 0)
                    SetSoaIdProvenienza(Convert.ToInt32(BoObjectTypes.oPurchaseReturns), res, azienda, soaid);
            }
            catch (Exception ex)
            {
                Logger.Error("Errore nella scrittura del reso merce");
                Logger.Error(ex);
                throw new FaultException(ex.Message);
            }


            return result;
        }

        /// <summary>
        /// Reasons available to the session store's warehouse, zipped.
        /// </summary>
        public byte[] GetCausali()
        {
            byte[] result = null;

            try
            {
                // init
                string azienda = SessionManager.GetInstance().GetDBName(SessionManager.GetIncomingSessionID());

                int soaid = SessionManager.GetInstance().GetSOAID(SessionManager.GetIncomingSessionID());

                // business
                var whBL = BLManager.GetInstance().GetBusinessManager<WarehousesBL>();

                whBL.SetDatabase(Utils.GetDataBase(azienda));

                var dataBL = BLManager.GetInstance().GetBusinessManager<WareHouseExtBL>();
                dataBL.SetDatabase(Utils.GetDataBase(azienda));

                // A session without an extended record gives null and a NullReferenceException at
                // wExt.WhsCode, returned as a fault.
                WarehouseExt wExt = dataBL.GetWarehouseExtFromSOAID(soaid);

                // Keyed by the store's warehouse code only; zipped without a null check.
                DataTable dt = whBL.GetCausali(wExt.WhsCode);
                result = DataUtils.GetZipFromTable(dt);

            }
            catch (Exception ex)
            {
                Logger.Error("Errore nel reperimento dei documenti da riscontrare");
                Logger.Error(ex);

                throw new FaultException(ex.Message);
            }

            return result;
        }

        /// <summary>
        /// Transfer reasons between the session store's warehouse and a destination given by the
        /// caller.
        /// </summary>
        public byte[] GetCausaliTrasferimento(string magazzinoDestinazione)
        {
            byte[] result = null;

            try
            {
                // init
                string azienda = SessionManager.GetInstance().GetDBName(SessionManager.GetIncomingSessionID());

                int soaid = SessionManager.GetInstance().GetSOAID(SessionManager.GetIncomingSessionID());

                // business
                var whBL = BLManager.GetInstance().GetBusinessManager<WarehousesBL>();

                whBL.SetDatabase(Utils.GetDataBase(azienda));

                var dataBL = BLManager.GetInstance().GetBusinessManager<WareHouseExtBL>();
                dataBL.SetDatabase(Utils.GetDataBase(azienda));

                WarehouseExt wExt = dataBL.GetWarehouseExtFromSOAID(soaid);

                // Source is the session store's code, destination the caller's argument.
                DataTable dt = whBL.GetCausaliTrasferimento(wExt.WhsCode, magazzinoDestinazione);
                result = DataUtils.GetZipFromTable(dt);

            }
            catch (Exception ex)
            {
                Logger.Error("Errore nel reperimento dei documenti da riscontrare");
                Logger.Error(ex);

                throw new FaultException(ex.Message);
            }

            return result;
        }

        /// <summary>
        /// Returns the BL's string for a warehouse code and document type; "" is only the starting
        /// value.
        /// </summary>
        public string GetToBeCreBackOffice(string whscode, string doctype)
        {
            string result = "";

            try
            {
                // init
                string azienda = SessionManager.GetInstance().GetDBName(SessionManager.GetIncomingSessionID());

                int soaid = SessionManager.GetInstance().GetSOAID(SessionManager.GetIncomingSessionID());

                // business
                var whBL = BLManager.GetInstance().GetBusinessManager<WarehousesBL>();

                whBL.SetDatabase(Utils.GetDataBase(azienda));

                // Neither SOAID nor company name is passed; only the database binding ties the
                // query to the company.
                result = whBL.getToBeCreBackOffice(whscode, doctype);

            }
            catch (Exception ex)
            {
                Logger.Error("Errore nel reperimento tipo documento da creare");
                Logger.Error(ex);

                throw new FaultException(ex.Message);
            }

            return result;
        }

        /// <summary>
        /// Inventory management table for the session store, zipped, or null when the BL returns
        /// none.
        /// </summary>
        public byte[] GetGestioneInventario()
        {
            byte[] result = null;

            try
            {
                // init
                string azienda = SessionManager.GetInstance().GetDBName(SessionManager.GetIncomingSessionID());

                int soaid = SessionManager.GetInstance().GetSOAID(SessionManager.GetIncomingSessionID());

                // business
                var whBL = BLManager.GetInstance().GetBusinessManager<WarehousesBL>();

                whBL.SetDatabase(Utils.GetDataBase(azienda));


                // Keyed by SOAID only.
                var dt = whBL.GetGestioneInventario(soaid);

                if (dt != null)
                {
                    result = DataUtils.GetZipFromTable(dt);
                }

            }
            catch (Exception ex)
            {
                Logger.Error("Errore nel reperimento della Gestione Inventario");
                Logger.Error(ex);

                throw new FaultException(ex.Message);
            }

            return result;
        }

        /// <summary>
        /// Scrittura testata inventario
        /// </summary>
        /// <param name="dati"></param>
        /// <returns></returns>
        public IntServiceResult WriteTestataInventario(byte[] dati)
        {
            // Stays null only when a fault is thrown.
            IntServiceResult result = null;

            try
            {
                var azienda = SessionManager.GetInstance().GetDBName(SessionManager.GetIncomingSessionID());

                int soaid = SessionManager.GetInstance().GetSOAID(SessionManager.GetIncomingSessionID());

                var whBL = BLManager.GetInstance().GetBusinessManager<WarehousesBL>();
                whBL.SetDatabase(Utils.GetDataBase(azienda));

                var ms = new MemoryStream(dati);
                ZipFile zip = new ZipFile(ms);

                var exportData = DataUtils.GetDSFromZip(zip);

                var testata = exportData.Tables["TESTATA"];

                // C# evaluates arguments left to right, so the write runs before
                // GetLastValidationErrors and the errors are the ones left by this write.
                result = new IntServiceResult(whBL.WriteTestataInventario(testata, soaid, azienda, Utils.GetAddOnType(azienda)), ValidationErrorConverter.ConvertToServiceValidationErrorList(whBL.GetLastValidationErrors()));
            }
            catch (Exception ex)
            {
                Logger.Error("Errore nella scrittura Testata inventario");
                Logger.Error(ex);
                throw new FaultException(ex.Message);
            }

            return result;
        }

        /// <summary>
        /// Scrittura Righe inventario
        /// </summary>
        /// <param name="dati"></param>
        /// <returns></returns>
        public BoolServiceResult WriteInventario(byte[] dati)
        {
            // Stays null only when a fault is thrown.
            BoolServiceResult result = null;

            try
            {
                var azienda = SessionManager.GetInstance().GetDBName(SessionManager.GetIncomingSessionID());

                int soaid = SessionManager.GetInstance().GetSOAID(SessionManager.GetIncomingSessionID());

                var whBL = BLManager.GetInstance().GetBusinessManager<WarehousesBL>();
                whBL.SetDatabase(Utils.GetDataBase(azienda));

                var ms = new MemoryStream(dati);
                ZipFile zip = new ZipFile(ms);

                var exportData = DataUtils.GetDSFromZip(zip);

                var testata = exportData.Tables["TESTATA"];

                // Three detail tables: RIGHE_R, RIGHE_D and IMP. A missing one gives null; a null
                // RIGHE_R fails in the loop below, while null RIGHE_D or IMP reach the BL as null.
                var dtRighe_R = exportData.Tables["RIGHE_R"];
                var dtRighe_D = exportData.Tables["RIGHE_D"];
                var dtImpo = exportData.Tables["IMP"];

                // Only RIGHE_R item codes are unescaped; RIGHE_D and IMP go to the BL as sent.
                for (int i = 0; i < dtRighe_R.Rows.Count; i++)
                {
                    dtRighe_R.Rows[i]["ItemCode"] = dtRighe_R.Rows[i]["ItemCode"].ToString().Replace("''", "'");
                }

                // Same left-to-right evaluation as WriteTestataInventario: the write runs before
                // its errors are read.
                result = new BoolServiceResult(whBL.WriteInventario(testata, dtRighe_R, dtRighe_D, dtImpo, soaid, azienda, Utils.GetAddOnType(azienda)), ValidationErrorConverter.ConvertToServiceValidationErrorList(whBL.GetLastValidationErrors()));
            }
            catch (Exception ex)
            {
                Logger.Error("Errore nella scrittura dell'inventario");
                Logger.Error(ex);
                throw new FaultException(ex.Message);
            }

            return result;
        }

        /// <summary>
        /// Inventory report for the session store; ticks pass through unchanged, and null from the
        /// BL gives null bytes.
        /// </summary>
        public byte[] GetRep_INVENTARIO(long ticks)
        {
            byte[] result = null;

            try
            {
                // init
                string azienda = SessionManager.GetInstance().GetDBName(SessionManager.GetIncomingSessionID());

                int soaid = SessionManager.GetInstance().GetSOAID(SessionManager.GetIncomingSessionID());

                // business
                var whBL = BLManager.GetInstance().GetBusinessManager<WarehousesBL>();

                whBL.SetDatabase(Utils.GetDataBase(azienda));


                // SOAID and ticks are the only inputs.
                var dt = whBL.GetRep_INVENTARIO(soaid, ticks);

                if (dt != null)
                {
                    result = DataUtils.GetZipFromTable(dt);
                }

            }
            catch (Exception ex)
            {
                Logger.Error("Errore nel reperimento della Gestione Inventario");
                Logger.Error(ex);

                throw new FaultException(ex.Message);
            }

            return result;
        }

        /// <summary>
        /// Returns a long from the BL; -1 is only the starting value and is never returned after a
        /// failure, since failures become faults.
        /// </summary>
        public long creaReportDifferenze(int idinv, string listino, string dataInv)
        {
            long result = -1;

            try
            {
                var azienda = SessionManager.GetInstance().GetDBName(SessionManager.GetIncomingSessionID());

                int soaid = SessionManager.GetInstance().GetSOAID(SessionManager.GetIncomingSessionID());

                var whBL = BLManager.GetInstance().GetBusinessManager<WarehousesBL>();
                whBL.SetDatabase(Utils.GetDataBase(azienda));

                // The last argument is the fixed text "1", passed as is.
                result = whBL.creaReportDifferenze(idinv, listino, dataInv, soaid, azienda, Utils.GetAddOnType(azienda), "1");
            }
            catch (Exception ex)
            {
                Logger.Error("Errore nella scrittura dell'inventario");
                Logger.Error(ex);
                throw new FaultException(ex.Message);
            }

            return result;
        }



        /// <summary>
        /// Stamps the creating store's SOAID on the PELBEVO_DOC_S1 row of the document just written,
        /// keyed by object type and DocEntry. If no row matches, the UPDATE changes nothing and no
        /// error is raised. Errors are logged and rethrown, so the calling operation turns them
        /// into a fault even though the SAP document already exists.
        /// </summary>
        private void SetSoaIdProvenienza(int objType, int docEntry, string azienda, int soaId)
        {
            try
            {
                // Opens its own Database object by company name instead of going through a BL.
                Database db = Utils.GetDataBase(azienda);
                // Parameterized UPDATE; all three values are bound as Int32.
                string query = " UPDATE PELBEVO_DOC_S1\n" +
                              "                              SET SOA_PROVENIENZA = @soa\n" +
                              "                              WHERE ObjType = @obj AND DocEntry = @docentry ";

                // The command is disposed when the block ends, even if ExecuteNonQuery throws.
                using (DbCommand comm = db.GetSqlStringCommand(query))
                {
                    db.AddInParameter(comm, "@soa", DbType.Int32, soaId);
                    db.AddInParameter(comm, "@obj", DbType.Int32, objType);
                    db.AddInParameter(comm, "@docentry", DbType.Int32, docEntry);
                    db.ExecuteNonQuery(comm);
                }
            }
            catch (Exception exc)
            {
                BelvaTro.Common.Logging.Logger.Error("Warehouses --> SetSoaIdProvenienza: " + exc.Message);
                // throw without an argument keeps the original stack trace for the caller's log.
                throw;
            }
        }

        /// <summary>
        /// Goods requested for the session store's associated business partner, zipped by the BL.
        /// </summary>
        public byte[] GetListMerceRichiesta()
        {
            byte[] result = null;

            try
            {
                var azienda = SessionManager.GetInstance().GetDBName(SessionManager.GetIncomingSessionID());

                int soaid = SessionManager.GetInstance().GetSOAID(SessionManager.GetIncomingSessionID());

                var dataBL = BLManager.GetInstance().GetBusinessManager<WareHouseExtBL>();
                dataBL.SetDatabase(Utils.GetDataBase(azienda));

                // A null record makes wExt.BpAssociato throw NullReferenceException, returned as a
                // fault.
                WarehouseExt wExt = dataBL.GetWarehouseExtFromSOAID(soaid);

                var whBL = BLManager.GetInstance().GetBusinessManager<WarehousesBL>();
                whBL.SetDatabase(Utils.GetDataBase(azienda));

                // Keyed by business partner, not by warehouse code or SOAID.
                result = whBL.GetListaMerceRichiesta(wExt.BpAssociato);


            }
            catch (Exception ex)
            {
                Logger.Error("Errore nel reperimento della merce richiesta");
                Logger.Error(ex);
                throw new FaultException(ex.Message);
            }

            return result;
        }

        /// <summary>
        /// Matches CheckSAPCompanyAsync, so its BeginInvoke and EndInvoke pair drives the timed
        /// wait in CheckSAPCompany.
        /// </summary>
        private delegate bool WorkDelegate(string azienda);
    }
}
