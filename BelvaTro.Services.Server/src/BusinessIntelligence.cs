/*
 * Turns serialized report requests from a client into PDF bytes, and returns warehouse and layout
 * lists as zipped tables. Each operation reads the caller's company database name from the
 * incoming session ID and gets a business manager from BLManager. It points that manager at the
 * database with SetDatabase, asks it to build the report data, and then has Crystal export the
 * PDF. The Deserializza methods turn the request bytes back into typed request objects, each
 * through a BinaryFormatter with the AutorizzazioniBinder. Every public method catches any
 * exception, logs it and rethrows a FaultException with a fixed message, so the client gets that
 * message and not the inner exception.
 */
using System;
using System.IO;
using System.ServiceModel;
using System.Runtime.Serialization.Formatters.Binary;

using BelvaTro.Common.Data;
using BelvaTro.Common.Logging;
using BelvaTro.BusinessObjects;
using BelvaTro.Common.Business;
using BelvaTro.Server;
using BelvaTro.BusinessLayer;
using BelvaTro.BusinessLayer.BusinessIntelligence;
using BelvaTro.BusinessLayer.Server;
using System.Data;

namespace BelvaTro.Services.Server
{
    /// <summary>
    /// Holds no fields, so each call rebuilds its managers and database binding from the session of
    /// the current incoming call.
    /// </summary>
    public class BusinessIntelligence : IBusinessIntelligence
    {

        /// <summary>
        /// Deserializes the request, lets ReportSituazioneArticoli fill the report data, then
        /// exports it to PDF. Unlike the other print methods, a false result from CreaReport does
        /// not throw here: the method returns null without a fault.
        /// </summary>
        public byte[] StampaSituazioneArticoli(byte[] riichiesta)
        {
            byte[] ret = null;
            try
            {
                // The session ID identifies the current caller, and GetDBName maps it to the
                // company database; Utils.GetDataBase turns that name into the database handle
                // each manager needs.
                string codSocietaAttiva = SessionManager.GetInstance().GetDBName(SessionManager.GetIncomingSessionID());

                ReportSituazioneArticoli rsi = BLManager.GetInstance().GetBusinessManager<ReportSituazioneArticoli>();
                rsi.SetDatabase(Utils.GetDataBase(codSocietaAttiva));

                RichiestaSitArticoli sitart = new RichiestaSitArticoli();
                // The freshly built instance is replaced at once. A FaultException thrown inside
                // DeserializzaRich is caught below and replaced with this method's own message.
                sitart = DeserializzaRich(riichiesta);

                if (rsi.CreaReport(sitart))
                {
                    Crystal crystal = new Crystal();
                    // Crystal receives the same request object that CreaReport just used, plus the
                    // company database, and returns the exported PDF bytes.
                    ret = crystal.CreaCrystalExportPDF(sitart, Utils.GetDataBase(codSocietaAttiva));
                    crystal = null;
                }
            }
            catch (Exception e)
            {
                // Reached for any failure, including deserialization, session lookup or export
                // errors; the message and the full exception are logged as two separate entries.
                Logger.Error("Errore nel reperimento dei dati del report");
                Logger.Error(e);
                throw new FaultException("Con le selezioni effettuate non esistono referenze. Modificare le selezioni");
            }
            return ret;
        }

        /// <summary>
        /// Wraps the bytes in a MemoryStream and deserializes them, with the AutorizzazioniBinder
        /// attached. If the stream holds an object of another type, the cast throws
        /// InvalidCastException, which is logged and turned into a FaultException. A null array
        /// makes the MemoryStream constructor throw before the try, so that error reaches the
        /// caller's own catch without being logged here.
        /// </summary>
        public RichiestaSitArticoli DeserializzaRich(byte[] orichbyte)
        {

            MemoryStream mStreame = new MemoryStream(orichbyte);
            RichiestaSitArticoli rsitart = null;
            try
            {
                BinaryFormatter bFormatterr = new BinaryFormatter();
                bFormatterr.Binder = new AutorizzazioniBL.AutorizzazioniBinder();
                rsitart = (RichiestaSitArticoli)bFormatterr.Deserialize(mStreame);
                return rsitart;
            }
            catch (Exception e)
            {
                Logger.Error("Errore nella deserializzazione");
                Logger.Error(e);
                throw new FaultException("Errore nella deserializzazione");
            }
            finally
            {
                // Runs on both the return path and the fault path, so the stream is closed even
                // when deserialization fails.
                mStreame.Close();
            }
        }

