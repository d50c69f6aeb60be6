/*
 * Exposes the fidelity-card operations as a WCF service, each method acting as a thin adapter
 * between the client and the business layer. Almost every method reads the incoming session ID to
 * find the caller's database name, gets a FidelityBL from BLManager and calls SetDatabase on it
 * before any business call. Requests mostly arrive as zipped bytes holding a DataTable, which is
 * turned into a typed object or read cell by cell. Results go back as a zipped DataTable or a
 * plain value. Any exception is logged and rethrown as a FaultException, so clients see a fault
 * rather than a raw server exception.
 */
namespace BelvaTro.Services.Server
{
    using ICSharpCode.SharpZipLib.Zip;
    using System;
    using System.Data;
    using System.IO;
    using System.ServiceModel;
    using BelvaTro.BusinessLayer;
    using BelvaTro.BusinessLayer.Server;
    using BelvaTro.BusinessObjects;
    using BelvaTro.Common.Business;
    using BelvaTro.Common.Data;
    using BelvaTro.Common.Logging;
    using BelvaTro.Server;

    /// <summary>
    /// Implementazione di <see cref="BelvaTro.Services.Server.IFidelityCard"/>
    /// </summary>
    public class FidelityCard : IFidelityCard
    {
        /// <summary>
        /// Stampa il buono fidelity
        /// </summary>
        /// <param name="richiesta"></param>
        /// <returns></returns>
        public byte[] StampaBuonoFidelity(byte[] richiesta)
        {
            // The method returns null only if the PDF export itself yields null, since any failure
            // ends in a thrown fault rather than a return.
            byte[] ret = null;
            try
            {
                // The session ID of the current call is the key for both the SOAID and the
                // database-name lookups that follow.
                string sessionId = SessionManager.GetIncomingSessionID();
                int soaid = SessionManager.GetInstance().GetSOAID(sessionId);
                string dbName = SessionManager.GetInstance().GetDBName(sessionId);
                // The request bytes are a zipped DataTable whose columns are mapped onto the
                // properties of ParamBuonoFidelity.
                DataTable tblRichiesta = DataUtils.GetDataTableFromZipBytes(richiesta);
                ParamBuonoFidelity param = (ParamBuonoFidelity)BelvaTro.Common.Data.DataUtils.GetObjectFormDataTable(typeof(ParamBuonoFidelity), tblRichiesta);
                Crystal crystalPdf = new Crystal();

                // The voucher is rendered straight to PDF bytes from the parameters and the
                // session's database, without going through FidelityBL.
                ret = crystalPdf.CreaCrystalExportPDF(param, Utils.GetDataBase(dbName));
                crystalPdf = null;
            }
            catch (Exception e)
            {
                Logger.Error("Errore nel reperimento dei dati del buono fidelity");
                Logger.Error(e);
                // The client gets a fixed message here, while the exception detail goes only to
                // the log; the other methods pass e.Message to the client instead.
                throw new FaultException("Errore nel reperimento del buono fidelity");
            }
            return ret;
        }

        public void SetBuonoStampato(byte[] dati)
        {
            try
            {
                // The incoming session ID is read once for each lookup rather than stored in a
                // local.
                string dbName = SessionManager.GetInstance().GetDBName(SessionManager.GetIncomingSessionID());
                int soaid = SessionManager.GetInstance().GetSOAID(SessionManager.GetIncomingSessionID());
                DataTable tblRichiesta = DataUtils.GetDataTableFromZipBytes(dati);
                // The request must have at least one row, and ID_LOCALE must hold a boxed long: an
                // empty table or an int value fails here and ends in a fault.
                long idLocale = (long)tblRichiesta.Rows[0]["ID_LOCALE"];

                // The business manager is pointed at the session's database before it is used;
                // this setup recurs in the methods below.
                FidelityBL fidelityBL = BLManager.GetInstance().GetBusinessManager<FidelityBL>();
                fidelityBL.SetDatabase(Utils.GetDataBase(dbName));
                fidelityBL.SetBuonoStampato(idLocale);
            }
            catch (Exception e)
            {
                Logger.Error("Errore nel metodo SetBuonoStampato");
                Logger.Error(e);
                throw new FaultException(e.Message);
            }
        }

