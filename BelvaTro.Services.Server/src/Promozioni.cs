/*
 * Looks up promotion vouchers in the database bound to the caller's session. Both methods take
 * their input as zipped DataTable bytes and read only the first row. They then call PromozioniBL
 * and turn the result into a DataTable. That table is zipped and returned to the client. Unlike
 * the plugin service, a failure reaches the client as a FaultException carrying the original
 * exception message.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.ServiceModel;
using BelvaTro.BusinessLayer.Server;
using BelvaTro.BusinessObjects;
using BelvaTro.Common.Business;
using BelvaTro.Common.Data;
using BelvaTro.Common.Logging;
using BelvaTro.Server;

namespace BelvaTro.Services.Server
{
    public class Promozioni : IPromozioni
    {
        public byte[] GetBuonoByBarcode(byte[] dati)
        {
            byte[] ret = null;

            try
            {
                string dataBaseName = SessionManager.GetInstance().GetDBName(SessionManager.GetIncomingSessionID());

                PromozioniBL BL = BLManager.GetInstance().GetBusinessManager<PromozioniBL>();
                BL.SetDatabase(Utils.GetDataBase(dataBaseName));

                DataTable dtDati = DataUtils.GetDataTableFromZipBytes(dati);
                // Only the first row's BarCode is read; an empty input table throws here, and the
                // client gets that error as a fault.
                string codiceInput = dtDati.Rows[0]["BarCode"].ToString();
                BuonoPromozione buono = BL.GetBuonoByBarcode(codiceInput);
                // Turns the single voucher into a table shaped by the BuonoPromozione type.
                DataTable dt = DataUtils.GetDataTableFromObject(typeof(BuonoPromozione), buono);

                ret = DataUtils.GetZipFromTable(dt);
            }
            catch (Exception ex)
            {
                Logger.Error("Errore durante la richiesta del buono promo ");
                Logger.Error(ex);
                // The client receives the underlying exception's own message, not a fixed one.
                throw new FaultException(ex.Message);
            }
            return ret;
        }

        public byte[] GetBuoniUtilizzabiliByID(byte[] dati)
        {
            byte[] ret = null;

            try
            {
                string dataBaseName = SessionManager.GetInstance().GetDBName(SessionManager.GetIncomingSessionID());

                PromozioniBL BL = BLManager.GetInstance().GetBusinessManager<PromozioniBL>();
                BL.SetDatabase(Utils.GetDataBase(dataBaseName));

                DataTable dtDati = DataUtils.GetDataTableFromZipBytes(dati);
                // The direct cast needs ID_T to hold a boxed int; a long, a string or DBNull
                // throws InvalidCastException, which becomes a fault.
                int nId = (int)(dtDati.Rows[0]["ID_T"]);
                List<BuonoPromozioneDetail> buoni = BL.GetBuoniUtilizzabiliByID(nId);
                DataTable dt = DataUtils.GetDataTableFromObjects(buoni);
                // The list table is named BUONI_PROMO before it is zipped.
                dt.TableName = "BUONI_PROMO";
                ret = DataUtils.GetZipFromTable(dt);
            }
            catch (Exception ex)
            {
                Logger.Error("Errore durante la richiesta dei buoni promo ");
                Logger.Error(ex);
                throw new FaultException(ex.Message);
            }
            return ret;
        }
    }
}