        /// <summary>
        /// Same pattern as DeserializzaRich, but casts to RichiestaStampaGiacenza; StampaGiacenza
        /// uses it.
        /// </summary>
        public RichiestaStampaGiacenza DeserializzaRichGiacenza(byte[] orichbyte)
        {

            MemoryStream mStreame = new MemoryStream(orichbyte);
            RichiestaStampaGiacenza rsitart = null;
            try
            {
                BinaryFormatter bFormatterr = new BinaryFormatter();
                bFormatterr.Binder = new AutorizzazioniBL.AutorizzazioniBinder();
                rsitart = (RichiestaStampaGiacenza)bFormatterr.Deserialize(mStreame);
                return rsitart;
            }
            catch (Exception e)
            {
                Logger.Error("Errore nella deserializzazione");
                Logger.Error(e);
                throw new FaultException("Errore nella deserializzazione");
            }
            finally
            {
                mStreame.Close();
            }
        }

        /// <summary>
        /// Same pattern for RichiestaStampaCRiparazione, used by StampaGiacenzaCRiparazione.
        /// </summary>
        public RichiestaStampaCRiparazione DeserializzaRichGiacenzaCRiparazione(byte[] orichbyte)
        {

            MemoryStream mStreame = new MemoryStream(orichbyte);
            RichiestaStampaCRiparazione rsitart = null;
            try
            {
                BinaryFormatter bFormatterr = new BinaryFormatter();
                bFormatterr.Binder = new AutorizzazioniBL.AutorizzazioniBinder();
                rsitart = (RichiestaStampaCRiparazione)bFormatterr.Deserialize(mStreame);
                return rsitart;
            }
            catch (Exception e)
            {
                Logger.Error("Errore nella deserializzazione");
                Logger.Error(e);
                throw new FaultException("Errore nella deserializzazione");
            }
            finally
            {
                mStreame.Close();
            }
        }

        /// <summary>
        /// Same pattern for RichiestaAvanzamentoCRiparazione, used by
        /// StampaAvanzamentoCRiparazione.
        /// </summary>
        public RichiestaAvanzamentoCRiparazione DeserializzaRichAvanzamentoCRiparazione(byte[] orichbyte)
        {

            MemoryStream mStreame = new MemoryStream(orichbyte);
            RichiestaAvanzamentoCRiparazione rsitart = null;
            try
            {
                BinaryFormatter bFormatterr = new BinaryFormatter();
                bFormatterr.Binder = new AutorizzazioniBL.AutorizzazioniBinder();
                rsitart = (RichiestaAvanzamentoCRiparazione)bFormatterr.Deserialize(mStreame);
                return rsitart;
            }
            catch (Exception e)
            {
                Logger.Error("Errore nella deserializzazione");
                Logger.Error(e);
                throw new FaultException("Errore nella deserializzazione");
            }
            finally
            {
                mStreame.Close();
            }
        }

        /// <summary>
        /// Same pattern for RichiestaStampaMovimenti, used by StampaMovimenti.
        /// </summary>
        public RichiestaStampaMovimenti DeserializzaRichMovimenti(byte[] orichbyte)
        {

            MemoryStream mStreame = new MemoryStream(orichbyte);
            RichiestaStampaMovimenti rsitart = null;
            try
            {
                BinaryFormatter bFormatterr = new BinaryFormatter();
                bFormatterr.Binder = new AutorizzazioniBL.AutorizzazioniBinder();
                rsitart = (RichiestaStampaMovimenti)bFormatterr.Deserialize(mStreame);
                return rsitart;
            }
            catch (Exception e)
            {
                Logger.Error("Errore nella deserializzazione");
                Logger.Error(e);
                throw new FaultException("Errore nella deserializzazione");
            }
            finally
            {
                mStreame.Close();
            }
        }

        /// <summary>
        /// Same pattern for RichiestaStampaEtichette, used by StampaEtichette.
        /// </summary>
        public RichiestaStampaEtichette DeserializzaRichEtichette(byte[] orichbyte)
        {
            MemoryStream mStreame = new MemoryStream(orichbyte);
            RichiestaStampaEtichette rsitart = null;
            try
            {
                BinaryFormatter bFormatterr = new BinaryFormatter();
                bFormatterr.Binder = new AutorizzazioniBL.AutorizzazioniBinder();
                rsitart = (RichiestaStampaEtichette)bFormatterr.Deserialize(mStreame);
                return rsitart;
            }
            catch (Exception e)
            {
                Logger.Error("Errore nella deserializzazione");
                Logger.Error(e);
                throw new FaultException("Errore nella deserializzazione");
            }
            finally
            {
                mStreame.Close();
            }
        }