        public byte[] GetContoVirtuale(byte[] dati)
        {
            byte[] ret = null;
            try
            {
                string dbName = SessionManager.GetInstance().GetDBName(SessionManager.GetIncomingSessionID());
                FidelityBL fidelityBL = BLManager.GetInstance().GetBusinessManager<FidelityBL>();
                fidelityBL.SetDatabase(Utils.GetDataBase(dbName));
                VenditeBL venditeBL = BLManager.GetInstance().GetBusinessManager<VenditeBL>();
                venditeBL.SetDatabase(Utils.GetDataBase(dbName));

                // Unlike the other methods, this request is read as a whole zipped DataSet,
                // because VenditeBL rebuilds the Vendita from the DataSet as a whole rather than
                // from one table.
                MemoryStream ms = new MemoryStream(dati);
                ZipFile zip = new ZipFile(ms);
                DataSet ds = DataUtils.GetDSFromZip(zip);
                Vendita vendita = null;
                vendita = venditeBL.GetVenditaFromDS(ds);

                // The single InfoFidelityObj result is flattened into a one-object DataTable and
                // zipped for the reply.
                InfoFidelityObj obj = fidelityBL.GetContoVirtuale(vendita);
                DataTable tbl = BelvaTro.Common.Data.DataUtils.GetDataTableFromObject(typeof(InfoFidelityObj), obj);
                ret = DataUtils.GetZipFromTable(tbl);
            }
            catch (Exception e)
            {
                Logger.Error("GetContoVirtuale: Errore nel reperimento del conto virtuale");
                Logger.Error(e);
                throw new FaultException(e.Message);
            }
            return ret;
        }

        public byte[] GetSituazioneCard(byte[] dati)
        {
            byte[] ret = null;
            try
            {
                string dbName = SessionManager.GetInstance().GetDBName(SessionManager.GetIncomingSessionID());
                FidelityBL fidelityBL = BLManager.GetInstance().GetBusinessManager<FidelityBL>();
                fidelityBL.SetDatabase(Utils.GetDataBase(dbName));

                // The request carries a Card, mapped from the first table of the zip just as in
                // the other card queries.
                DataTable tblRichiesta = DataUtils.GetDataTableFromZipBytes(dati);
                Card obj = (Card)BelvaTro.Common.Data.DataUtils.GetObjectFormDataTable(typeof(Card), tblRichiesta);
                DataTable tbl = fidelityBL.GetSituazioneCard(obj);
                // The name is set after the BL call, replacing whatever name the returned table
                // had before it is zipped.
                tbl.TableName = "PELBEVO_FIDELITY_MOV";

                ret = DataUtils.GetZipFromTable(tbl);
            }
            catch (Exception e)
            {
                Logger.Error("GetSituazioneCard: Errore nel reperimento della situazione card");
                Logger.Error(e);
                throw new FaultException(e.Message);
            }
            return ret;
        }

        public byte[] GetFidelityCfg()
        {
            byte[] ret = null;
            try
            {
                string dbName = SessionManager.GetInstance().GetDBName(SessionManager.GetIncomingSessionID());
                FidelityBL fidelityBL = BLManager.GetInstance().GetBusinessManager<FidelityBL>();
                fidelityBL.SetDatabase(Utils.GetDataBase(dbName));

                // Configuration needs no request data; only the session's database decides which
                // settings are read.
                FidelityCfg obj = fidelityBL.GetFidelityCfg();
                DataTable tbl = BelvaTro.Common.Data.DataUtils.GetDataTableFromObject(typeof(FidelityCfg), obj);
                // The table built from the FidelityCfg object gets a fixed name before packing.
                tbl.TableName = "SYS_FIDELITY_CFG";

                ret = DataUtils.GetZipFromTable(tbl);
            }
            catch (Exception e)
            {
                Logger.Error("GetFidelityCfg: Errore nel reperimento della configurazione fidelity");
                Logger.Error(e);
                throw new FaultException(e.Message);
            }
            return ret;
        }

