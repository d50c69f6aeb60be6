/*
 * Exposes voucher operations as a service whose methods take and return zip-compressed DataTable
 * or DataSet payloads. Each method resolves the caller's database name from the incoming session
 * ID, gets business managers from the BLManager singleton and points each at that database. It
 * then unpacks the request into typed parameters, usually from the first row or from every row for
 * ID lists, calls the server-side VoucherBL, and packs the result into a zipped table. The aliased
 * server VoucherBL runs the operations, while BelvaTro.BusinessLayer.VoucherBL converts between
 * DataSets and business objects. Any exception is logged and rethrown as a FaultException carrying
 * only the original message.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using ICSharpCode.SharpZipLib.Zip;
using System.ServiceModel;

using BelvaTro.BusinessLayer;
using BelvaTro.BusinessLayer.Server;
using BelvaTro.BusinessObjects;
using BelvaTro.Common.Data;
using BelvaTro.Common.Business;
using BelvaTro.Common.Logging;
using BelvaTro.Server;
using VoucherBL = BelvaTro.BusinessLayer.Server.VoucherBL;

namespace BelvaTro.Services.Server
{
    /// <summary>
    /// Declares no fields, so every call builds its managers and database binding from the caller's
    /// session, and this class carries nothing from one request to the next.
    /// </summary>
    public class Voucher : IVoucher
    {
        #region IVoucher Members

        /// <summary>
        /// Reads a whole DataSet, not a single table, from the zipped request and hands it to
        /// GetVoucherFromDS to build one Voucher. The int returned by the server VoucherBL goes
        /// back as the ID column of a one-row table named GIFTCARD.
        /// </summary>
        public byte[] EmettiVoucher(byte[] dati)
        {
            byte[] bOUT = null;
            try
            {
                // The database comes from the session of the incoming call, so the same request
                // bytes can reach different databases depending on the session. Both managers get
                // that database before any call is made on them.
                string dbname = SessionManager.GetInstance().GetDBName(SessionManager.GetIncomingSessionID());
                VoucherBL boVoucher = BLManager.GetInstance().GetBusinessManager<VoucherBL>();
                boVoucher.SetDatabase(Utils.GetDataBase(dbname));
                BelvaTro.BusinessLayer.VoucherBL gb = BLManager.GetInstance().GetBusinessManager<BelvaTro.BusinessLayer.VoucherBL>();
                gb.SetDatabase(Utils.GetDataBase(dbname));
                MemoryStream ms = new MemoryStream(dati);
                // The request bytes must be a zip archive that SharpZipLib can open. Anything else
                // throws here, and the catch block turns that into a FaultException.
                ZipFile zipF = new ICSharpCode.SharpZipLib.Zip.ZipFile(ms);
                DataSet dsInVoucher = Common.Data.DataUtils.GetDSFromZip(zipF);
                BelvaTro.BusinessObjects.Voucher Voucher = null;
                Voucher = gb.GetVoucherFromDS(dsInVoucher);

                int gift = boVoucher.EmettiVoucher(Voucher);

                DataTable dt = new DataTable();
                dt.TableName = "GIFTCARD";
                dt.Columns.Add("ID", typeof(int));
                // Rows.Add() with no arguments appends an empty row, so row 0 exists for the
                // assignment on the next line.
                dt.Rows.Add();
                dt.Rows[0]["ID"] = gift;
                bOUT = Common.Data.DataUtils.GetZipFromTable(dt);
            }
            catch (Exception ex)
            {
                // Logs a fixed text first and then the exception itself. The client receives only
                // ex.Message wrapped in a FaultException, without the stack trace or inner
                // exceptions. Every method in this class ends the same way.
                Logger.Error(string.Format("EmettiVoucher: Errore nel reperimento del conto virtuale"));
                Logger.Error(ex);
                throw new FaultException(ex.Message);
            }
            return bOUT;
        }

        /// <summary>
        /// Lists vouchers for one card. Optional columns narrow the query, and absent ones fall
        /// back to defaults. The result list is turned into a DataSet by the other manager and
        /// returned zipped.
        /// </summary>
        public byte[] GetElencoVoucher(byte[] dati)
        {
            byte[] bOUT = null;
            try
            {
                string dbname = SessionManager.GetInstance().GetDBName(SessionManager.GetIncomingSessionID());
                VoucherBL boVoucher = BLManager.GetInstance().GetBusinessManager<VoucherBL>();
                boVoucher.SetDatabase(Utils.GetDataBase(dbname));
                BelvaTro.BusinessLayer.VoucherBL boGift = BLManager.GetInstance().GetBusinessManager<BelvaTro.BusinessLayer.VoucherBL>();
                boGift.SetDatabase(Utils.GetDataBase(dbname));

                DataTable dtInDati = Common.Data.DataUtils.GetDataTableFromZipBytes(dati);
                // Unboxing cast: NUMCARD must be stored as Int64. An Int32 value or DBNull throws
                // InvalidCastException, and an empty table throws at Rows[0]; both end in a
                // FaultException.
                long numCard = (long)dtInDati.Rows[0]["NUMCARD"];
                List<ElencoVoucher> lstBO = null;

                bool ConResiduo = false;
                // Without both date columns, the range runs from 1 January 1980 to today at
                // midnight. If only one of DALLADATA or ALLADATA is present, both defaults stay
                // and the present value is ignored.
                DateTime dtDallaData = new DateTime(1980, 1, 1);
                DateTime dtAllaData = DateTime.Today;

                if (dtInDati.Columns.Contains("DALLADATA") && dtInDati.Columns.Contains("ALLADATA"))
                {
                    dtDallaData = (DateTime)dtInDati.Rows[0]["DALLADATA"];
                    dtAllaData = (DateTime)dtInDati.Rows[0]["ALLADATA"];
                }

                if (dtInDati.Columns.Contains("CONRESIDUO"))
                {
                    ConResiduo = (bool)dtInDati.Rows[0]["CONRESIDUO"];
                }

                string whsCode = "";
                if (dtInDati.Columns.Contains("WHSCODE"))
                {
                    // ToString turns a DBNull cell into an empty string, so a null WHSCODE behaves
                    // like a missing column.
                    whsCode = dtInDati.Rows[0]["WHSCODE"].ToString();
                }

                string tipoVoucher = "";
                if (dtInDati.Columns.Contains("TIPOVOUCHER"))
                {
                    tipoVoucher = dtInDati.Rows[0]["TIPOVOUCHER"].ToString();
                }

                TipoAccontoFinanziario tipoAcconto = TipoAccontoFinanziario.Nessuno;
                if (dtInDati.Columns.Contains("TIPOACCONTO"))
                {
                    // Unboxing to an enum only succeeds when the cell holds a value of the enum's
                    // underlying type. A value of another numeric type throws
                    // InvalidCastException.
                    tipoAcconto = (TipoAccontoFinanziario)dtInDati.Rows[0]["TIPOACCONTO"];
                }

                // Four-way dispatch. A non-blank warehouse code selects the overloads that take
                // whsCode, and ConResiduo chooses GetElencoVoucherSoloConResiduo over
                // GetElencoVoucher. Because of Trim, a code of only spaces counts as blank; for
                // example, "  " with ConResiduo true calls the five-argument
                // GetElencoVoucherSoloConResiduo.
                if (whsCode.Trim() != "")
                {
                    if (ConResiduo)
                    {
                        lstBO = boVoucher.GetElencoVoucherSoloConResiduo(numCard, dtDallaData, dtAllaData, whsCode, tipoVoucher, tipoAcconto);
                    }
                    else
                    {
                        lstBO = boVoucher.GetElencoVoucher(numCard, dtDallaData, dtAllaData, whsCode, tipoVoucher, tipoAcconto);
                    }
                }
                else
                {
                    if (ConResiduo)
                    {
                        lstBO = boVoucher.GetElencoVoucherSoloConResiduo(numCard, dtDallaData, dtAllaData, tipoVoucher, tipoAcconto);
                    }
                    else
                    {
                        lstBO = boVoucher.GetElencoVoucher(numCard, dtDallaData, dtAllaData, tipoVoucher, tipoAcconto);
                    }
                }  

                // The server manager only produces the list. boGift shapes it into the DataSet
                // that is zipped for the reply.
                DataSet dsBO = boGift.GetDSFromElencoVoucher(lstBO);
                bOUT = Common.Data.DataUtils.GetZipFromDS(dsBO);
            }
            catch (Exception ex)
            {
                Logger.Error(string.Format("GetElencoVoucher: Errore nel reperimento del conto virtuale"));
                Logger.Error(ex);
                throw new FaultException(ex.Message);
            }
            return bOUT;
        }

        /// <summary>
        /// Returns the movements of one card, identified by NUMCARD from the first request row, as
        /// a zipped DataSet.
        /// </summary>
        public byte[] GetEstrattoContoVoucherByNumCard(byte[] dati)
        {
            byte[] bOUT = null;
            try
            {
                string dbname = SessionManager.GetInstance().GetDBName(SessionManager.GetIncomingSessionID());
                VoucherBL boVoucher = BLManager.GetInstance().GetBusinessManager<VoucherBL>();
                boVoucher.SetDatabase(Utils.GetDataBase(dbname));
                BelvaTro.BusinessLayer.VoucherBL boGift = BLManager.GetInstance().GetBusinessManager<BelvaTro.BusinessLayer.VoucherBL>();
                boGift.SetDatabase(Utils.GetDataBase(dbname));

                DataTable dtInDati = Common.Data.DataUtils.GetDataTableFromZipBytes(dati);
                // Same unboxing rule as GetElencoVoucher: the value must be a boxed Int64, and the
                // table must have at least one row.
                long numCard = (long)dtInDati.Rows[0]["NUMCARD"];
                List<MovimentoVoucher> lstBO = null;

                lstBO = boVoucher.GetEstrattoContoVoucherByNumCard(numCard);

                DataSet dsBO = boGift.GetDSFromElencoMovimVoucher(lstBO);
                bOUT = Common.Data.DataUtils.GetZipFromDS(dsBO);
            }
            catch (Exception ex)
            {
                Logger.Error(string.Format("GetEstrattoContoVoucherByNumCard: Errore nel reperimento del conto virtuale"));
                Logger.Error(ex);
                throw new FaultException(ex.Message);
            }
            return bOUT;
        }

        /// <summary>
        /// Passes one voucher ID to the server manager and reports its boolean outcome in a one-row
        /// DELETERESULT table with a RESULT column.
        /// </summary>
        public byte[] AnnullaVoucherByID(byte[] dati)
        {
            byte[] bOUT = null;
            try
            {
                string dbname = SessionManager.GetInstance().GetDBName(SessionManager.GetIncomingSessionID());
                VoucherBL boVoucher = BLManager.GetInstance().GetBusinessManager<VoucherBL>();
                boVoucher.SetDatabase(Utils.GetDataBase(dbname));
                BelvaTro.BusinessLayer.VoucherBL boGift = BLManager.GetInstance().GetBusinessManager<BelvaTro.BusinessLayer.VoucherBL>();
                boGift.SetDatabase(Utils.GetDataBase(dbname));

                DataTable dtInDati = Common.Data.DataUtils.GetDataTableFromZipBytes(dati);
                // ID must be a boxed Int32. Only the first row is read, so extra rows are ignored.
                int idVoucher = (int)dtInDati.Rows[0]["ID"];

                bool deleted = boVoucher.AnnullaVoucherByID(idVoucher);

                DataTable dt = new DataTable();
                dt.TableName = "DELETERESULT";
                dt.Columns.Add("RESULT", typeof(bool));
                dt.Rows.Add();
                dt.Rows[0]["RESULT"] = deleted;

                bOUT = Common.Data.DataUtils.GetZipFromTable(dt);
            }
            catch (Exception ex)
            {
                Logger.Error(string.Format("GetEstrattoContoVoucherByNumCard: Errore nel reperimento del conto virtuale"));
                Logger.Error(ex);
                throw new FaultException(ex.Message);
            }
            return bOUT;
        }

        /// <summary>
        /// Unlike most methods here, returns the boolean from the server manager directly instead
        /// of a zipped table. The boGift manager is prepared but the conversion step is not needed.
        /// </summary>
        public bool EliminaUtilizzoVoucherByUIDUtilizzo(byte[] dati)
        {
            bool bOut = false;
            try
            {
                string dbname = SessionManager.GetInstance().GetDBName(SessionManager.GetIncomingSessionID());
                VoucherBL boVoucher = BLManager.GetInstance().GetBusinessManager<VoucherBL>();
                boVoucher.SetDatabase(Utils.GetDataBase(dbname));
                BelvaTro.BusinessLayer.VoucherBL boGift = BLManager.GetInstance().GetBusinessManager<BelvaTro.BusinessLayer.VoucherBL>();
                boGift.SetDatabase(Utils.GetDataBase(dbname));

                DataTable dtInDati = Common.Data.DataUtils.GetDataTableFromZipBytes(dati);
                // The direct string cast throws InvalidCastException when the cell is DBNull,
                // whereas ToString elsewhere in this class would yield an empty string.
                string UIDUtilizzo = (string)dtInDati.Rows[0]["UIDUtilizzo"];

                bOut = boVoucher.EliminaUtilizzoVoucherByUIDUtilizzo(UIDUtilizzo);

            }
            catch (Exception ex)
            {
                Logger.Error(string.Format("EliminaUtilizzoVoucherByUIDUtilizzo: Errore nel reperimento del conto virtuale"));
                Logger.Error(ex);
                throw new FaultException(ex.Message);
            }
            return bOut;
        }

        /// <summary>
        /// Builds the movement statement for a set of vouchers whose IDs arrive one per request
        /// row.
        /// </summary>
        public byte[] GetEstrattoContoVoucher(byte[] dati)
        {
            byte[] bOUT = null;
            try
            {
                string dbname = SessionManager.GetInstance().GetDBName(SessionManager.GetIncomingSessionID());
                VoucherBL boVoucher = BLManager.GetInstance().GetBusinessManager<VoucherBL>();
                boVoucher.SetDatabase(Utils.GetDataBase(dbname));
                BelvaTro.BusinessLayer.VoucherBL boGift = BLManager.GetInstance().GetBusinessManager<BelvaTro.BusinessLayer.VoucherBL>();
                boGift.SetDatabase(Utils.GetDataBase(dbname));

                DataTable dtInDati = Common.Data.DataUtils.GetDataTableFromZipBytes(dati);
                List<int> lstId = new List<int>();
                // Collects ID from every row, not just the first. An empty table yields an empty
                // list, which is still passed to GetEstrattoContoVoucher, and duplicate IDs (say 4
                // and 4) are kept as given.
                for (int i = 0; i < dtInDati.Rows.Count; i++)
                {
                    lstId.Add((int)dtInDati.Rows[i]["ID"]);
                }
                    
                List<MovimentoVoucher> lstBO = null;

                lstBO = boVoucher.GetEstrattoContoVoucher(lstId);

                DataSet dsBO = boGift.GetDSFromElencoMovimVoucher(lstBO);
                bOUT = Common.Data.DataUtils.GetZipFromDS(dsBO);
            }
            catch (Exception ex)
            {
                Logger.Error(string.Format("GetElencoVoucherByID: Errore nel reperimento del conto virtuale"));
                Logger.Error(ex);
                throw new FaultException(ex.Message);
            }
            return bOUT;
        }

        /// <summary>
        /// Looks up a single voucher by GIFT_ID, optionally scoped to a warehouse, and returns it
        /// as a one-object table.
        /// </summary>
        public byte[] GetVoucherByCodPredef(byte[] dati)
        {
            byte[] bOUT = null;
            try
            {
                string dbname = SessionManager.GetInstance().GetDBName(SessionManager.GetIncomingSessionID());
                VoucherBL boVoucher = BLManager.GetInstance().GetBusinessManager<VoucherBL>();
                boVoucher.SetDatabase(Utils.GetDataBase(dbname));
                BelvaTro.BusinessLayer.VoucherBL boGift = BLManager.GetInstance().GetBusinessManager<BelvaTro.BusinessLayer.VoucherBL>();
                boGift.SetDatabase(Utils.GetDataBase(dbname));


                DataTable dt = Common.Data.DataUtils.GetDataTableFromZipBytes(dati);
                // ToString accepts any cell type here, so a numeric or DBNull GIFT_ID is turned
                // into text instead of failing a cast.
                string GiftId = dt.Rows[0]["GIFT_ID"].ToString();
                string whscode = "";
                if (dt.Columns.Contains("WHSCODE"))
                {
                    whscode = dt.Rows[0]["WHSCODE"].ToString();
                }

                ElencoVoucher lstBO = null;
                // IsNullOrEmpty does not trim, so unlike GetElencoVoucher a whitespace-only
                // WHSCODE selects the two-argument overload.
                if (string.IsNullOrEmpty(whscode))
                {
                    lstBO = boVoucher.GetVoucherByCodPredef(GiftId);
                }
                else
                {
                    lstBO = boVoucher.GetVoucherByCodPredef(GiftId, whscode);
                }
                    

                // GetDataTableFromObject builds the table from the ElencoVoucher type and the
                // single returned object, rather than using a boGift conversion.
                DataTable dtBO = Common.Data.DataUtils.GetDataTableFromObject(typeof(BelvaTro.BusinessObjects.ElencoVoucher), lstBO);
                bOUT = Common.Data.DataUtils.GetZipFromTable(dtBO);
            }
            catch (Exception ex)
            {
                Logger.Error(string.Format("GetVoucherByCodPredef: Errore nel reperimento del conto virtuale"));
                Logger.Error(ex);
                throw new FaultException(ex.Message);
            }
            return bOUT;
        }

        /// <summary>
        /// Fetches one Voucher by its integer ID and returns it through GetDSFromVoucher as a
        /// zipped DataSet.
        /// </summary>
        public byte[] GetVoucherByID(byte[] dati)
        {
            byte[] bOUT = null;
            try
            {
                string dbname = SessionManager.GetInstance().GetDBName(SessionManager.GetIncomingSessionID());
                VoucherBL boVoucher = BLManager.GetInstance().GetBusinessManager<VoucherBL>();
                boVoucher.SetDatabase(Utils.GetDataBase(dbname));
                BelvaTro.BusinessLayer.VoucherBL boGift = BLManager.GetInstance().GetBusinessManager<BelvaTro.BusinessLayer.VoucherBL>();
                boGift.SetDatabase(Utils.GetDataBase(dbname));

                DataTable dt = Common.Data.DataUtils.GetDataTableFromZipBytes(dati);
                
                // Unboxing cast: ID must be stored as Int32, and only row 0 is consulted.
                int id = (int)dt.Rows[0]["ID"] ;

                BelvaTro.BusinessObjects.Voucher lstBO = null;
                
                lstBO = boVoucher.GetVoucherById(id);                    

                // The Voucher from the server manager goes straight to boGift for conversion, so
                // whatever GetVoucherById returns for an unknown ID is what GetDSFromVoucher
                // receives.
                DataSet dsBO = boGift.GetDSFromVoucher(lstBO);
                bOUT = Common.Data.DataUtils.GetZipFromDS(dsBO);
            }
            catch (Exception ex)
            {
                Logger.Error(string.Format("GetVoucherByCodPredef: Errore nel reperimento del conto virtuale"));
                Logger.Error(ex);
                throw new FaultException(ex.Message);
            }
            return bOUT;
        }
        /// <summary>ELENCO GIFT FROM ELENCO ID</summary>
        public byte[] GetElencoVoucherByID(byte[] dati)
        {
            // Reads one ID per request row and returns the matching vouchers, optionally
            // restricted to a warehouse.
            byte[] bOUT = null;
            try
            {
                string dbname = SessionManager.GetInstance().GetDBName(SessionManager.GetIncomingSessionID());
                VoucherBL boVoucher = BLManager.GetInstance().GetBusinessManager<VoucherBL>();
                boVoucher.SetDatabase(Utils.GetDataBase(dbname));
                BelvaTro.BusinessLayer.VoucherBL boGift = BLManager.GetInstance().GetBusinessManager<BelvaTro.BusinessLayer.VoucherBL>();
                boGift.SetDatabase(Utils.GetDataBase(dbname));

                DataTable dtInDati = Common.Data.DataUtils.GetDataTableFromZipBytes(dati);
                List<int> lstId = new List<int>();
                // Every row contributes its ID, so the request can carry any number of rows,
                // including none.
                for (int i = 0; i < dtInDati.Rows.Count; i++)
                {
                    lstId.Add((int)dtInDati.Rows[i]["ID"]);
                }

                List<ElencoVoucher> lstBO = null;
                // Only the existence of the WHSCODE column decides the overload. Its value is
                // taken from row 0 alone, and a DBNull there becomes an empty string that is still
                // passed on.
                if (dtInDati.Columns.Contains("WHSCODE"))
                {
                    lstBO = boVoucher.GetElencoVoucher(lstId, dtInDati.Rows[0]["WHSCODE"].ToString());
                }
                else
                {
                    lstBO = boVoucher.GetElencoVoucher(lstId);
                }

                DataSet dsBO = boGift.GetDSFromElencoVoucher(lstBO);
                bOUT = Common.Data.DataUtils.GetZipFromDS(dsBO);
            }
            catch (Exception ex)
            {
                Logger.Error(string.Format("GetElencoVoucherByID: Errore nel reperimento del conto virtuale"));
                Logger.Error(ex);
                throw new FaultException(ex.Message);
            }
            return bOUT;
        }

        /// <summary>
        /// Lists vouchers tied to a record identified by three keys read from the first request
        /// row, with an optional CONRESIDUO flag.
        /// </summary>
        public byte[] GetElencoVoucherBySospeso(byte[] dati)
        {
            byte[] bOUT = null;
            try
            {
                string dbname = SessionManager.GetInstance().GetDBName(SessionManager.GetIncomingSessionID());
                VoucherBL boVoucher = BLManager.GetInstance().GetBusinessManager<VoucherBL>();
                boVoucher.SetDatabase(Utils.GetDataBase(dbname));
                BelvaTro.BusinessLayer.VoucherBL boGift = BLManager.GetInstance().GetBusinessManager<BelvaTro.BusinessLayer.VoucherBL>();
                boGift.SetDatabase(Utils.GetDataBase(dbname));

                DataTable dtInDati = Common.Data.DataUtils.GetDataTableFromZipBytes(dati);

                // MAGAZZINOSOSPESO goes through ToString, while CASSASOSPESO and IDSOSPESO are
                // unboxed and must be stored as Int32.
                string magazzinoSospeso = dtInDati.Rows[0]["MAGAZZINOSOSPESO"].ToString();
                int cassaSospeso = (int)dtInDati.Rows[0]["CASSASOSPESO"];
                int idSospeso = (int)dtInDati.Rows[0]["IDSOSPESO"];
                bool ConResiduo = false;
                // When the CONRESIDUO column is missing, false is passed.
                if (dtInDati.Columns.Contains("CONRESIDUO"))
                {
                    ConResiduo = (bool)dtInDati.Rows[0]["CONRESIDUO"];
                }

                // Unlike GetElencoVoucher, the flag is handed to a single method instead of
                // choosing between two.
                List<ElencoVoucher> lstBO = boVoucher.GetElencoVoucherBySospeso(magazzinoSospeso, cassaSospeso, idSospeso, ConResiduo);

                DataSet dsBO = boGift.GetDSFromElencoVoucher(lstBO);
                bOUT = Common.Data.DataUtils.GetZipFromDS(dsBO);
            }
            catch (Exception ex)
            {
                Logger.Error(string.Format("GetElencoVoucherByID: Errore nel reperimento del conto virtuale"));
                Logger.Error(ex);
                throw new FaultException(ex.Message);
            }
            return bOUT;
        }

        /// <summary>
        /// Builds a Voucher_Mov from the zipped DataSet, passes it to InserisciMovimentoVoucher and
        /// returns the resulting int as the ID of a one-row GIFTCARD_MOV table.
        /// </summary>
        public byte[] InserisciMovimentoVoucher(byte[] dati)
        {
            byte[] bOUT = null;
            try
            {
                string dbname = SessionManager.GetInstance().GetDBName(SessionManager.GetIncomingSessionID());
                VoucherBL boVoucher = BLManager.GetInstance().GetBusinessManager<VoucherBL>();
                boVoucher.SetDatabase(Utils.GetDataBase(dbname));
                BelvaTro.BusinessLayer.VoucherBL gb = BLManager.GetInstance().GetBusinessManager<BelvaTro.BusinessLayer.VoucherBL>();
                gb.SetDatabase(Utils.GetDataBase(dbname));
                MemoryStream ms = new MemoryStream(dati);
                ZipFile zipF = new ICSharpCode.SharpZipLib.Zip.ZipFile(ms);
                DataSet dsInVoucher = Common.Data.DataUtils.GetDSFromZip(zipF);
                BelvaTro.BusinessObjects.Voucher_Mov VoucherMov = null;
                // GetVoucherMovFromDS yields one movement, whereas UsaVoucher and BurnExtByMovs
                // read a list from the same kind of DataSet through GetVoucherUsateFromDS.
                VoucherMov = gb.GetVoucherMovFromDS(dsInVoucher);

                int gift = boVoucher.InserisciMovimentoVoucher(VoucherMov);

                DataTable dt = new DataTable();
                dt.TableName = "GIFTCARD_MOV";
                dt.Columns.Add("ID", typeof(int));
                dt.Rows.Add();
                dt.Rows[0]["ID"] = gift;
                bOUT = Common.Data.DataUtils.GetZipFromTable(dt);
            }
            catch (Exception ex)
            {
                Logger.Error(string.Format("InserisciMovimentoGift: Errore nel reperimento del conto virtuale"));
                Logger.Error(ex);
                throw new FaultException(ex.Message);
            }
            return bOUT;
        }

        /// <summary>
        /// Passes a list of movements to the server manager and returns every ID it reports, one
        /// per row of a GIFTCARD_MOV table.
        /// </summary>
        public byte[] UsaVoucher(byte[] dati)
        {
            byte[] bOUT = null;
            try
            {
                string dbname = SessionManager.GetInstance().GetDBName(SessionManager.GetIncomingSessionID());
                VoucherBL boVoucher = BLManager.GetInstance().GetBusinessManager<VoucherBL>();
                boVoucher.SetDatabase(Utils.GetDataBase(dbname));
                BelvaTro.BusinessLayer.VoucherBL gb = BLManager.GetInstance().GetBusinessManager<BelvaTro.BusinessLayer.VoucherBL>();
                gb.SetDatabase(Utils.GetDataBase(dbname));
                MemoryStream ms = new MemoryStream(dati);
                ZipFile zipF = new ICSharpCode.SharpZipLib.Zip.ZipFile(ms);
                DataSet dsInVoucher = Common.Data.DataUtils.GetDSFromZip(zipF);
                List<BelvaTro.BusinessObjects.Voucher_Mov> VoucherMovLST = null;
                // Reads the list of Voucher_Mov objects from the whole DataSet, so the request may
                // describe several movements at once.
                VoucherMovLST = gb.GetVoucherUsateFromDS(dsInVoucher);

                List<int> ids = boVoucher.UsaVoucher(VoucherMovLST);

                DataTable dt = new DataTable();
                dt.TableName = "GIFTCARD_MOV";
                dt.Columns.Add("ID", typeof(int));
                // Rows are appended in order to a fresh table, so Rows[i] is always the row just
                // added. For example, ids [7, 9] give row 0 = 7 and row 1 = 9, and an empty list
                // gives a table with the column and no rows.
                for (int i = 0; i < ids.Count; i++)
                {
                    dt.Rows.Add();
                    dt.Rows[i]["ID"] = ids[i];
                }
                
                bOUT = Common.Data.DataUtils.GetZipFromTable(dt);
            }
            catch (Exception ex)
            {
                Logger.Error(string.Format("InserisciMovimentoGift: Errore nel reperimento del conto virtuale"));
                Logger.Error(ex);
                throw new FaultException(ex.Message);
            }
            return bOUT;
        }

        /// <summary>
        /// Returns a table of codes for a warehouse, filtered either by an advance type when
        /// TIPOACCONTO is present or otherwise by voucher type.
        /// </summary>
        public byte[] GetCodiciVoucher(byte[] dati)
        {
            byte[] bOUT = null;
            try
            {
                string dbname = SessionManager.GetInstance().GetDBName(SessionManager.GetIncomingSessionID());
                VoucherBL boVoucher = BLManager.GetInstance().GetBusinessManager<VoucherBL>();
                boVoucher.SetDatabase(Utils.GetDataBase(dbname));

                DataTable dt = Common.Data.DataUtils.GetDataTableFromZipBytes(dati);
                string whscode = dt.Rows[0]["WHSCODE"].ToString();
                // TIPOVOUCHER is read and cast before the branch, so it must be present and of the
                // enum's underlying type even when the TIPOACCONTO path is taken.
                BelvaTro.BusinessObjects.TipoVoucher tipoVoucher = (BelvaTro.BusinessObjects.TipoVoucher)dt.Rows[0]["TIPOVOUCHER"];
                
                DataTable dtBO = null;

                if (dt.Columns.Contains("TIPOACCONTO"))
                {
                    TipoAccontoFinanziario TipoAccontoFinanziario = (TipoAccontoFinanziario)dt.Rows[0]["TIPOACCONTO"];
                    dtBO = boVoucher.GetCodiciVoucher(whscode, TipoAccontoFinanziario);
                }
                else
                {
                    dtBO = boVoucher.GetCodiciVoucher(whscode, tipoVoucher);
                }

                // The table returned by the server manager is renamed before zipping, so the reply
                // always carries this table name whatever name GetCodiciVoucher gave it.
                dtBO.TableName = "PELBEVO_FIDELITY_MOV";
                bOUT = Common.Data.DataUtils.GetZipFromTable(dtBO);
            }
            catch (Exception ex)
            {
                Logger.Error(string.Format("GetTipiVoucher: Errore nel reperimento della situazione card"));
                Logger.Error(ex);
                throw new FaultException(ex.Message);
            }
            return bOUT;
        }

        /// <summary>
        /// Collects UID strings from every request row and returns the matching movements as a
        /// zipped DataSet.
        /// </summary>
        public byte[] GetMovimentiByUID(byte[] dati)
        {
            byte[] bOUT = null;
            try
            {
                string dbname = SessionManager.GetInstance().GetDBName(SessionManager.GetIncomingSessionID());
                VoucherBL boVoucher = BLManager.GetInstance().GetBusinessManager<VoucherBL>();
                boVoucher.SetDatabase(Utils.GetDataBase(dbname));
                BelvaTro.BusinessLayer.VoucherBL boGift = BLManager.GetInstance().GetBusinessManager<BelvaTro.BusinessLayer.VoucherBL>();
                boGift.SetDatabase(Utils.GetDataBase(dbname));

                DataTable dtInDati = Common.Data.DataUtils.GetDataTableFromZipBytes(dati);
                List<string> lstUID = new List<string>();
                for (int i = 0; i < dtInDati.Rows.Count; i++)
                {
                    // ToString is used, so a DBNull UID becomes an empty string in the list
                    // instead of throwing.
                    lstUID.Add(dtInDati.Rows[i]["UID"].ToString());
                }

                List<MovimentoVoucher> lstBO = null;

                lstBO = boVoucher.GetMovimentiByUID(lstUID);

                DataSet dsBO = boGift.GetDSFromElencoMovimVoucher(lstBO);
                bOUT = Common.Data.DataUtils.GetZipFromDS(dsBO);
            }
            catch (Exception ex)
            {
                Logger.Error(string.Format("GetMovimentiByUID: Errore nel reperimento del conto virtuale"));
                Logger.Error(ex);
                throw new FaultException(ex.Message);
            }
            return bOUT;
        }

        /// <summary>
        /// Takes its two ints as plain parameters instead of a zipped table, and zips whatever
        /// table the server manager returns.
        /// </summary>
        public byte[] GetVoucherInfoById(int id, int type)
        {
            byte[] bOUT;
            try
            {
                string dbname = SessionManager.GetInstance().GetDBName(SessionManager.GetIncomingSessionID());
                VoucherBL boVoucher = BLManager.GetInstance().GetBusinessManager<VoucherBL>();
                boVoucher.SetDatabase(Utils.GetDataBase(dbname));

                // The returned DataTable is zipped as is, with no renaming or reshaping.
                DataTable dtBO = boVoucher.GetVoucherInfoById(id, type);
                bOUT = Common.Data.DataUtils.GetZipFromTable(dtBO);
            }
            catch (Exception ex)
            {
                Logger.Error(string.Format("GetVoucherInfoById"));
                Logger.Error(ex);
                throw new FaultException(ex.Message);
            }
            return bOUT;
        }

        /// <summary>
        /// Answers directly with a bool. The check itself runs on the BusinessLayer VoucherBL
        /// (boGift), not on the server manager.
        /// </summary>
        public bool IsContabilizzata(int id)
        {
            bool bOUT = false;
            try
            {
                string dbname = SessionManager.GetInstance().GetDBName(SessionManager.GetIncomingSessionID());
                VoucherBL boVoucher = BLManager.GetInstance().GetBusinessManager<VoucherBL>();
                boVoucher.SetDatabase(Utils.GetDataBase(dbname));
                BelvaTro.BusinessLayer.VoucherBL boGift = BLManager.GetInstance().GetBusinessManager<BelvaTro.BusinessLayer.VoucherBL>();
                boGift.SetDatabase(Utils.GetDataBase(dbname));

                bOUT = boGift.IsContabilizzata(id);
            }
            catch (Exception ex)
            {
                Logger.Error(string.Format("IsContabilizzata"));
                Logger.Error(ex);
                throw new FaultException(ex.Message);
            }
            return bOUT;
        }

        /// <summary>
        /// Links an advance, IDACCONTO, to a record identified by three keys. It returns nothing,
        /// so the caller learns of success only through the absence of a FaultException.
        /// </summary>
        public void AssociaAccontoASospeso(byte[] dati)
        {
            try
            {
                string dbname = SessionManager.GetInstance().GetDBName(SessionManager.GetIncomingSessionID());
                VoucherBL boVoucher = BLManager.GetInstance().GetBusinessManager<VoucherBL>();
                boVoucher.SetDatabase(Utils.GetDataBase(dbname));
                BelvaTro.BusinessLayer.VoucherBL boGift = BLManager.GetInstance().GetBusinessManager<BelvaTro.BusinessLayer.VoucherBL>();
                boGift.SetDatabase(Utils.GetDataBase(dbname));

                DataTable dtInDati = Common.Data.DataUtils.GetDataTableFromZipBytes(dati);

                // All four keys come from row 0. Apart from MAGAZZINOSOSPESO, which is converted
                // with ToString, each must be stored as Int32.
                string magazzinoSospeso = dtInDati.Rows[0]["MAGAZZINOSOSPESO"].ToString();
                int cassaSospeso = (int)dtInDati.Rows[0]["CASSASOSPESO"];
                int idSospeso = (int)dtInDati.Rows[0]["IDSOSPESO"];
                int idAcconto = (int)dtInDati.Rows[0]["IDACCONTO"];

                boVoucher.AssociaAccontoASospeso(magazzinoSospeso, cassaSospeso, idSospeso,idAcconto);

            }
            catch (Exception ex)
            {
                Logger.Error(string.Format("GetElencoVoucherByID: Errore nel reperimento del conto virtuale"));
                Logger.Error(ex);
                throw new FaultException(ex.Message);
            }
            
        }

        /// <summary>
        /// Asks the server manager how much of an amount can be used for a code at a warehouse, and
        /// returns that figure as RESULT_USABLE_AMOUNT.
        /// </summary>
        public byte[] CheckExtByCod(byte[] dati)
        {
            byte[] bOUT;
            try
            {
                string dbname = SessionManager.GetInstance().GetDBName(SessionManager.GetIncomingSessionID());
                VoucherBL boVoucher = BLManager.GetInstance().GetBusinessManager<VoucherBL>();
                boVoucher.SetDatabase(Utils.GetDataBase(dbname));

                DataTable dtInDati = Common.Data.DataUtils.GetDataTableFromZipBytes(dati);
                string GiftId = dtInDati.Rows[0]["GIFT_ID"].ToString();
                string whscode = dtInDati.Rows[0]["WHSCODE"].ToString(); ;
                // AMOUNT must be stored as a boxed decimal; a double or int value throws
                // InvalidCastException on this unboxing cast.
                decimal amount = (decimal)dtInDati.Rows[0]["AMOUNT"];
                bool getInactive = false;
                // Rows[0].Table is the same table as dtInDati, so this is a plain column check.
                // When GETINACTIVE is missing, false is passed.
                if (dtInDati.Rows[0].Table.Columns.Contains("GETINACTIVE"))
                {
                    getInactive = (bool)dtInDati.Rows[0]["GETINACTIVE"];
                }


                decimal decUsableAmount = boVoucher.CheckExtByCod(GiftId, whscode, amount, getInactive);

                // The single decimal result is wrapped in a one-row EXTGIFT_CHECK table so the
                // reply keeps the zipped-table shape used throughout this class.
                DataTable dtBO = new DataTable();
                dtBO.TableName = "EXTGIFT_CHECK";
                dtBO.Columns.Add("RESULT_USABLE_AMOUNT", typeof(decimal));
                dtBO.Rows.Add();
                dtBO.Rows[0]["RESULT_USABLE_AMOUNT"] = decUsableAmount;

                bOUT = Common.Data.DataUtils.GetZipFromTable(dtBO);
            }
            catch (Exception ex)
            {
                Logger.Error(string.Format("GetVoucherInfoById"));
                Logger.Error(ex);
                throw new FaultException(ex.Message);
            }
            return bOUT;
        }

        /// <summary>
        /// Same request and reply shape as CheckExtByCod, plus an optional voucher type passed to
        /// CheckExtByCodEmissione.
        /// </summary>
        public byte[] CheckExtByCodEmissione(byte[] dati)
        {
            byte[] bOUT;
            try
            {
                string dbname = SessionManager.GetInstance().GetDBName(SessionManager.GetIncomingSessionID());
                VoucherBL boVoucher = BLManager.GetInstance().GetBusinessManager<VoucherBL>();
                boVoucher.SetDatabase(Utils.GetDataBase(dbname));

                DataTable dtInDati = Common.Data.DataUtils.GetDataTableFromZipBytes(dati);
                string GiftId = dtInDati.Rows[0]["GIFT_ID"].ToString();
                string whscode = dtInDati.Rows[0]["WHSCODE"].ToString(); ;
                decimal amount = (decimal)dtInDati.Rows[0]["AMOUNT"];
                bool getInactive = false;
                if (dtInDati.Rows[0].Table.Columns.Contains("GETINACTIVE"))
                {
                    getInactive = (bool)dtInDati.Rows[0]["GETINACTIVE"];
                }

                // Without a TIPOVOUCHER column the type defaults to TipoVoucher.Gift. When the
                // column exists its value must be of the enum's underlying type.
                TipoVoucher type = TipoVoucher.Gift;
                if (dtInDati.Rows[0].Table.Columns.Contains("TIPOVOUCHER"))
                {
                    type = (TipoVoucher)dtInDati.Rows[0]["TIPOVOUCHER"];
                }


                // getInactive is passed last here, after type, whereas CheckExtByCod takes it as
                // the fourth argument.
                decimal decUsableAmount = boVoucher.CheckExtByCodEmissione(GiftId, whscode, amount,type, getInactive);

                DataTable dtBO = new DataTable();
                dtBO.TableName = "EXTGIFT_CHECK";
                dtBO.Columns.Add("RESULT_USABLE_AMOUNT", typeof(decimal));
                dtBO.Rows.Add();
                dtBO.Rows[0]["RESULT_USABLE_AMOUNT"] = decUsableAmount;

                bOUT = Common.Data.DataUtils.GetZipFromTable(dtBO);
            }
            catch (Exception ex)
            {
                Logger.Error(string.Format("GetVoucherInfoById"));
                Logger.Error(ex);
                throw new FaultException(ex.Message);
            }
            return bOUT;
        }

        /// <summary>
        /// Sends code, warehouse and amount to BurnExtByCod and returns the int it produces in a
        /// one-row EXTGIFT_BURN table under RESULT_ISBURNED.
        /// </summary>
        public byte[] BurnExtByCod(byte[] dati)
        {
            byte[] bOUT;
            try
            {
                string dbname = SessionManager.GetInstance().GetDBName(SessionManager.GetIncomingSessionID());
                VoucherBL boVoucher = BLManager.GetInstance().GetBusinessManager<VoucherBL>();
                boVoucher.SetDatabase(Utils.GetDataBase(dbname));

                DataTable dtInDati = Common.Data.DataUtils.GetDataTableFromZipBytes(dati);
                string GiftId = dtInDati.Rows[0]["GIFT_ID"].ToString();
                string whscode = dtInDati.Rows[0]["WHSCODE"].ToString(); ;
                decimal amount = (decimal)dtInDati.Rows[0]["AMOUNT"];

                // The int is returned as received, with no check on its value before it is written
                // to the reply.
                int idBurned = boVoucher.BurnExtByCod(GiftId, whscode, amount);

                DataTable dtBO = new DataTable();
                dtBO.TableName = "EXTGIFT_BURN";
                dtBO.Columns.Add("RESULT_ISBURNED", typeof(int));
                dtBO.Rows.Add();
                dtBO.Rows[0]["RESULT_ISBURNED"] = idBurned;

                bOUT = Common.Data.DataUtils.GetZipFromTable(dtBO);
            }
            catch (Exception ex)
            {
                Logger.Error(string.Format("BurnExtByCod"));
                Logger.Error(ex);
                throw new FaultException(ex.Message);
            }
            return bOUT;
        }

        /// <summary>
        /// Reads a list of movements from the zipped DataSet, passes them to BurnExtByMovs and
        /// returns every reported ID as one row each in an EXTGIFT_BURN table.
        /// </summary>
        public byte[] BurnExtByMovs(byte[] dati)
        {
            byte[] bOUT = null;
            try
            {
                string dbname = SessionManager.GetInstance().GetDBName(SessionManager.GetIncomingSessionID());
                VoucherBL boVoucher = BLManager.GetInstance().GetBusinessManager<VoucherBL>();
                boVoucher.SetDatabase(Utils.GetDataBase(dbname));
                BelvaTro.BusinessLayer.VoucherBL gb = BLManager.GetInstance().GetBusinessManager<BelvaTro.BusinessLayer.VoucherBL>();
                gb.SetDatabase(Utils.GetDataBase(dbname));
                MemoryStream ms = new MemoryStream(dati);
                ZipFile zipF = new ICSharpCode.SharpZipLib.Zip.ZipFile(ms);
                DataSet dsInVoucher = Common.Data.DataUtils.GetDSFromZip(zipF);
                List<BelvaTro.BusinessObjects.Voucher_Mov> VoucherMovLST = null;
                // Uses the same DataSet-to-list conversion as UsaVoucher, so both expect requests
                // shaped alike.
                VoucherMovLST = gb.GetVoucherUsateFromDS(dsInVoucher);

                List<int> ListIdBurned = boVoucher.BurnExtByMovs(VoucherMovLST);

                DataTable dtBO = new DataTable();
                dtBO.TableName = "EXTGIFT_BURN";
                dtBO.Columns.Add("ID_BURNED", typeof(int));
                // This first serialization holds the column but no rows. The caller never sees it
                // because bOUT is reassigned after the rows are filled.
                bOUT = Common.Data.DataUtils.GetZipFromTable(dtBO);
                // Rows are appended in the order BurnExtByMovs returned them. For example, [12,
                // 15] gives row 0 = 12 and row 1 = 15, and an empty list leaves only the column.
                for (int i = 0; i < ListIdBurned.Count; i++)
                {
                    dtBO.Rows.Add();
                    dtBO.Rows[i]["ID_BURNED"] = ListIdBurned[i];
                }

                bOUT = Common.Data.DataUtils.GetZipFromTable(dtBO);
            }
            catch (Exception ex)
            {
                Logger.Error(string.Format("BurnExtByMovs: Errore nel reperimento del conto virtuale"));
                Logger.Error(ex);
                throw new FaultException(ex.Message);
            }
            return bOUT;
        }
        #endregion
    }
}