        /// <summary>
        /// Reuses the ReportSituazioneArticoli manager to read the warehouse list for the caller's
        /// company. The resulting DataTable goes through DataUtils.GetZipFromTable, and its bytes
        /// are returned.
        /// </summary>
        public byte[] GetListaMagazzini()
        {
            byte[] ret = null;
            try
            {
                string codSocietaAttiva = SessionManager.GetInstance().GetDBName(SessionManager.GetIncomingSessionID());
                ReportSituazioneArticoli reportSituazioneArticoli = BLManager.GetInstance().GetBusinessManager<ReportSituazioneArticoli>();
                reportSituazioneArticoli.SetDatabase(Utils.GetDataBase(codSocietaAttiva));
                DataTable dtMagazzini = reportSituazioneArticoli.GetListaMagazzini();
                // The name is set on the table returned by the manager before packing, so the
                // packed data carries MAGAZZINI and not whatever name the query produced.
                dtMagazzini.TableName = "MAGAZZINI";
                ret = DataUtils.GetZipFromTable(dtMagazzini);
            }
            catch (Exception e)
            {
                Logger.Error("Errore nel reperimento dei magazzini");
                Logger.Error(e);
                throw new FaultException("Errore nel reperimento dei magazzini");
            }
            return ret;
        }

        /// <summary>
        /// Same flow as GetListaMagazzini, but the table comes from GetLayout and is named LAYOUT
        /// before packing.
        /// </summary>
        public byte[] GetListaLayout()
        {
            byte[] ret = null;
            try
            {
                string codSocietaAttiva = SessionManager.GetInstance().GetDBName(SessionManager.GetIncomingSessionID());
                ReportSituazioneArticoli reportSituazioneArticoli = BLManager.GetInstance().GetBusinessManager<ReportSituazioneArticoli>();
                reportSituazioneArticoli.SetDatabase(Utils.GetDataBase(codSocietaAttiva));
                DataTable dtLay = reportSituazioneArticoli.GetLayout();
                dtLay.TableName = "LAYOUT";
                ret = DataUtils.GetZipFromTable(dtLay);
            }
            catch (Exception e)
            {
                Logger.Error("Errore nel reperimento dei layout");
                Logger.Error(e);
                throw new FaultException("Errore nel reperimento dei layout");
            }
            return ret;
        }

        /// <summary>
        /// Also reads the SOA ID of the session and uses WarehousesBL to look up the caller's
        /// warehouse code. That code is passed to Crystal as a third argument, while the request
        /// object itself is left unchanged.
        /// </summary>
        public byte[] StampaGiacenza(byte[] richiesta)
        {
            byte[] ret = null;
            try
            {
                string sessionID = SessionManager.GetIncomingSessionID();
                int ssoaID = SessionManager.GetInstance().GetSOAID(sessionID);
                string codSocietaAttiva = SessionManager.GetInstance().GetDBName(sessionID);
             
                ReportGiacenza reportGiacenze = BLManager.GetInstance().GetBusinessManager<ReportGiacenza>();
                reportGiacenze.SetDatabase(Utils.GetDataBase(codSocietaAttiva));
                RichiestaStampaGiacenza rSitGiac = new RichiestaStampaGiacenza();

                rSitGiac = DeserializzaRichGiacenza(richiesta);
                                    
                WarehousesBL wharehousesBL = BLManager.GetInstance().GetBusinessManager<WarehousesBL>();
                wharehousesBL.SetDatabase(Utils.GetDataBase(codSocietaAttiva));
                // GetMagazzino runs before CreaReport, so a failing warehouse lookup aborts the
                // call before any report data is built.
                string whsCode = wharehousesBL.GetMagazzino(ssoaID);
               
                if (reportGiacenze.CreaReport(rSitGiac))
                {

                    Crystal crystal = new Crystal();
                    ret = crystal.CreaCrystalExportPDF(rSitGiac, Utils.GetDataBase(codSocietaAttiva), whsCode);
                    crystal = null;
                }
                else
                {
                    // A false result from CreaReport is turned into an exception so the catch
                    // below reports it to the client as a fault instead of returning null.
                    throw new Exception("");
                }
            }
            catch (Exception e)
            {
                Logger.Error("Errore nel reperimento dei dati del report");
                Logger.Error(e);
                throw new FaultException(" Con le selezioni effettuate non esistono referenze. Modificare le selezioni");
            }
            return ret;

        }