        public byte[] GetDettaglioVendSituazioneCard(byte[] dati)
        {
            byte[] ret = null;
            try
            {
                string dbName = SessionManager.GetInstance().GetDBName(SessionManager.GetIncomingSessionID());
                FidelityBL fidelityBL = BLManager.GetInstance().GetBusinessManager<FidelityBL>();
                fidelityBL.SetDatabase(Utils.GetDataBase(dbName));

                DataTable tblRichiesta = DataUtils.GetDataTableFromZipBytes(dati);
                Card obj = (Card)BelvaTro.Common.Data.DataUtils.GetObjectFormDataTable(typeof(Card), tblRichiesta);
                // Same Card request as GetSituazioneCard, but this query returns the sale detail
                // rows, named PELBEVO_VEN_R.
                DataTable tbl = fidelityBL.GetDettaglioVendSituazioneCard(obj);
                tbl.TableName = "PELBEVO_VEN_R";

                ret = DataUtils.GetZipFromTable(tbl);
            }
            catch (Exception e)
            {
                Logger.Error("GetDettaglioVendSituazioneCard: Errore nel reperimento della situazione card");
                Logger.Error(e);
                throw new FaultException(e.Message);
            }
            return ret;
        }

        public byte[] GetCVSituazCard(byte[] dati)
        {
            byte[] ret = null;
            try
            {
                string dbName = SessionManager.GetInstance().GetDBName(SessionManager.GetIncomingSessionID());
                FidelityBL fidelityBL = BLManager.GetInstance().GetBusinessManager<FidelityBL>();
                fidelityBL.SetDatabase(Utils.GetDataBase(dbName));

                DataTable tblRichiesta = DataUtils.GetDataTableFromZipBytes(dati);
                Card obj = (Card)BelvaTro.Common.Data.DataUtils.GetObjectFormDataTable(typeof(Card), tblRichiesta);
                // The Card is used to read the virtual account for the card-situation view,
                // returned in the same InfoFidelityObj shape as GetContoVirtuale.
                InfoFidelityObj infoFidelityObj = fidelityBL.GetCVSituazCard(obj);
                DataTable tbl = BelvaTro.Common.Data.DataUtils.GetDataTableFromObject(typeof(InfoFidelityObj), infoFidelityObj);

                ret = DataUtils.GetZipFromTable(tbl);
            }
            catch (Exception e)
            {
                Logger.Error("GetCVSituazCard: Errore nel reperimento del conto virtuale per la situazione card");
                Logger.Error(e);
                throw new FaultException(e.Message);
            }
            return ret;
        }

        public long GetCapoFamiglia(byte[] dati)
        {
            // Zero is returned only when the BL returns it, since every failure throws a fault
            // instead.
            long ret = 0;
            try
            {
                string dbName = SessionManager.GetInstance().GetDBName(SessionManager.GetIncomingSessionID());
                FidelityBL fidelityBL = BLManager.GetInstance().GetBusinessManager<FidelityBL>();
                fidelityBL.SetDatabase(Utils.GetDataBase(dbName));

                DataTable tblRichiesta = DataUtils.GetDataTableFromZipBytes(dati);
                Card obj = (Card)BelvaTro.Common.Data.DataUtils.GetObjectFormDataTable(typeof(Card), tblRichiesta);
                // The decoded Card is handed to the BL, whose long result is returned unwrapped,
                // not zipped.
                ret = fidelityBL.GetCapoFamiglia(obj);
            }
            catch (Exception e)
            {
                Logger.Error("GetCapoFamiglia: Errore nel reperimento del capofamiglia");
                Logger.Error(e);
                throw new FaultException(e.Message);
            }
            return ret;
        }

        public bool InsertBuonoManuale(byte[] dati)
        {
            bool ret = false;
            try
            {
                string dbName = SessionManager.GetInstance().GetDBName(SessionManager.GetIncomingSessionID());
                int soaid = SessionManager.GetInstance().GetSOAID(SessionManager.GetIncomingSessionID());
                FidelityBL fidelityBL = BLManager.GetInstance().GetBusinessManager<FidelityBL>();
                fidelityBL.SetDatabase(Utils.GetDataBase(dbName));

                // Every manual insert is logged at error level with the caller's SOAID before the
                // request is even decoded, so the entry is written even when decoding fails.
                Logger.Error("Inserimento manuale punti DA SOAID: " + soaid.ToString());
                DataTable tblRichiesta = DataUtils.GetDataTableFromZipBytes(dati);
                ObjFidelity obj = (ObjFidelity)BelvaTro.Common.Data.DataUtils.GetObjectFormDataTable(typeof(ObjFidelity), tblRichiesta);
                // The boolean result comes from the BL, and false is also the value held if the
                // call never completes.
                ret = fidelityBL.InsertBuonoManuale(obj);
            }
            catch (Exception e)
            {
                Logger.Error("Errore nell'inserimento punti manuale");
                Logger.Error(e);
                throw new FaultException(e.Message);
            }

            return ret;
        }

