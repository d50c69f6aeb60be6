/*
 * Exposes retail operations to remote clients: receipts, invoices, promo vouchers, consignment
 * ("conto visione") records, customer cards, payment status and sales lookups. Each public
 * operation first resolves the caller's database name and SOAID from the incoming session ID. It
 * then obtains a business manager from BLManager, binds it to that company database with
 * SetDatabase, and delegates the work to it. Structured payloads travel as zip archives of DataSet
 * or DataTable contents, unpacked and packed through DataUtils and SharpZipLib's ZipFile. Failures
 * are logged twice, once as plain text and once with the database and SOAID, then rethrown as a
 * FaultException. Card operations choose between a business-partner path and a plain card path
 * from a per-company flag read by GetCard2BpProp.
 */
namespace BelvaTro.Services.Server
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using Microsoft.Practices.EnterpriseLibrary.Common.Configuration;
    using Microsoft.Practices.EnterpriseLibrary.Data;
    using ICSharpCode.SharpZipLib.Zip;
    using System.Linq;
    using System.IO;
    using System.ServiceModel;
    using BelvaTro.BusinessLayer;
    using System.Data.Common;
    using BelvaTro.BusinessLayer.Server;
    using BelvaTro.BusinessObjects;
    using BelvaTro.Common.Business;
    using BelvaTro.Common.Data;
    using BelvaTro.Common.Logging;
    using BelvaTro.Services;
    using BelvaTro.Services.Beans;
    using BelvaTro.Services.ServiceManager;
    using BelvaTro.Server;

    /// <summary>
    /// The class declares no fields, so every call rebuilds its context from the incoming session
    /// and no state is kept between calls inside this class.
    /// </summary>
    public class Retail : IRetail
    {
        /// <summary>
        /// Passes the caller's parameter array through untouched, together with the SOAID, the
        /// database name and the add-on type of that database, and returns RetailBL's result object
        /// unchanged. Because soaid starts at 0 and customDatabase at null, a failure in the
        /// session lookup is logged with SOAID 0 and no database.
        /// </summary>
        public object CustomMethod1(object[] parametri)
        {
            object retVal = null;
            Database customDatabase = null;
            int soaid = 0;

            try
            {
                // The database name and the SOAID both come from the same incoming session ID;
                // soaid is kept outside the try so the catch block can report it.
                string dbName = SessionManager.GetInstance().GetDBName(SessionManager.GetIncomingSessionID());
                soaid = SessionManager.GetInstance().GetSOAID(SessionManager.GetIncomingSessionID());
                RetailBL retailBL = BLManager.GetInstance().GetBusinessManager<RetailBL>();
                customDatabase = Utils.GetDataBase(dbName);
                // SetDatabase binds the business manager to this session's company database before
                // the call that uses it, so the order of these two lines matters.
                retailBL.SetDatabase(customDatabase);
                retVal = retailBL.CustomMethod1(soaid, dbName, Utils.GetAddOnType(dbName), parametri);
            }
            catch (System.Exception ex)
            {
                Logger.Error("Errore nel metodo CustomMethod1");
                Logger.Error(ex, customDatabase, string.Format("CustomMethod1 SOAID {0}", soaid));
                // Only the exception message reaches the client; the full exception is kept in the
                // second log entry together with the database and SOAID.
                throw new FaultException(ex.Message);
            }
            return retVal;
        }
        /// <summary>
        /// Same session-to-business-layer flow as CustomMethod1, delegating to
        /// RetailBL.CustomMethod2 with the same four arguments.
        /// </summary>
        public object CustomMethod2(object[] parametri)
        {
            object retVal = null;
            Database customDatabase = null;
            int soaid = 0;

            try
            {
                string dbName = SessionManager.GetInstance().GetDBName(SessionManager.GetIncomingSessionID());
                soaid = SessionManager.GetInstance().GetSOAID(SessionManager.GetIncomingSessionID());
                RetailBL retailBL = BLManager.GetInstance().GetBusinessManager<RetailBL>();
                customDatabase = Utils.GetDataBase(dbName);
                retailBL.SetDatabase(customDatabase);
                retVal = retailBL.CustomMethod2(soaid, dbName, Utils.GetAddOnType(dbName), parametri);
            }
            catch (System.Exception ex)
            {
                Logger.Error("Errore nel metodo CustomMethod2");
                Logger.Error(ex, customDatabase, string.Format("CustomMethod2 SOAID {0}", soaid));
                throw new FaultException(ex.Message);
            }
            return retVal;
        }
        /// <summary>
        /// Same flow as CustomMethod1, delegating to RetailBL.CustomMethod3.
        /// </summary>
        public object CustomMethod3(object[] parametri)
        {
            object retVal = null;
            Database customDatabase = null;
            int soaid = 0;

            try
            {
                string dbName = SessionManager.GetInstance().GetDBName(SessionManager.GetIncomingSessionID());
                soaid = SessionManager.GetInstance().GetSOAID(SessionManager.GetIncomingSessionID());
                RetailBL retailBL = BLManager.GetInstance().GetBusinessManager<RetailBL>();
                customDatabase = Utils.GetDataBase(dbName);
                retailBL.SetDatabase(customDatabase);
                retVal = retailBL.CustomMethod3(soaid, dbName, Utils.GetAddOnType(dbName), parametri);
            }
            catch (System.Exception ex)
            {
                Logger.Error("Errore nel metodo CustomMethod3");
                Logger.Error(ex, customDatabase, string.Format("CustomMethod3 SOAID {0}", soaid));
                throw new FaultException(ex.Message);
            }
            return retVal;
        }
        /// <summary>
        /// Same flow as CustomMethod1, delegating to RetailBL.CustomMethod4.
        /// </summary>
        public object CustomMethod4(object[] parametri)
        {
            object retVal = null;
            Database customDatabase = null;
            int soaid = 0;

            try
            {
                string dbName = SessionManager.GetInstance().GetDBName(SessionManager.GetIncomingSessionID());
                soaid = SessionManager.GetInstance().GetSOAID(SessionManager.GetIncomingSessionID());
                RetailBL retailBL = BLManager.GetInstance().GetBusinessManager<RetailBL>();
                customDatabase = Utils.GetDataBase(dbName);
                retailBL.SetDatabase(customDatabase);
                retVal = retailBL.CustomMethod4(soaid, dbName, Utils.GetAddOnType(dbName), parametri);
            }
            catch (System.Exception ex)
            {
                Logger.Error("Errore nel metodo CustomMethod4");
                Logger.Error(ex, customDatabase, string.Format("CustomMethod4 SOAID {0}", soaid));
                throw new FaultException(ex.Message);
            }
            return retVal;
        }
        /// <summary>
        /// Hands NumCard and CodMag straight to RetailBL.InsertPassaggioNegozio and returns its
        /// bool. Unlike the CustomMethod operations, the fault sent back on failure carries the
        /// exception's stack trace as well as its message.
        /// </summary>
        public bool InsertPassaggioNegozio(long NumCard, string CodMag)
        {
            Database customDatabase = null;
            int soaid = 0;
            try
            {
                string dbName = SessionManager.GetInstance().GetDBName(SessionManager.GetIncomingSessionID());
                soaid = SessionManager.GetInstance().GetSOAID(SessionManager.GetIncomingSessionID());
                // The request is logged with its SOAID before the database is resolved, so it
                // appears in the log even when the database lookup then fails.
                Logger.Log("Inserimento passaggio negozio " + NumCard.ToString() + ", " + CodMag 
                    + ". DA SOAID: " + soaid.ToString());
                customDatabase = Utils.GetDataBase(dbName);
                RetailBL retailBL = BLManager.GetInstance().GetBusinessManager<RetailBL>();
                retailBL.SetDatabase(customDatabase);
                return retailBL.InsertPassaggioNegozio(NumCard, CodMag);
            }
            catch (System.Exception ex)
            {
                Logger.Error("Errore nell'inserimento passaggio negozio " + NumCard.ToString() + ", " + CodMag);
                Logger.Error(ex, customDatabase, "Errore nell'inserimento passaggio negozio " + NumCard.ToString() + ", " + CodMag 
                    + ". DA SOAID: " + soaid.ToString());
                throw new FaultException("Errore nell'inserimento passaggio negozio " + NumCard.ToString() + ", " + CodMag
                        + " -- " + ex.Message + "\n" + ex.StackTrace );
            }            
        }

        /// <summary>
        /// The receipt payload is passed to RetailBL.InsertScontrino as raw bytes and is never
        /// unpacked here; the int it returns goes back to the client unchanged. UpdateVendita
        /// reuses the same business call as a fallback.
        /// </summary>
        public int InsertScontrino(int localID, byte[] dati)
        {   
            Database customDatabase = null;
            int soaid = 0;
            try
            {
                string dbName = SessionManager.GetInstance().GetDBName(SessionManager.GetIncomingSessionID());
                soaid = SessionManager.GetInstance().GetSOAID(SessionManager.GetIncomingSessionID());
                Logger.Log("Inserimento scontrino n° " + localID.ToString() + ". DA SOAID: " + soaid.ToString());
                RetailBL retailBL = BLManager.GetInstance().GetBusinessManager<RetailBL>();
                customDatabase = Utils.GetDataBase(dbName);
                retailBL.SetDatabase(customDatabase);
                return retailBL.InsertScontrino(localID, dati);
            }
            catch (System.Exception ex)
            {
                Logger.Error("Errore nella scrittura della vendita numero " + localID.ToString());
                Logger.Error(ex, customDatabase, "Errore nella scrittura della vendita numero " + localID.ToString() +
                    ". DA SOAID: " + soaid.ToString() );
                // The fault text carries the local ID, the exception message and the stack trace,
                // separated by " -- " and a newline.
                throw new FaultException("Errore nella scrittura della vendita numero " + localID.ToString()
                    + " -- " + ex.Message + "\n" + ex.StackTrace);
            }

        }
        
        /// <summary>
        /// Same pattern as InsertScontrino, delegating the raw payload to RetailBL.InsertBolletta
        /// and returning its int result.
        /// </summary>
        public int InsertBolletta(int localID, byte[] dati)
        {
            Database customDatabase = null;
            int soaid = 0;
            try
            {
                string dbName = SessionManager.GetInstance().GetDBName(SessionManager.GetIncomingSessionID());
                soaid = SessionManager.GetInstance().GetSOAID(SessionManager.GetIncomingSessionID());
                Logger.Log("Inserimento bolletta n° " + localID.ToString() + ". DA SOAID: " + soaid.ToString());
                RetailBL retailBL = BLManager.GetInstance().GetBusinessManager<RetailBL>();
                customDatabase = Utils.GetDataBase(dbName);
                retailBL.SetDatabase(customDatabase);
                return retailBL.InsertBolletta(localID, dati);
            }
            catch (System.Exception ex)
            {
                Logger.Error("Errore nella scrittura della bolletta numero " + localID.ToString());
                Logger.Error(ex, customDatabase, "Errore nella scrittura della bolletta numero " + localID.ToString() +
                    ". DA SOAID: " + soaid.ToString());
                throw new FaultException("Errore nella scrittura della bolletta numero " + localID.ToString() 
                    + " -- " + ex.Message + "\n" + ex.StackTrace);
            }
        }

        /// <summary>
        /// Same pattern as InsertScontrino, delegating the raw payload to RetailBL.InsertFattura.
        /// </summary>
        public int InsertFattura(int localID, byte[] dati)
        {
            Database customDatabase = null;
            int soaid = 0;
            try
            {
                string dbName = SessionManager.GetInstance().GetDBName(SessionManager.GetIncomingSessionID());
                soaid = SessionManager.GetInstance().GetSOAID(SessionManager.GetIncomingSessionID());
                Logger.Log("Inserimento fattura n° " + localID.ToString() + ". DA SOAID: " + soaid.ToString());
                RetailBL retailBL = BLManager.GetInstance().GetBusinessManager<RetailBL>();
                customDatabase = Utils.GetDataBase(dbName);
                retailBL.SetDatabase(customDatabase);
                return retailBL.InsertFattura(localID, dati);
            }
            catch (System.Exception ex)
            {
                Logger.Error("Errore nella scrittura della fattura numero " + localID.ToString());
                Logger.Error(ex, customDatabase, "Errore nella scrittura della fattura numero " + localID.ToString()
                    + ". DA SOAID: " + soaid.ToString());
                throw new FaultException("Errore nella scrittura della fattura numero " + localID.ToString() 
                    + " -- " + ex.Message + "\n" + ex.StackTrace);
            }
        }

        /// <summary>
        /// Same pattern as InsertScontrino, delegating to RetailBL.InsertBuonoPromo; the log and
        /// fault text call the record a promo voucher of the sale with this local ID.
        /// </summary>
        public int InsertBuonoPromo(int localID, byte[] dati)
        {
            Database customDatabase = null;
            int soaid = 0;
            try
            {
                string dbName = SessionManager.GetInstance().GetDBName(SessionManager.GetIncomingSessionID());
                soaid = SessionManager.GetInstance().GetSOAID(SessionManager.GetIncomingSessionID());
                Logger.Log("Inserimento buono promo n° " + localID.ToString() + ". DA SOAID: " + soaid.ToString());
                RetailBL retailBL = BLManager.GetInstance().GetBusinessManager<RetailBL>();
                customDatabase = Utils.GetDataBase(dbName);
                retailBL.SetDatabase(customDatabase);
                return retailBL.InsertBuonoPromo(localID, dati);
            }
            catch (System.Exception ex)
            {
                Logger.Error("Errore nella scrittura del buono promo vendita numero " + localID.ToString());
                Logger.Error(ex, customDatabase, "Errore nella scrittura del buono promo vendita numero " + localID.ToString()
                    + ". DA SOAID: " + soaid.ToString());
                throw new FaultException("Errore nella scrittura del buono promo vendita numero " + localID.ToString()
                    + " -- " + ex.Message + "\n" + ex.StackTrace);
            }

        }

        /// <summary>
        /// Detail counterpart of InsertBuonoPromo: Id_T is passed through with localID and the raw
        /// payload, and the bool from RetailBL.InsertBuonoPromoDetail is returned as is.
        /// </summary>
        public bool InsertBuonoPromoDetail(int localID, int Id_T, byte[] dati)
        {
            Database customDatabase = null;
            int soaid = 0;
            try
            {
                string dbName = SessionManager.GetInstance().GetDBName(SessionManager.GetIncomingSessionID());
                soaid = SessionManager.GetInstance().GetSOAID(SessionManager.GetIncomingSessionID());
                Logger.Log("Inserimento dettaglio buono promo n° " + localID.ToString() + ". DA SOAID: " + soaid.ToString());
                RetailBL retailBL = BLManager.GetInstance().GetBusinessManager<RetailBL>();
                customDatabase = Utils.GetDataBase(dbName);
                retailBL.SetDatabase(customDatabase);
                return retailBL.InsertBuonoPromoDetail(localID, Id_T, dati);
            }
            catch (System.Exception ex)
            {
                Logger.Error("Errore nella scrittura del dettaglio buono promo vendita numero " + localID.ToString());
                Logger.Error(ex, customDatabase, "Errore nella scrittura del dettaglio buono promo vendita numero " + localID.ToString()
                    + ". DA SOAID: " + soaid.ToString());
                throw new FaultException("Errore nella scrittura del dettaglio buono promo vendita numero " + localID.ToString()
                    + " -- " + ex.Message + "\n" + ex.StackTrace);
            }

        }

        /// <summary>
        /// Unlike the other insert operations, this one also passes the database name and add-on
        /// type to the business layer. Its int result doubles as an error code when negative.
        /// </summary>
        public int InsertContoVisione(int localID, byte[] dati)
        {
            int retVal = 0;
            Database customDatabase = null;
            int soaid = 0;

            try
            {
                string dbName = SessionManager.GetInstance().GetDBName(SessionManager.GetIncomingSessionID());
                soaid = SessionManager.GetInstance().GetSOAID(SessionManager.GetIncomingSessionID());
                Logger.Log("Registrazione del conto visione n° " + localID.ToString() + ". DA SOAID: " + soaid.ToString());
                RetailBL retailBL = BLManager.GetInstance().GetBusinessManager<RetailBL>();
                customDatabase = Utils.GetDataBase(dbName);
                retailBL.SetDatabase(customDatabase);
                int result = retailBL.InsertContoVisione(localID, dati, dbName, Utils.GetAddOnType(dbName));
                // A negative result is a soft failure: for example, a result of -2 is written to
                // the database log with "Codice errore: -2" and then still returned to the client,
                // with no fault raised.
                if (result < 0)
                {
                    Logger.Error("Errore durante la registrazione del conto visione numero " + localID.ToString() + ". DA SOAID: " + soaid.ToString()
                        + ". Codice errore: " + result.ToString(), customDatabase);
                }
                return result;                               
            }            
            catch (System.Exception ex)
            {
                // retVal is never assigned in this method, so this log line always ends with the
                // digit 0 appended directly after the exception message.
                Logger.Log("Errore nella scrittura del conto visione numero " + localID.ToString() + ": " + ex.Message + retVal.ToString());
                Logger.Error(ex, customDatabase, "Errore nella scrittura del conto visione numero " + localID.ToString() +
                    ". DA SOAID: " + soaid.ToString());
                throw new FaultException("Errore nella scrittura del conto visione numero " + localID.ToString() + ": " + ex.Message);
            }

        }

        /// <summary>
        /// Returns nothing; a rejected close is reported by the business layer through its
        /// validation error list instead of a return value, and this method turns that into a
        /// fault.
        /// </summary>
        public void CloseContoVisione(int ID, byte[] dati)
        {                     
            Database customDatabase = null;
            int soaid = 0;

            try
            {
                string dbName = SessionManager.GetInstance().GetDBName(SessionManager.GetIncomingSessionID());
                soaid = SessionManager.GetInstance().GetSOAID(SessionManager.GetIncomingSessionID());
                Logger.Log("Chiusura del conto visione numero n° " + ID.ToString() + ". DA SOAID: " + soaid.ToString());
                RetailBL retailBL = BLManager.GetInstance().GetBusinessManager<RetailBL>();
                customDatabase = Utils.GetDataBase(dbName);
                retailBL.SetDatabase(customDatabase);
                retailBL.CloseContoVisione(ID, dati, dbName, Utils.GetAddOnType(dbName));
                // Only the first validation error's description is used; it is thrown here so the
                // catch block below logs it and wraps it in a FaultException like any other
                // failure.
                if (retailBL.GetLastValidationErrors().Count > 0)
                    throw new Exception(retailBL.GetLastValidationErrors()[0].ErrorDescription);
            }
            catch (System.Exception ex)
            {                 
                Logger.Error("Errore nella chiusura del conto visione numero " + ID.ToString() + ": " + ex.Message);
                Logger.Error(ex, customDatabase, "Errore nella chiusura del conto visione numero  " + ID.ToString()
                    + ". DA SOAID: " + soaid.ToString());
                throw new FaultException("Errore nella chiusura del conto visione numero " + ID.ToString() + ": " + ex.Message );
            }
        }

        /// <summary>
        /// Thin wrapper over InsertCardExt that returns only the OldResult number instead of a zip
        /// archive. The payload is the same zipped card DataSet; cardNumber serves only in the log
        /// and fault text.
        /// </summary>
        public int InsertCard(long cardNumber, byte[] dati)
        {
            int retVal = 0;
            Database customDatabase = null;
            int soaid = 0;
            try
            {
                string dbName = SessionManager.GetInstance().GetDBName(SessionManager.GetIncomingSessionID());
                customDatabase = Utils.GetDataBase(dbName);
                soaid = SessionManager.GetInstance().GetSOAID(SessionManager.GetIncomingSessionID());
                // InsertCardExt runs in the same session context and does all the work. A failure
                // inside it is already logged there, so it is logged again here and its fault
                // message gets wrapped a second time.
                byte[] resultStreamFromZip = InsertCardExt(dati);
                Stream resultZipStream = new MemoryStream(resultStreamFromZip);
                ZipFile resultZip = new ZipFile(resultZipStream);
                DataSet resultDsFromZip = DataUtils.GetDSFromZip(resultZip);
                // The archive returned by InsertCardExt always holds a single INFOCARD row, so row
                // 0 is the whole answer.
                DataRow resultRow = resultDsFromZip.Tables["INFOCARD"].Rows[0];

                // OldResult is declared as an Int32 column in InsertCardExt, so the unboxing cast
                // matches; its value is 1 or -1 as set there.
                retVal = (int)resultRow["OldResult"];
            }
            catch (System.Exception ex)
            {
                Logger.Error("Errore nella scrittura della card numero " + cardNumber.ToString() + ": " + ex.Message);
                Logger.Error(ex, customDatabase, "Errore nella scrittura della card numero " + cardNumber.ToString() +
                    ". DA SOAID: " + soaid.ToString());
                throw new FaultException("Errore nella scrittura della card numero " + cardNumber.ToString() + ": " + ex.Message);
            }
            return retVal;              
        }

        /// <summary>
        /// Returns every column of the PELBEVO_CARD rows whose CardCode matches, zipped as a table
        /// named PELBEVO_CARD. When nothing matches, the archive holds an empty table rather than
        /// null.
        /// </summary>
        public byte[] GetCardByCardCode(string CardCode)
        {
            byte[] retVal = null;
            Database customDatabase = null;
            int soaid = 0;
            try
            {
                soaid = SessionManager.GetInstance().GetSOAID(SessionManager.GetIncomingSessionID());
                string dbName = SessionManager.GetInstance().GetDBName(SessionManager.GetIncomingSessionID());
                customDatabase = Utils.GetDataBase(dbName);
                // CardCode is bound as a command parameter, so its text is never spliced into the
                // SQL.
                string query = "SELECT * FROM PELBEVO_CARD WHERE CardCode = @CardCode ";
                using (DbCommand cmd = customDatabase.GetSqlStringCommand(query))
                {
                    customDatabase.AddInParameter(cmd, "CardCode", DbType.String, CardCode);
                    using (IDataReader reader = customDatabase.ExecuteReader(cmd))
                    {
                        DataTable dt = new DataTable();
                        // The table name is set before zipping so the receiving side can find the
                        // table by the PELBEVO_CARD name.
                        dt.TableName = "PELBEVO_CARD";
                        dt.Load(reader);
                        retVal = DataUtils.GetZipFromTable(dt);
                    }
                }
            }
            catch (System.Exception ex)
            {
                Logger.Error("Errore nella lettura della card " + CardCode + ": " + ex.Message);
                Logger.Error(ex, customDatabase, "Errore nella lettura della card. Cardcode " + CardCode
                        + ". DA SOAID: " + soaid.ToString());
                throw new FaultException("Errore nella lettura della card " + CardCode + ": " + ex.Message);
            }
            return retVal;
        }

        /// <summary>
        /// Registers a customer card sent as a zipped DataSet with a PELBEVO_CARD table (first row
        /// only) and, on the card path, a SYS_CLIENTI_FIDELITY table. Replies with a zipped
        /// INFOCARD table of one row holding CardCode and OldResult. cardCode starts at 0 so
        /// failures before Numcard is read are logged as card 0.
        /// </summary>
        public byte[] InsertCardExt(byte[] dati)
        {
            byte[] retVal = null;
            long cardCode = 0;
            Database customDatabase = null;
            int soaid = 0;
            try
            {
                soaid = SessionManager.GetInstance().GetSOAID(SessionManager.GetIncomingSessionID());
                string dbName = SessionManager.GetInstance().GetDBName(SessionManager.GetIncomingSessionID());
                int oldValue = 0;
                customDatabase = Utils.GetDataBase(dbName);
                Logger.Log("Richiesta registrazione cliente dal soaid: " + soaid.ToString());
                Stream zipStream = new MemoryStream(dati);
                ZipFile zip = new ZipFile(zipStream);
                DataSet cardDS = DataUtils.GetDSFromZip(zip);
                DataRow row = cardDS.Tables["PELBEVO_CARD"].Rows[0];
                // The incoming row is flagged with tosync 'N' before it reaches the business
                // layer, so both creation paths receive it already marked.
                row["tosync"] = 'N';
                DataTable dtFidelity = cardDS.Tables["SYS_CLIENTI_FIDELITY"];
                // Numcard must be stored as Int64 in the archive, or this unboxing cast throws and
                // the request fails as a fault.
                cardCode = (long)row["Numcard"];
                // INFOCARD is the reply: CardCode is a string column and OldResult is Int32,
                // because oldValue is an int; the single empty row is then filled by whichever
                // branch runs.
                DataTable dt = new DataTable();
                dt.TableName = "INFOCARD";
                dt.Columns.Add("CardCode", "".GetType());
                dt.Columns.Add("OldResult", oldValue.GetType());
                dt.Rows.Add();
                ConnectionServiceManager connectionServiceManager = new ConnectionServiceManager();
                // The per-SOAID configuration supplies AccettaDati, which is logged and then
                // passed to whichever creation call runs.
                DBConfiguration config = connectionServiceManager.GetDBConfiguration(soaid, dbName);
                CardBL cardBL = BLManager.GetInstance().GetBusinessManager<CardBL>();
                cardBL.SetDatabase(customDatabase);
                FidelityCardBL fidBL = BLManager.GetInstance().GetBusinessManager<FidelityCardBL>();
                fidBL.SetDatabase(customDatabase);
                Logger.Log("Accetta dati per SOAID " + soaid.ToString() + ": " + config.AccettaDati.ToString());
                // Only the exact value "Y" selects the business-partner path; any other flag
                // value, including an unmatched company, falls to the plain card registration
                // below.
                if (GetCard2BpProp(dbName) == "Y")
                {
                    Logger.Log("Creo il BP");
                    BusinessPartnerBL businessPartnerBL = BLManager.GetInstance().GetBusinessManager<BusinessPartnerBL>();
                    businessPartnerBL.SetDatabase(customDatabase);
                    // A failed business-partner creation does not raise a fault; the outcome
                    // depends on whether the card exists anyway.
                    if (!businessPartnerBL.CreaCard(row, soaid, config.AccettaDati, true, true, true))
                    {
                        Logger.Error("Card " + cardCode.ToString() + " non creata. DA SOAID: " + soaid.ToString(), customDatabase);
                        // If the card is still missing, OldResult becomes -1 and every validation
                        // error is written to the database log. If the card is found despite the
                        // failure, the reply reports 1 with a blank CardCode, like a success.
                        if (cardBL.GetCard(cardCode) == null)
                        {
                            dt.Rows[0]["OldResult"] = -1;
                            foreach (ValidationError error in businessPartnerBL.GetLastValidationErrors())
                            {
                                Logger.Error("Errore Creazione card " + cardCode.ToString() + ": Codice errore: " + error.ErrorCode 
                                    + " Descrizione errore: " + error.ErrorDescription + " Campo: " + error.PropertyName
                                    + ". DA SOAID: " + soaid.ToString(), customDatabase);
                            }
                        }
                        else
                        {
                            dt.Rows[0]["OldResult"] = 1;       
                            dt.Rows[0]["CardCode"] = "";
                        }                        
                    }
                    else
                    {
                        Logger.Log("Card " + cardCode.ToString() + " creata correttamente");
                        dt.Rows[0]["OldResult"] = 1;
                        // On success the business-partner code linked to the card number is looked
                        // up and returned to the client in CardCode.
                        string cardCodeC = businessPartnerBL.GetCardCode(cardCode);
                        Logger.Log("CardCode per la card " + cardCode.ToString() + ": " + cardCodeC);
                        dt.Rows[0]["CardCode"] = cardCodeC;
                    }
                }
                else
                {
                    Logger.Log("Creo la card");
                    // On the card path any failure becomes an exception carrying the first
                    // validation error, so the client gets a fault rather than OldResult -1.
                    if (!cardBL.RegistraCard(row, soaid, config.AccettaDati, true, true, true))
                    {
                        throw new Exception(cardBL.GetLastValidationErrors()[0].ErrorDescription);
                    }                    
                    dt.Rows[0]["OldResult"] = 1;
                    // DataRow column lookup by name falls back to a case-insensitive match, so
                    // "Cardcode" reaches the CardCode column.
                    dt.Rows[0]["Cardcode"] = "";
                    // Fidelity rows are registered only on this path and only after the card
                    // itself has been registered; the business-partner path never calls
                    // RegistraFidelities.
                    fidBL.RegistraFidelities(dtFidelity, soaid);
                }
                // Both branches end here with the one-row INFOCARD table zipped, which is what
                // InsertCard unpacks.
                retVal = DataUtils.GetZipFromTable(dt);
            }
            catch (System.Exception ex)
            {
                Logger.Error("Errore nella scrittura della card numero " + cardCode.ToString() + ": " + ex.Message);
                Logger.Error(ex, customDatabase, "Errore nella scrittura della card numero " + cardCode.ToString() +
                    ". DA SOAID: " + soaid.ToString());
                throw new FaultException("Errore nella scrittura della card numero " + cardCode.ToString() + ": " + ex.Message);
            }
            return retVal;           
        }

        /// <summary>
        /// Works like InsertCardExt, but hands the whole DataSet to the business layer and puts its
        /// int result in OldResult instead of a fixed 1. It makes no separate fidelity registration
        /// call.
        /// </summary>
        public byte[] InsertCardExtended(byte[] dati)
        {             
            byte[] retVal = null;
            long cardCode = 0;
            Database customDatabase = null;
            int soaid = 0;            
            try
            {
                soaid = SessionManager.GetInstance().GetSOAID(SessionManager.GetIncomingSessionID());
                string dbName = SessionManager.GetInstance().GetDBName(SessionManager.GetIncomingSessionID());
                int oldValue = 0;
                customDatabase = Utils.GetDataBase(dbName);
                Logger.Log("Richiesta registrazione cliente dal soaid: " + soaid.ToString());
                Stream zipStream = new MemoryStream(dati);
                ZipFile zip = new ZipFile(zipStream);
                DataSet cardDS = DataUtils.GetDSFromZip(zip);
                DataRow row = cardDS.Tables["PELBEVO_CARD"].Rows[0];
                row["tosync"] = 'N';
                cardCode = (long)row["Numcard"];
                DataTable dt = new DataTable();
                dt.TableName = "INFOCARD";
                dt.Columns.Add("CardCode", "".GetType());
                dt.Columns.Add("OldResult", oldValue.GetType());
                dt.Rows.Add();
                ConnectionServiceManager connectionServiceManager = new ConnectionServiceManager();
                DBConfiguration config = connectionServiceManager.GetDBConfiguration(soaid, dbName);
                CardBL cardBL = BLManager.GetInstance().GetBusinessManager<CardBL>();
                cardBL.SetDatabase(customDatabase);       
                Logger.Log("Accetta dati per SOAID " + soaid.ToString() + ": " + config.AccettaDati.ToString());
                if (GetCard2BpProp(dbName) == "Y")
                {
                    Logger.Log("Creo il BP");
                    BusinessPartnerBL businessPartnerBL = BLManager.GetInstance().GetBusinessManager<BusinessPartnerBL>();
                    businessPartnerBL.SetDatabase(customDatabase);
                    // A negative resultCreaCard marks failure; a non-negative value is a success
                    // and is passed back as OldResult as is.
                    int resultCreaCard = businessPartnerBL.CreaCardExtended(cardDS, soaid, config.AccettaDati, true, true, true);
                    if (resultCreaCard < 0)
                    {
                        Logger.Error("Card " + cardCode.ToString() + " non creata. DA SOAID: " + soaid.ToString(), customDatabase);
                        // For example, if resultCreaCard is -3 and the card cannot be found,
                        // OldResult is -1; if the card exists, OldResult is -3 and CardCode is
                        // blank.
                        if (cardBL.GetCard(cardCode) == null)
                        {
                            dt.Rows[0]["OldResult"] = -1;
                            foreach (ValidationError error in businessPartnerBL.GetLastValidationErrors())
                            {
                                Logger.Error("Errore Creazione card " + cardCode.ToString() + ": Codice errore: " + error.ErrorCode
                                    + " Descrizione errore: " + error.ErrorDescription + " Campo: " + error.PropertyName
                                    + ". DA SOAID: " + soaid.ToString(), customDatabase);
                            }
                        }
                        else
                        {
                            dt.Rows[0]["OldResult"] = resultCreaCard;
                            dt.Rows[0]["CardCode"] = "";
                        }
                    }
                    else
                    {
                        Logger.Log("Card " + cardCode.ToString() + " creata correttamente");
                        dt.Rows[0]["OldResult"] = resultCreaCard;
                        string cardCodeC = businessPartnerBL.GetCardCode(cardCode);
                        Logger.Log("CardCode per la card " + cardCode.ToString() + ": " + cardCodeC);
                        dt.Rows[0]["CardCode"] = cardCodeC;
                    }
                }
                else
                {
                    Logger.Log("Creo la card");
                    // Gets the DataSet and its first card row; a negative result raises the first
                    // validation error, so a success always sends a non-negative OldResult.
                    int resultRegistraCard = cardBL.RegistraCardExtended(cardDS, row, soaid, config.AccettaDati, true, true, true);
                    if (resultRegistraCard < 0)
                    {
                        throw new Exception(cardBL.GetLastValidationErrors()[0].ErrorDescription);
                    }                    
                    dt.Rows[0]["OldResult"] = resultRegistraCard;
                    dt.Rows[0]["Cardcode"] = "";
                }
                retVal = DataUtils.GetZipFromTable(dt);
            }
            catch (System.Exception ex)
            {
                Logger.Error("Errore nella scrittura della card numero " + cardCode.ToString() + ": " + ex.Message);
                Logger.Error(ex, customDatabase, "Errore nella scrittura della card numero " + cardCode.ToString() +
                    ". DA SOAID: " + soaid.ToString());
                throw new FaultException("Errore nella scrittura della card numero " + cardCode.ToString() + ": " + ex.Message);
            }
            return retVal;            
        }

        /// <summary>
        /// Updates a card from a zipped DataSet and returns true on success. It returns false
        /// without a fault when the warehouse rule below refuses the change. cardNumber only labels
        /// logs and fault text; the card row itself comes from the payload.
        /// </summary>
        public bool UpdateCardExtended(long cardNumber, byte[] dati)
        {
            bool retVal = false;
            Database customDatabase = null;
            int soaid = 0;
            try
            {
                soaid = SessionManager.GetInstance().GetSOAID(SessionManager.GetIncomingSessionID());                
                string dbName = SessionManager.GetInstance().GetDBName(SessionManager.GetIncomingSessionID());                
                customDatabase = Utils.GetDataBase(dbName);
                Logger.Debug("Richiesta modifica card " + cardNumber.ToString() + " da SOAID " + soaid.ToString());
                Stream zipStream = new MemoryStream(dati);
                ZipFile zip = new ZipFile(zipStream);
                DataSet cardDS = DataUtils.GetDSFromZip(zip);
                Logger.Debug("Reperimento dati");                
                DataRow row = cardDS.Tables["PELBEVO_CARD"].Rows[0];
                ConnectionServiceManager connectionServiceManager = new ConnectionServiceManager();
                DBConfiguration config = connectionServiceManager.GetDBConfiguration(soaid, dbName);
                // A null WhsCode is compared as an empty string.
                string whscode = row["WhsCode"] == DBNull.Value ? "" : row["WhsCode"].ToString();
                // The warehouse rule applies only when ModificaCard is exactly "N": the card's
                // WhsCode must then equal the configured Magazzino. With ModificaCard "N",
                // Magazzino "M01" and WhsCode "M02", the change is refused; with any other
                // ModificaCard value the check is skipped.
                if (config.ModificaCard == "N" && !whscode.Equals(config.Magazzino))
                {
                    Logger.Warning("Impossibile modificare la card. Il client non appartiene allo stesso magazzino");
                    return false;
                }
                CardBL cardBL = BLManager.GetInstance().GetBusinessManager<CardBL>();
                cardBL.SetDatabase(customDatabase);
                if (GetCard2BpProp(dbName) == "Y")
                {
                    Logger.Debug("Modifico il BP");
                    BusinessPartnerBL businessPartnerBL = BLManager.GetInstance().GetBusinessManager<BusinessPartnerBL>();
                    businessPartnerBL.SetDatabase(customDatabase);
                    // The business-partner update gets the whole DataSet; a false result becomes
                    // an exception with the first error's code and description, so the client
                    // never receives false from this branch.
                    retVal = businessPartnerBL.AggiornaCardExtended(cardDS, true, true, true);
                    if (!retVal)
                    {
                        throw new Exception(businessPartnerBL.GetLastValidationErrors()[0].ErrorCode + " - " + businessPartnerBL.GetLastValidationErrors()[0].ErrorDescription);
                    }
                    Logger.Debug("UpdateCard - Card aggiornata");
                    }
                else
                {                    
                    Logger.Log("Modifico la card");
                    // The card update gets both the DataSet and its first PELBEVO_CARD row; as
                    // with the other branch, false is turned into an exception with the first
                    // error's code and description.
                    retVal = cardBL.AggiornaCardExtended(cardDS, row, true, true, true);
                        if (!retVal)
                    {
                        throw new Exception(cardBL.GetLastValidationErrors()[0].ErrorCode + " - " + cardBL.GetLastValidationErrors()[0].ErrorDescription);
                    }                    
                }
            }
            catch (System.Exception ex)
            {
                Logger.Error("Errore nella modifica della card " + cardNumber.ToString() + ": " + ex.Message);
                Logger.Error(ex, customDatabase, "Errore nella modifica della card numero " + cardNumber.ToString() +
                    ". DA SOAID: " + soaid.ToString());
                throw new FaultException("Errore nella modifica della card " + cardNumber.ToString() + ": " + ex.Message);

            }
            return retVal;
        }

        /// <summary>
        /// Same flow and warehouse rule as UpdateCardExtended, but it returns nothing and updates
        /// from the first PELBEVO_CARD row alone. A refused change only writes a warning; the
        /// caller cannot tell it from a success.
        /// </summary>
        public void UpdateCard(long cardNumber, byte[] dati)
        {            
            Database customDatabase = null;
            int soaid = 0;
            try
            {
                soaid = SessionManager.GetInstance().GetSOAID(SessionManager.GetIncomingSessionID());
                string dbName = SessionManager.GetInstance().GetDBName(SessionManager.GetIncomingSessionID());
                customDatabase = Utils.GetDataBase(dbName);
                Logger.Debug("Richiesta modifica card " + cardNumber.ToString() + " da SOAID " + soaid.ToString());
                Stream zipStream = new MemoryStream(dati);
                ZipFile zip = new ZipFile(zipStream);
                DataSet cardDS = DataUtils.GetDSFromZip(zip);
                Logger.Debug("Reperimento dati");
                DataRow row = cardDS.Tables["PELBEVO_CARD"].Rows[0];
                ConnectionServiceManager connectionServiceManager = new ConnectionServiceManager();
                DBConfiguration config = connectionServiceManager.GetDBConfiguration(soaid, dbName);
                string whscode = row["WhsCode"] == DBNull.Value ? "" : row["WhsCode"].ToString();
                if (config.ModificaCard == "N" && !whscode.Equals(config.Magazzino))
                {
                    Logger.Warning("Impossibile modificare la card. Il client non appartiene allo stesso magazzino");
                    return;
                }
                CardBL cardBL = BLManager.GetInstance().GetBusinessManager<CardBL>();
                cardBL.SetDatabase(customDatabase);
                if (GetCard2BpProp(dbName) == "Y")
                {
                    Logger.Debug("Modifico il BP");
                    BusinessPartnerBL businessPartnerBL = BLManager.GetInstance().GetBusinessManager<BusinessPartnerBL>();
                    // The business-partner manager is bound to a database obtained again for the
                    // same dbName, not to the customDatabase variable used elsewhere in this
                    // method.
                    businessPartnerBL.SetDatabase(Utils.GetDataBase(dbName));
                    if (!businessPartnerBL.AggiornaCard(row, true, true, true))
                    {
                        throw new Exception(businessPartnerBL.GetLastValidationErrors()[0].ErrorCode + " - " + businessPartnerBL.GetLastValidationErrors()[0].ErrorDescription);
                    }
                    Logger.Debug("UpdateCard - Card aggiornata");                    
                }
                else
                {
                    Logger.Log("Modifico la card");   
                    if (!cardBL.AggiornaCard(row, true, true, true))
                    {
                        throw new Exception(cardBL.GetLastValidationErrors()[0].ErrorCode + " - " + cardBL.GetLastValidationErrors()[0].ErrorDescription);
                    }
                }
            }
            catch (System.Exception ex)
            {
                Logger.Error("Errore nella modifica della card " + cardNumber.ToString() + ": " + ex.Message);
                Logger.Error(ex, customDatabase, "Errore nella modifica della card numero " + cardNumber.ToString() +
                    ". DA SOAID: " + soaid.ToString());
                throw new FaultException("Errore nella modifica della card " + cardNumber.ToString() + ": " + ex.Message);
                
            }
        }

        /// <summary>
        /// Asks RetailBL to switch the calling SOAID to warehouse newcode and returns the code it
        /// gives back. The session and database lookups run before the try, so an exception from
        /// them reaches the caller without this method's logging or FaultException wrapping.
        /// </summary>
        public string WhsChangeCode(string newcode)
        {
            RetailBL retailBL = BLManager.GetInstance().GetBusinessManager<RetailBL>();
            int soaid = SessionManager.GetInstance().GetSOAID(SessionManager.GetIncomingSessionID());
            string dbName = SessionManager.GetInstance().GetDBName(SessionManager.GetIncomingSessionID());            
            string result = "-1";
            Database customDatabase = Utils.GetDataBase(dbName);
            retailBL.SetDatabase(customDatabase);
            try
            {

                result = retailBL.WhsChange(newcode, soaid);
                // "-1" is the failure marker from WhsChange; it is turned into an exception with
                // the first validation error's description.
                if (result == "-1")
                {
                    throw new Exception(retailBL.GetLastValidationErrors()[0].ErrorDescription);
                }
                return result;
            }
            catch (System.Exception ex)
            {
                Logger.Error("Errore nella modifica del magazzino per il client numero" + soaid.ToString()
                    + ": " + ex.Message);
                Logger.Error(ex, customDatabase, "Errore nella modifica del magazzino per il SOAID " + soaid.ToString());
                throw new FaultException("Errore nella modifica del magazzino per il client numero" + soaid.ToString()
                                + ": " + ex.Message);
                
            }
        }

        /// <summary>
        /// Updates a sale from a zipped DataSet. If the update is rejected, it tries to insert the
        /// same payload as a new receipt. The reply carries the final bool and any validation
        /// errors.
        /// </summary>
        public BoolServiceResult UpdateVendita(byte[] dati)
        {
            Database customDatabase = null;
            int soaid = 0;
            int idvendita = 0;            
            try
            {
                string dbName = SessionManager.GetInstance().GetDBName(SessionManager.GetIncomingSessionID());
                soaid = SessionManager.GetInstance().GetSOAID(SessionManager.GetIncomingSessionID());
                customDatabase = Utils.GetDataBase(dbName);
                RetailBL retailBL = BLManager.GetInstance().GetBusinessManager<RetailBL>();
                retailBL.SetDatabase(customDatabase);
                // The payload is decoded once into a DataSet for PopolaVendita; the original bytes
                // are kept for the fallback insert below.
                DataSet venditaDsFromZip = DataUtils.GetDSFromZipBytes(dati);
                Vendita vendita = PopolaVendita(venditaDsFromZip, customDatabase);
                // idvendita is copied out so the catch block can name the sale even when the
                // failure happens later.
                idvendita = vendita.ID;
                Logger.Log("Modifico la vendita " + vendita.ID.ToString() + " NUMFAT: " + vendita.NumFat.ToString()
                    + ". DA SOAID: " + soaid.ToString());
                // When UpdateVendita returns false, the raw bytes go to InsertScontrino. A
                // positive insert result counts as success and returns true with an empty error
                // list. A zero or negative result falls through and reports the original false.
                bool result = retailBL.UpdateVendita(vendita);
                if (!result) 
                {
                    int resInsScontrino = retailBL.InsertScontrino(vendita.ID, dati);
                    if (resInsScontrino > 0)
                    {
                        result = true;
                        return new BoolServiceResult(result, new List<ServiceValidationError>());
                    }
                }
                    // Only the first validation error is logged, as a warning and in the database
                    // log, but the whole list is converted and returned below.
                    if (retailBL.GetLastValidationErrors().Count > 0)
                    {
                        Logger.Warning(retailBL.GetLastValidationErrors()[0].ErrorCode
                            + ": " + retailBL.GetLastValidationErrors()[0].ErrorDescription);
                        Logger.Error("Segnalazioni nella modifica della Vendita " + idvendita.ToString() + " da SOAID " + soaid.ToString()
                                         + " -> " + retailBL.GetLastValidationErrors()[0].ErrorCode
                                         + ": " + retailBL.GetLastValidationErrors()[0].ErrorDescription, customDatabase);
                    }
                // Reached on an update success or a failed fallback; result is true or false
                // accordingly, and the errors come from the manager's last validation list.
                return new BoolServiceResult(result, ValidationErrorConverter.ConvertToServiceValidationErrorList(retailBL.GetLastValidationErrors())); 
            }
            catch (System.Exception ex)
            {
                Logger.Error("Errore nella modifica della vendita: " + ex.Message);
                Logger.Error(ex, customDatabase, "Errore nella modifica della vendita " + idvendita.ToString() + ". DA SOAID " + soaid.ToString());
                throw new FaultException("Errore nella modifica della vendita: " + ex.Message);
            }
        }

        /// <summary>
        /// Popolo l'oggetto Vendita
        /// </summary>        
        private Vendita PopolaVendita(DataSet vendita, Database database)
        {
            // Reads a TESTATA header table (row 0), an optional RIGHE line table and an optional
            // PAGAMENTI payment table. Columns missing from the header throw, except ZNumSco,
            // RtType, MatricolaRt and SignatureCode, which fall back to defaults.
            Vendita retVal = new Vendita();      
            DataTable testata = vendita.Tables["TESTATA"];
            DataTable pag = vendita.Tables["PAGAMENTI"];
            DataTable righe = vendita.Tables["RIGHE"];
            DataRow pagRow = null;
            DataRow righeRow = null;
            // ID and NumCard are read with unboxing casts, so the header columns must be Int32 and
            // Int64 respectively.
            retVal.ID = (int)testata.Rows[0]["ID"];
            Logger.Log("ID=>" + retVal.ID.ToString());
            // Nullable numeric header fields become 0 when DBNull; otherwise they are parsed from
            // their text form, so a value such as 12 stored as a decimal still parses.
            retVal.NumFat = (DBNull.Value.Equals(testata.Rows[0]["NumFat"])) ? 0 : int.Parse(testata.Rows[0]["NumFat"].ToString());
            retVal.NUMNCRE = (DBNull.Value.Equals(testata.Rows[0]["NUMNCRE"])) ? 0 : int.Parse(testata.Rows[0]["NUMNCRE"].ToString());
            // NumSco has no DBNull fallback, so a null NumSco makes int.Parse throw and the whole
            // update fails.
            retVal.NumSco = int.Parse( testata.Rows[0]["NumSco"].ToString());
            retVal.CodPag = testata.Rows[0]["CodPag"].ToString();
            retVal.SerFat = (DBNull.Value.Equals(testata.Rows[0]["SERFAT"])) ? 0 : int.Parse(testata.Rows[0]["SERFAT"].ToString());
            retVal.SerFatName = (DBNull.Value.Equals(testata.Rows[0]["SERFATNAME"])) ? "" : testata.Rows[0]["SERFATNAME"].ToString();
            retVal.NumCasFatt = (DBNull.Value.Equals(testata.Rows[0]["NUMCASFATT"])) ? 0 : int.Parse(testata.Rows[0]["NUMCASFATT"].ToString());
            retVal.ID_STORNATO = (DBNull.Value.Equals(testata.Rows[0]["ID_STORNATO"])) ? 0 : int.Parse(testata.Rows[0]["ID_STORNATO"].ToString());            
            long numCard = (long)testata.Rows[0]["NumCard"];
            CardBL cardBL = BLManager.GetInstance().GetBusinessManager<CardBL>();
            cardBL.SetDatabase(database);            
            // The card is looked up in the company database first; when found, its stored Nome and
            // Cognome override anything in the header.
            retVal.CardRef = cardBL.GetCard(numCard);
            if (retVal.CardRef != null)
            {
                retVal.Nome = retVal.CardRef.Nome;
                retVal.Cognome = retVal.CardRef.Cognome;
            }
            else
            {
                // With no stored card and a positive number, a Card is built from the header's
                // Nome and Cognome; a card number of 0 or less leaves CardRef null and the names
                // unset.
                if (numCard > 0)
                {
                    string nome = (DBNull.Value.Equals(testata.Rows[0]["Nome"])) ? "" : testata.Rows[0]["Nome"].ToString();
                    string cognome = (DBNull.Value.Equals(testata.Rows[0]["Cognome"])) ? "" : testata.Rows[0]["Cognome"].ToString();
                    retVal.CardRef = new Card { NumCard = numCard, Nome = nome, Cognome = cognome };
                    retVal.Nome = nome;
                    retVal.Cognome = cognome;                    
                }                
            }            
            int znumsco;
            try
            {
                // A missing ZNumSco column throws inside the indexer and gives -1; a column
                // present but not numeric leaves TryParse's result of 0.
                int.TryParse(testata.Rows[0]["ZNumSco"].ToString(), out znumsco);
            }
            catch (System.Exception)
            {
                znumsco = -1;
            }
            string rttype;
            try
            {
                // RtType, MatricolaRt and SignatureCode are handled alike: DBNull or a missing
                // column both yield string.Empty.
                rttype = testata.Rows[0]["RtType"] != DBNull.Value ? testata.Rows[0]["RtType"].ToString() : string.Empty;
            }
            catch (System.Exception)
            {
                rttype = string.Empty;
            }

            string matricolart;
            try
            {
                matricolart = testata.Rows[0]["MatricolaRt"] != DBNull.Value ? testata.Rows[0]["MatricolaRt"].ToString() : string.Empty;
            }
            catch (System.Exception)
            {
                matricolart = string.Empty;
            }

            string signaturecode;
            try
            {
                signaturecode = testata.Rows[0]["SignatureCode"] != DBNull.Value
                    ? testata.Rows[0]["SignatureCode"].ToString()
                    : string.Empty;
            }
            catch (System.Exception)
            {
                signaturecode = string.Empty;
            }


            retVal.RtType = rttype;
            retVal.ZNumSco = znumsco;
            retVal.MatricolaRt = matricolart;
            retVal.SignatureCode = signaturecode;

            // Righe and Pagamenti are always set to lists, so a sale without those tables ends
            // with empty lists rather than null.
            retVal.Righe = new List<RigaVendita>();          
            if (righe != null)
            {
                RigaVendita riga = new RigaVendita();
                // The loop runs from 0 to Count - 1 inclusive, so an empty table gives no lines.
                for (int i = 0; i <= righe.Rows.Count - 1; i++)
                {
                    righeRow = righe.Rows[i];                    
                    riga = new RigaVendita();
                    riga.ID = (int)righeRow["ID"];
                    riga.ID_Riga = (int)righeRow["ID_RIGA"];
                    riga.Rimborsato = (DBNull.Value.Equals(righeRow["RIMBORSATO"])) ? "" : righeRow["RIMBORSATO"].ToString();
                    riga.Uid_Rimborso = (DBNull.Value.Equals(righeRow["UID_RIMBORSO"])) ? "" : righeRow["UID_RIMBORSO"].ToString();
                    riga.ID_Locale = (int)righeRow["ID_LOCALE"];
                    // NUMCAS on lines is stored as decimal and narrowed to int, dropping any
                    // fraction: 3.0 becomes 3 and 2.7 becomes 2. On payment rows the same column
                    // is unboxed straight to int.
                    riga.NumCas = (int)(decimal)righeRow["NUMCAS"];
                    riga.CodMag = (string)righeRow["CODMAG"];
                    // A null IDSOSPESO maps to 0; otherwise the column must hold an Int32.
                    riga.IdLocaleSospeso = (DBNull.Value.Equals(righeRow["IDSOSPESO"])) ? 0 : (int)righeRow["IDSOSPESO"];
                    int reparto = 0;
                    try
                    {
                        // A missing REPARTO column or a value that is not an Int32 is swallowed,
                        // leaving the department at 0.
                        reparto = DBNull.Value.Equals(righeRow["REPARTO"]) ? 0 : (int)righeRow["REPARTO"];
                    }
                    catch (System.Exception)
                    {
                    }
                    riga.Reparto = reparto;
                    retVal.Righe.Add(riga);
                }
            }
            retVal.Pagamenti = new List<Pagamento>();
            if (pag != null)
            {
                Pagamento pagamento = new Pagamento();   
                for (int i = 0; i <= pag.Rows.Count - 1; i++)
                {
                    pagRow = pag.Rows[i];
                    pagamento = new Pagamento();                    
                    // Each payment takes its ID from the header row, not from the payment row.
                    pagamento.ID = (int)testata.Rows[0]["ID"];
                    pagamento.CodPag = (string)pagRow["CODPAG"];
                    pagamento.ID_Riga = (int)pagRow["ID_RIGA"];
                    pagamento.Importo = (decimal)pagRow["IMPORTO"];
                    pagamento.ID_Locale = (int)pagRow["ID_LOCALE"];
                    pagamento.NumCas = (int)pagRow["NUMCAS"];
                    pagamento.NumSco = (int)pagRow["NUMSCO"];
                    pagamento.CamDiv = (decimal)pagRow["CAMDIV"];
                    pagamento.CodMag = (string)pagRow["CODMAG"];
                    // The POS fields are optional: each is read only when its column exists and is
                    // not null, otherwise it is set to a blank string. The PosPAN value comes from
                    // the column named POSPAM.
                    pagamento.PosAcqid = (pagRow.Table.Columns.Contains("CCCircuito") && pagRow["CCCircuito"] != DBNull.Value)
                        ? (string)pagRow["CCCircuito"]
                        : "";
                    pagamento.PosCardId = (pagRow.Table.Columns.Contains("TipoCard") && pagRow["TipoCard"] != DBNull.Value)
                        ? (string)pagRow["TipoCard"]
                        : "";
                    pagamento.PosSTAN = (pagRow.Table.Columns.Contains("STAN") && pagRow["STAN"] != DBNull.Value)
                        ? (string)pagRow["STAN"]
                        : "";
                    pagamento.PosOpn = (pagRow.Table.Columns.Contains("OPNUM") && pagRow["OPNUM"] != DBNull.Value)
                        ? (string)pagRow["OPNUM"]
                        : "";
                    pagamento.PosTid = (pagRow.Table.Columns.Contains("POSTID") && pagRow["POSTID"] != DBNull.Value)
                        ? (string)pagRow["POSTID"]
                        : "";
                    pagamento.PosPAN = (pagRow.Table.Columns.Contains("POSPAM") && pagRow["POSPAM"] != DBNull.Value)
                        ? (string)pagRow["POSPAM"]
                        : "";
                    retVal.Pagamenti.Add(pagamento);
                }
            }
            return retVal;
        }

        /// <summary>
        /// Returns RetailBL's bool for sale id in the session's database; any error becomes a fault
        /// naming the id.
        /// </summary>
        public bool IsVenditaContabilizzata(int id)
        {
            Database customDatabase = null;
            int soaid = 0;
            try
            {
                soaid = SessionManager.GetInstance().GetSOAID(SessionManager.GetIncomingSessionID());
                string dbName = SessionManager.GetInstance().GetDBName(SessionManager.GetIncomingSessionID());                
                RetailBL retailBL = BLManager.GetInstance().GetBusinessManager<RetailBL>();                
                customDatabase = Utils.GetDataBase(dbName);
                retailBL.SetDatabase(customDatabase);
                
                bool result = retailBL.IsVenditaContabilizzata(id);
                return result;                
            }
            catch (System.Exception ex)
            {
                Logger.Error("Errore nella ricerca della vendita consolidata numero " + id.ToString() + ": " + ex.Message);
                Logger.Error(ex, customDatabase, "Errore nella ricerca della vendita consolidata numero " + id.ToString()
                    + ". DA SOAID " + soaid.ToString());
                throw new FaultException("Errore nella ricerca della vendita contabilizzata numero " + id.ToString() + ": " + ex.Message);
            }
        }

        /// <summary>
        /// Returns RetailBL's bool for whether the birthday discount has been applied to card
        /// numcard in the session's database.
        /// </summary>
        public bool IsScontoCompleannoApplicato(long numcard)
        {
            Database customDatabase = null;
            int soaid = 0;
            try
            {
                soaid = SessionManager.GetInstance().GetSOAID(SessionManager.GetIncomingSessionID());
                string dbName = SessionManager.GetInstance().GetDBName(SessionManager.GetIncomingSessionID());
                RetailBL retailBL = BLManager.GetInstance().GetBusinessManager<RetailBL>();
                customDatabase = Utils.GetDataBase(dbName);
                retailBL.SetDatabase(customDatabase);

                bool result = retailBL.IsScontoCompleannoApplicato(numcard);
                
                return result;
            }
            catch (System.Exception ex)
            {
                Logger.Error("Errore nella ricerca dello sconto compleanno applicato per cliente " + numcard.ToString() + ": " + ex.Message);
                Logger.Error(ex, customDatabase, "Errore nella ricerca dello sconto compleanno applicato per cliente " + numcard.ToString()
                    + ". DA SOAID " + soaid.ToString());
                throw new FaultException("Errore nella ricerca dello sconto compleanno applicato per cliente " + numcard.ToString() + ": " + ex.Message);
            }
        }


        /// <summary>
        /// Same flow as IsVenditaContabilizzata but calls IsVenditaContabilizzataCorrisp; its first
        /// log line reuses the sale-update wording.
        /// </summary>
        public bool IsVenditaContabilizzataCorrisp(int id)
        {
            Database customDatabase = null;
            int soaid = 0;
            try
            {
                soaid = SessionManager.GetInstance().GetSOAID(SessionManager.GetIncomingSessionID());
                string dbName = SessionManager.GetInstance().GetDBName(SessionManager.GetIncomingSessionID());
                RetailBL retailBL = BLManager.GetInstance().GetBusinessManager<RetailBL>();
                customDatabase = Utils.GetDataBase(dbName);
                retailBL.SetDatabase(customDatabase);

                bool result = retailBL.IsVenditaContabilizzataCorrisp(id);
                return result;
            }
            catch (System.Exception ex)
            {
                Logger.Error("Errore nella modifica della vendita: " + ex.Message);
                Logger.Error(ex, customDatabase, "Errore nella ricerca della vendita contabilizzata numero " + id.ToString()
                    + ". DA SOAID " + soaid.ToString());
                throw new FaultException("Errore nella ricerca della vendita contabilizzata numero " + id.ToString() + ": " + ex.Message);
            }
        }

        /// <summary>
        /// Decodes a zipped DataSet of payment-status tables and passes them to
        /// RetailBL.CambiaStatoPagamento. Validation problems come back in the result, not as a
        /// fault.
        /// </summary>
        public BoolServiceResult CambiaStatoPagamento(byte[] dati) 
        {
            Database customDatabase = null;
            int soaid = 0;
            long inviato = 0;
            try
            {
                // The archive is decoded before the session lookup, so a bad archive is logged
                // with SOAID 0; the errors list built here is never used.
                Stream zipStream = new MemoryStream(dati);
                List<ServiceValidationError> errors = new List<ServiceValidationError>();
                ZipFile zip = new ZipFile(zipStream);
                DataSet pagdata = DataUtils.GetDSFromZip(zip);
                soaid = SessionManager.GetInstance().GetSOAID(SessionManager.GetIncomingSessionID());
                string dbName = SessionManager.GetInstance().GetDBName(SessionManager.GetIncomingSessionID());
                RetailBL retailBL = BLManager.GetInstance().GetBusinessManager<RetailBL>();
                customDatabase = Utils.GetDataBase(dbName);
                retailBL.SetDatabase(customDatabase);
                DataTable venditaTesta = pagdata.Tables["PELBEVO_VENPAG_T"];
                // INVIATO is read only for the log and fault text and must be Int64;
                // PELBEVO_VENPAG_T must hold at least one row.
                inviato = (long)venditaTesta.Rows[0]["INVIATO"];
                DataTable venditaPag;
                // Missing payment or PELBEVO_VEN_S tables are replaced by empty DataTables, so the
                // business call always receives three non-null tables.
                if (pagdata.Tables.Contains("PELBEVO_VENPAG_P"))
                {
                    venditaPag = pagdata.Tables["PELBEVO_VENPAG_P"];
                }
                else 
                {
                    venditaPag = new DataTable();
                }
                DataTable venditaS;
                if (pagdata.Tables.Contains("PELBEVO_VEN_S"))
                {
                    venditaS = pagdata.Tables["PELBEVO_VEN_S"];
                }
                else 
                {
                    venditaS = new DataTable();
                }                
                bool result = retailBL.CambiaStatoPagamento(venditaTesta, venditaPag, venditaS);
                return new BoolServiceResult(result, ValidationErrorConverter.ConvertToServiceValidationErrorList(retailBL.GetLastValidationErrors()));                
            }
            catch (System.Exception ex)
            {
                Logger.Error("Errore nel cambio stato pagamento " + inviato.ToString() + " " + ex.Message);
                Logger.Error(ex, customDatabase, "Errore nel cambio stato pagamento " + inviato.ToString()
                    + ". DA SOAID " + soaid.ToString());
                throw new FaultException("Errore nella modifica della vendita: " + ex.Message);                
            }            
        }

        /// <summary>
        /// Returns the zipped detail of the sales whose ids arrive in a zipped table. An empty id
        /// table returns null without touching the business layer.
        /// </summary>
        public byte[] GetDettaglioVendite(byte[] dati)
        {
            byte[] retVal = null;
            Database customDatabase = null;
            int soaid = 0;
            List<int> lid = new List<int>();
            try
            {
                soaid = SessionManager.GetInstance().GetSOAID(SessionManager.GetIncomingSessionID());
                string dbName = SessionManager.GetInstance().GetDBName(SessionManager.GetIncomingSessionID());
                DataTable idd = DataUtils.GetDataTableFromZipBytes(dati);
                customDatabase = Utils.GetDataBase(dbName);
                if (idd.Rows.Count > 0)
                {                    
                    // Ids are taken from the Int32 column idVendita, de-duplicated and sorted:
                    // rows 7, 3, 7 give the list [3, 7].
                    lid = idd.AsEnumerable().Select(r => r.Field<int>("idVendita")).Distinct().OrderBy(p => p).ToList();
                    RetailBL retailBL = BLManager.GetInstance().GetBusinessManager<RetailBL>();
                    retailBL.SetDatabase(customDatabase);
                    retVal = DataUtils.GetZipFromDS(retailBL.GetDSVendite(lid));
                }                
            }
            catch (System.Exception ex)
            {
                Logger.Error("Errore nel reperimento del dettaglio vendite");
                // lid is empty here if the failure came before the id list was built.
                Logger.Error(ex, customDatabase, "Errore nel reperimento del dettaglio vendite " + string.Join(",", lid)
                    + ". DA SOAID " + soaid.ToString());
                throw new FaultException("Errore nel reperimento del dettaglio vendite: " + ex.Message);
            }
            return retVal;
        }
        
        /// <summary>
        /// Reads one sale for another company's warehouse: the database and warehouse code come
        /// from the SYS_WHSINTERCOMP row, not from the session. There is no try block, so
        /// exceptions reach the caller unwrapped and unlogged.
        /// </summary>
        public byte[] GetVenditaIC(int idWhsIntercompany, int idLocale, int cassa)
        {
            byte[] retVal = null;
            // Both helpers query the same SYS_WHSINTERCOMP row; an id with no row gives empty
            // strings for the company and the warehouse code.
            string azienda = GetAziendaFromWhsIC(idWhsIntercompany);
            string whscode = GetWhsCodeFromWhsIC(idWhsIntercompany);
            RetailBL retailBL = BLManager.GetInstance().GetBusinessManager<RetailBL>();
            retailBL.SetDatabase(Utils.GetDataBase(azienda));
            retVal = DataUtils.GetZipFromDS(retailBL.GetDSVendita(whscode, idLocale, cassa));
            return retVal;
        }

        /// <summary>
        /// Reads the request from the first row of a zipped table (idLocale, idRiga, whscode,
        /// cassa) and returns the matching down-payment line as a zipped table. It returns null
        /// when RetailBL finds none.
        /// </summary>
        public byte[] GetAcconto(byte[] dati)
        {
            byte[] retVal = null;
            try
            {                
                DataTable dt = DataUtils.GetDataTableFromZipBytes(dati);
                int idlocale = (int)dt.Rows[0]["idLocale"];
                int idriga = (int)dt.Rows[0]["idRiga"];
                string whscode = (string)dt.Rows[0]["whscode"];
                int cassa = (int)dt.Rows[0]["cassa"];
                string dbName = SessionManager.GetInstance().GetDBName(SessionManager.GetIncomingSessionID());
                RetailBL retailBL = BLManager.GetInstance().GetBusinessManager<RetailBL>();
                retailBL.SetDatabase(Utils.GetDataBase(dbName));
                VenditeBL vbl = BLManager.GetInstance().GetBusinessManager<VenditeBL>();
                RigaVendita rv = retailBL.GetAcconto(idlocale, idriga, whscode, cassa);
                // A null row is passed back as a null array rather than an empty archive.
                if (rv == null)
                {
                    retVal = null;
                }
                else 
                {
                    // VenditeBL only converts the found RigaVendita into a DataTable; it is never
                    // bound to a database here.
                    retVal = DataUtils.GetZipFromTable(vbl.GetDTFromVenditaRiga(rv));
                }
            }
            catch (System.Exception ex)
            {
                Logger.Error("Errore nel reperimento dell'acconto");
                Logger.Error(ex);
                throw new FaultException("Errore nel reperimento dell'acconto: " + ex.Message);
            }
            return retVal;
        }

        /// <summary>
        /// Closes a down-payment line identified by the first row of a zipped table, which also
        /// carries a uid. Unlike the other operations, any exception is logged and the method
        /// returns false instead of raising a fault.
        /// </summary>
        public bool ChiudiAcconto(byte[] dati)
        {
            bool retVal = false;
            try
            {                                
                DataTable dt = DataUtils.GetDataTableFromZipBytes(dati);
                int idlocale = (int)dt.Rows[0]["idLocale"];
                int idriga = (int)dt.Rows[0]["idRiga"];
                string whscode = (string)dt.Rows[0]["whscode"];
                int cassa = (int)dt.Rows[0]["cassa"];
                string uid = (string)dt.Rows[0]["uid"];
                string dbName = SessionManager.GetInstance().GetDBName(SessionManager.GetIncomingSessionID());
                RetailBL retailBL = BLManager.GetInstance().GetBusinessManager<RetailBL>();
                retailBL.SetDatabase(Utils.GetDataBase(dbName));
                retVal = retailBL.ChiudiAcconto(idlocale, idriga, whscode, cassa, uid);
            }
            catch (System.Exception ex)
            {
                Logger.Error("Errore nella chiusura acconto");
                Logger.Error(ex);
            }
            return retVal;
        }
        /// <summary>
        /// Returns WhsCode for the intercompany record with this id from the shared BELVATRO_COMMON
        /// database, or an empty string when no row matches. Only the first column of the first row
        /// is read.
        /// </summary>
        private string GetWhsCodeFromWhsIC(int idWhsIntercompany)
        {
            string retVal = "";
            Database coreDatabase = EnterpriseLibraryContainer.Current.GetInstance<Database>("BELVATRO_COMMON");
            // The id is an int, so the concatenation can only add digits to the SQL text.
            string sql = @"Select WhsCode 
                          from SYS_WHSINTERCOMP
                          where id = " + idWhsIntercompany.ToString(); 
                using (IDataReader reader = coreDatabase.ExecuteReader(CommandType.Text, sql))
                {
                    if (reader.Read())
                    {
                        retVal = reader[0].ToString();
                    }
                }
            return retVal;
        }

        /// <summary>
        /// Same lookup as GetWhsCodeFromWhsIC but returns the DBSAP column, which GetVenditaIC uses
        /// as the database name for Utils.GetDataBase.
        /// </summary>
        private string GetAziendaFromWhsIC(int idWhsIntercompany)
        {
            string retVal = "";
            Database coreDatabase = EnterpriseLibraryContainer.Current.GetInstance<Database>("BELVATRO_COMMON");
            string sql = @"Select DBSAP 
                          from SYS_WHSINTERCOMP
                          where id = " + idWhsIntercompany.ToString();
            using (IDataReader reader = coreDatabase.ExecuteReader(CommandType.Text, sql))
            {
                if (reader.Read())
                {
                    retVal = reader[0].ToString();
                }
            }
            return retVal;
        }

        /// <summary>
        /// Reads the Card2BP flag for a company from pelbevo_sync_azienda in the shared
        /// BELVATRO_COMMON database. A null column gives "N" through IsNull, and a missing row
        /// gives an empty string. Callers treat anything but "Y" as the plain card path.
        /// </summary>
        private string GetCard2BpProp(string azienda)
        {
            string result = "";
            try
            {
                Database coreDatabase = EnterpriseLibraryContainer.Current.GetInstance<Database>("BELVATRO_COMMON");
                string sql = @"Select IsNull(Card2BP,'N') as Card2BP 
                               from pelbevo_sync_azienda 
                                where azienda=@azienda ";                
                using (DbCommand cmd = coreDatabase.GetSqlStringCommand(sql))
                {
                    // The company name is bound as a parameter rather than concatenated into the
                    // SQL.
                    coreDatabase.AddInParameter(cmd, "azienda", DbType.String, azienda);                    
                    using (IDataReader reader = coreDatabase.ExecuteReader(cmd))
                    {
                        if (reader.Read())
                        {
                            result = (string)reader["Card2BP"];
                        }
                    }
                }                
            }
            catch (System.Exception ex)
            {                
                Logger.Error("Errore nel recupero delle info da PELBEVO_SYNC_AZIENDA : " + ex.Message);
                Logger.Error(ex);
                result = "N";
                // A lookup failure is not turned into a default; the FaultException escapes, and
                // the calling card operation logs it again and wraps it in its own fault.
                throw (new FaultException("Errore nel recupero delle info da PELBEVO_SYNC_AZIENDA : " + ex.Message));
            }
            return result;
        }
    }
}