        /// <summary>
        /// Like StampaGiacenza, but it writes the caller's warehouse code into the request before
        /// building the report, and it passes the request by reference.
        /// </summary>
        public byte[] StampaGiacenzaCRiparazione(byte[] richiesta)
        {
            byte[] ret = null;
            try
            {
                string sessionID = SessionManager.GetIncomingSessionID();
                int ssoaID = SessionManager.GetInstance().GetSOAID(sessionID);
                string codSocietaAttiva = SessionManager.GetInstance().GetDBName(sessionID);

                ReportGiacenzaCRiparazione reportCRiparazione = BLManager.GetInstance().GetBusinessManager<ReportGiacenzaCRiparazione>();
                reportCRiparazione.SetDatabase(Utils.GetDataBase(codSocietaAttiva));
                RichiestaStampaCRiparazione rSitGiac = new RichiestaStampaCRiparazione();

                rSitGiac = DeserializzaRichGiacenzaCRiparazione(richiesta);
                WarehousesBL wharehousesBL = BLManager.GetInstance().GetBusinessManager<WarehousesBL>();
                wharehousesBL.SetDatabase(Utils.GetDataBase(codSocietaAttiva));
                string whsCode = wharehousesBL.GetMagazzino(ssoaID);
                // Setting Magazzino here means CreaReport sees the warehouse from the session,
                // whatever value the client sent.
                rSitGiac.Magazzino = whsCode;
                // Because the request is passed by ref, CreaReport may replace the object. Crystal
                // then exports whatever rSitGiac refers to afterwards.
                if (reportCRiparazione.CreaReport(ref rSitGiac))
                {
                    Crystal crystal = new Crystal();
                    ret = crystal.CreaCrystalExportPDF(rSitGiac, Utils.GetDataBase(codSocietaAttiva), whsCode);
                    crystal = null;
                }
                else
                {
                    // An empty exception sends a false CreaReport result through the logging and
                    // fault path below.
                    throw new Exception("");
                }
            }
            catch (Exception e)
            {
                Logger.Error("Errore nel reperimento dei dati del report");
                Logger.Error(e);
                throw new FaultException("Errore nel reperimento dei dati del report");
            }
            return ret;

        }

        /// <summary>
        /// Same flow as StampaGiacenzaCRiparazione, but for the ReportStatoAvanzamentoCRiparazione
        /// manager and its request type; the warehouse is written into the request and CreaReport
        /// takes it by ref.
        /// </summary>
        public byte[] StampaAvanzamentoCRiparazione(byte[] richiesta)
        {
            byte[] ret = null;
            try
            {
                string sessionID = SessionManager.GetIncomingSessionID();
                int ssoaID = SessionManager.GetInstance().GetSOAID(sessionID);
                string codSocietaAttiva = SessionManager.GetInstance().GetDBName(sessionID);

                ReportStatoAvanzamentoCRiparazione reportCRiparazione = BLManager.GetInstance().GetBusinessManager<ReportStatoAvanzamentoCRiparazione>();
                reportCRiparazione.SetDatabase(Utils.GetDataBase(codSocietaAttiva));
                RichiestaAvanzamentoCRiparazione rSitGiac = new RichiestaAvanzamentoCRiparazione();

                rSitGiac = DeserializzaRichAvanzamentoCRiparazione(richiesta);
                WarehousesBL wharehousesBL = BLManager.GetInstance().GetBusinessManager<WarehousesBL>();
                wharehousesBL.SetDatabase(Utils.GetDataBase(codSocietaAttiva));
                string whsCode = wharehousesBL.GetMagazzino(ssoaID);
                rSitGiac.Magazzino = whsCode;
                if (reportCRiparazione.CreaReport(ref rSitGiac))
                {
                    Crystal crystal = new Crystal();
                    ret = crystal.CreaCrystalExportPDF(rSitGiac, Utils.GetDataBase(codSocietaAttiva), whsCode);
                    crystal = null;
                }
                else
                {
                    // A false result becomes a fault through the catch below, as in the other
                    // progress and stock reports.
                    throw new Exception("");
                }
            }
            catch (Exception e)
            {
                Logger.Error("Errore nel reperimento dei dati del report");
                Logger.Error(e);
                throw new FaultException("Errore nel reperimento dei dati del report");
            }
            return ret;

        }