        public decimal GetPuntiRaggiunti(byte[] dati)
        {
            decimal ret = 0;
            try
            {
                string dbName = SessionManager.GetInstance().GetDBName(SessionManager.GetIncomingSessionID());
                FidelityBL fidelityBL = BLManager.GetInstance().GetBusinessManager<FidelityBL>();
                fidelityBL.SetDatabase(Utils.GetDataBase(dbName));

                DataTable tblRichiesta = DataUtils.GetDataTableFromZipBytes(dati);
                // Card is read through its text form, so any cell type whose text is an integer
                // works; a non-numeric value throws FormatException and ends in a fault.
                long card = long.Parse(tblRichiesta.Rows[0]["Card"].ToString());
                // Semestre is cast without conversion, so the cell must hold a value of the enum's
                // own type.
                FidelityBL.SemestreAccumulo semestre = (FidelityBL.SemestreAccumulo)tblRichiesta.Rows[0]["Semestre"];

                ret = fidelityBL.GetPuntiRaggiunti(semestre, card);
            }
            catch (Exception e)
            {
                Logger.Error("Errore durante la richiesta del saldo punti");
                Logger.Error(e);
                throw new FaultException(e.Message);
            }

            return ret;
        }

        public decimal GetBuonoByBarcode(byte[] dati)
        {
            decimal ret = default(decimal);
            try
            {
                string dbName = SessionManager.GetInstance().GetDBName(SessionManager.GetIncomingSessionID());
                FidelityBL fidelityBL = BLManager.GetInstance().GetBusinessManager<FidelityBL>();
                fidelityBL.SetDatabase(Utils.GetDataBase(dbName));

                DataTable tblRichiesta = DataUtils.GetDataTableFromZipBytes(dati);
                // The barcode is read as text from the first row; a DBNull cell gives an empty
                // string.
                string barCode = tblRichiesta.Rows[0]["BarCode"].ToString();

                ret = fidelityBL.GetBuonoByBarcode(barCode);
            }
            catch (Exception e)
            {
                Logger.Error("Errore durante la richiesta del saldo punti");
                Logger.Error(e);
                throw new FaultException(e.Message);
            }

            return ret;
        }

        /// <summary>
        /// The method is marked Obsolete; GetBuoniEmessiByVendita takes the sale ID directly and
        /// returns richer voucher data.
        /// </summary>
        [Obsolete]
        public long[] GetBuoniEmessi(byte[] dati)
        {
            // Starts as an empty array, replaced by the BL result once the call succeeds.
            long[] ret = new long[0];
            try
            {
                string dbName = SessionManager.GetInstance().GetDBName(SessionManager.GetIncomingSessionID());
                FidelityBL fidelityBL = BLManager.GetInstance().GetBusinessManager<FidelityBL>();
                fidelityBL.SetDatabase(Utils.GetDataBase(dbName));

                DataTable tblRichiesta = DataUtils.GetDataTableFromZipBytes(dati);
                // idVendita must be stored as a boxed int; a long or a string in the cell fails
                // the cast.
                int idVendita = (int)tblRichiesta.Rows[0]["idVendita"];

                ret = fidelityBL.GetBuoniEmessi(idVendita);
            }
            catch (Exception e)
            {
                Logger.Error("Errore durante la richiesta del saldo punti");
                Logger.Error(e);
                throw new FaultException(e.Message);
            }

            return ret;
        }

        public byte[] GetBuoniEmessiByVendita(int idVendita)
        {
            byte[] ret = null;
            try
            {
                string dbName = SessionManager.GetInstance().GetDBName(SessionManager.GetIncomingSessionID());
                FidelityBL fidelityBL = BLManager.GetInstance().GetBusinessManager<FidelityBL>();
                fidelityBL.SetDatabase(Utils.GetDataBase(dbName));

                // The sale ID arrives as a plain int, so no zip decoding is needed; the returned
                // voucher objects become one row each in the table.
                FidelityCardInfoFP[] buoni = fidelityBL.GetBuoniEmessiByVendita(idVendita);
                DataTable tbl = DataUtils.GetDataTableFromObjects(buoni);
                tbl.TableName = "BUONI_LIST";
                ret = DataUtils.GetZipFromTable(tbl);
            }
            catch (Exception e)
            {
                Logger.Error("Errore durante la richiesta del saldo punti");
                Logger.Error(e);
                throw new FaultException(e.Message);
            }

            return ret;
        }

        /// <summary>
        /// The generic extension point: the caller's SOAID, database name and the add-on type of
        /// that database are forwarded with the untyped parameters, and the BL's object result is
        /// returned as is.
        /// </summary>
        public object CustomMethod1(object[] parametri)
        {
            object ret = null;
            try
            {
                string dbName = SessionManager.GetInstance().GetDBName(SessionManager.GetIncomingSessionID());
                int soaid = SessionManager.GetInstance().GetSOAID(SessionManager.GetIncomingSessionID());
                FidelityBL fidelityBL = BLManager.GetInstance().GetBusinessManager<FidelityBL>();
                fidelityBL.SetDatabase(Utils.GetDataBase(dbName));

                ret = fidelityBL.CustomMethod1(soaid, dbName, Utils.GetAddOnType(dbName), parametri);
            }
            catch (Exception e)
            {
                Logger.Error("Errore nel metodo GetLista1");
                Logger.Error(e);
                throw new FaultException(e.Message);
            }

            return ret;
        }

        /// <summary>
        /// Same pattern as CustomMethod1, forwarding to the BL's CustomMethod2.
        /// </summary>
        public object CustomMethod2(object[] parametri)
        {
            object ret = null;
            try
            {
                string dbName = SessionManager.GetInstance().GetDBName(SessionManager.GetIncomingSessionID());
                int soaid = SessionManager.GetInstance().GetSOAID(SessionManager.GetIncomingSessionID());
                FidelityBL fidelityBL = BLManager.GetInstance().GetBusinessManager<FidelityBL>();
                fidelityBL.SetDatabase(Utils.GetDataBase(dbName));

                ret = fidelityBL.CustomMethod2(soaid, dbName, Utils.GetAddOnType(dbName), parametri);
            }
            catch (Exception e)
            {
                Logger.Error("Errore nel metodo GetLista1");
                Logger.Error(e);
                throw new FaultException(e.Message);
            }

            return ret;
        }

        /// <summary>
        /// Same pattern as CustomMethod1, forwarding to the BL's CustomMethod3.
        /// </summary>
        public object CustomMethod3(object[] parametri)
        {
            object ret = null;
            try
            {
                string dbName = SessionManager.GetInstance().GetDBName(SessionManager.GetIncomingSessionID());
                int soaid = SessionManager.GetInstance().GetSOAID(SessionManager.GetIncomingSessionID());
                FidelityBL fidelityBL = BLManager.GetInstance().GetBusinessManager<FidelityBL>();
                fidelityBL.SetDatabase(Utils.GetDataBase(dbName));

                ret = fidelityBL.CustomMethod3(soaid, dbName, Utils.GetAddOnType(dbName), parametri);
            }
            catch (Exception e)
            {
                Logger.Error("Errore nel metodo GetLista1");
                Logger.Error(e);
                throw new FaultException(e.Message);
            }

            return ret;
        }

        /// <summary>
        /// Same pattern as CustomMethod1, forwarding to the BL's CustomMethod4.
        /// </summary>
        public object CustomMethod4(object[] parametri)
        {
            object ret = null;
            try
            {
                string dbName = SessionManager.GetInstance().GetDBName(SessionManager.GetIncomingSessionID());
                int soaid = SessionManager.GetInstance().GetSOAID(SessionManager.GetIncomingSessionID());
                FidelityBL fidelityBL = BLManager.GetInstance().GetBusinessManager<FidelityBL>();
                fidelityBL.SetDatabase(Utils.GetDataBase(dbName));

                ret = fidelityBL.CustomMethod4(soaid, dbName, Utils.GetAddOnType(dbName), parametri);
            }
            catch (Exception e)
            {
                Logger.Error("Errore nel metodo GetLista1");
                Logger.Error(e);
                throw new FaultException(e.Message);
            }

            return ret;
        }
    }
}