        /// <summary>
        /// Builds the movements report and exports it with the two-argument Crystal call, so no
        /// warehouse code reaches the export.
        /// </summary>
        public byte[] StampaMovimenti(byte[] richiesta)
        {
            byte[] ret = null;
            try
            {
                string sessionID = SessionManager.GetIncomingSessionID();
                int ssoaID = SessionManager.GetInstance().GetSOAID(sessionID);
                string codSocietaAttiva = SessionManager.GetInstance().GetDBName(sessionID);
     
                ReportMovimenti reportMovimenti = BLManager.GetInstance().GetBusinessManager<ReportMovimenti>();
                reportMovimenti.SetDatabase(Utils.GetDataBase(codSocietaAttiva));
                RichiestaStampaMovimenti rSitMov = new RichiestaStampaMovimenti();

                rSitMov = DeserializzaRichMovimenti(richiesta);

                if (reportMovimenti.CreaReport(rSitMov))
                {
                    Crystal crystal = new Crystal();
                    ret = crystal.CreaCrystalExportPDF(rSitMov, Utils.GetDataBase(codSocietaAttiva));
                    crystal = null;
                }
                else
                {
                    // A false CreaReport result is reported as a fault rather than returning null.
                    throw new Exception("");
                }
            }
            catch (Exception e)
            {
                Logger.Error("Errore nel reperimento dei dati del report");
                Logger.Error(e);
                throw new FaultException(" Con le selezioni effettuate non esistono referenze. Modificare le selezioni");
            }
            return ret;

        }

        /// <summary>
        /// Prints labels. The warehouse filter sent by the client is overwritten with the caller's
        /// own warehouses. The output is either a Crystal PDF or bytes from EtichetteBL, depending
        /// on Formato.
        /// </summary>
        public byte[] StampaEtichette(byte[] richiesta)
        {
            byte[] ret = null;
            try
            {
                string sessionID = SessionManager.GetIncomingSessionID();
                int ssoaID = SessionManager.GetInstance().GetSOAID(sessionID);
                string codSocietaAttiva = SessionManager.GetInstance().GetDBName(sessionID);

                ReportEtichette reportEtichette = BLManager.GetInstance().GetBusinessManager<ReportEtichette>();
                reportEtichette.SetDatabase(Utils.GetDataBase(codSocietaAttiva));
                RichiestaStampaEtichette rSitEti = new RichiestaStampaEtichette();

                rSitEti = DeserializzaRichEtichette(richiesta);

                WareHouseExtBL wharehousesExtBL = BLManager.GetInstance().GetBusinessManager<WareHouseExtBL>();
                wharehousesExtBL.SetDatabase(Utils.GetDataBase(codSocietaAttiva));
                // The extended warehouse record is found from the session's SOA ID. If the lookup
                // yields null, the property reads below throw, and the catch turns that into a
                // fault.
                WarehouseExt whs = wharehousesExtBL.GetWarehouseExtFromSOAID(ssoaID);

                // Clearing first means any warehouses the client put in the filter are discarded.
                // The filter always ends up with these three codes, in this order: WhsCode,
                // MagContoVis, MagSospesi.
                rSitEti.Filtro.Magazzini.Clear();
                rSitEti.Filtro.Magazzini.Add(whs.WhsCode);
                rSitEti.Filtro.Magazzini.Add(whs.MagContoVis);
                rSitEti.Filtro.Magazzini.Add(whs.MagSospesi);

                // If CreaReport returns false, ret stays null and is returned without a fault,
                // unlike the stock and movements reports.
                if (reportEtichette.CreaReport(rSitEti))
                {
                    // Any Formato containing the _STPETI substring goes to Crystal. For example, a
                    // Formato of "A_STPETI_B" gives IndexOf 1, so a PDF is built, while "A" gives
                    // -1 and takes the else branch. A null Formato throws, and the catch turns
                    // that into a fault.
                    if (rSitEti.Formato.IndexOf("_STPETI") != -1)
                    {
                        Crystal crystal = new Crystal();
                        ret = crystal.CreaCrystalExportPDF(rSitEti, Utils.GetDataBase(codSocietaAttiva));
                        crystal = null;
                    }
                    else 
                    {
                        EtichetteBL etichetteBL = BLManager.GetInstance().GetBusinessManager<EtichetteBL>();
                        etichetteBL.SetDatabase(Utils.GetDataBase(codSocietaAttiva));
                        // This branch does not use Crystal: the ticks and the format of the
                        // request are passed to EtichetteBL, and its returned bytes become the
                        // reply.
                        ret = etichetteBL.StampaByBL(rSitEti.ticks, rSitEti.Formato);
                       
                    }
                }
            }
            catch (Exception e)
            {
                // Every failure in the label path, including warehouse lookup and either output
                // branch, ends here and reaches the client only as the fixed fault message.
                Logger.Error("Errore nel reperimento dei dati del report");
                Logger.Error(e);
                throw new FaultException("Con le selezioni effettuate non esistono referenze. Modificare le selezioni");
            }
            return ret;
        }
    }
}
