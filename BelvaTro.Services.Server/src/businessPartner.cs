/*
 * Serves business-partner, discount-card and credit queries, each following the same path. The
 * database name is taken from the incoming session ID, and a business-layer manager is fetched
 * from BLManager. The manager is pointed at that database with SetDatabase, which must happen
 * before the query. Then the BL method is called. Tabular results go back as zipped DataTables
 * through DataUtils.GetZipFromTable. Inputs that arrive as zipped bytes are unpacked with
 * GetDataTableFromZipBytes and either mapped to a Card object or read from the first row. Every
 * failure is logged and rethrown as a FaultException carrying the exception message. On error no
 * default value is ever returned.
 */
using System;
using System.Data;
using BelvaTro.BusinessLayer;
using BelvaTro.BusinessLayer.Server;
using BelvaTro.Common.Business;
using BelvaTro.Common.Data;
using BelvaTro.Common.Logging;
using BelvaTro.Server;
using BelvaTro.BusinessObjects;
using SAPbobsCOM;
using System.ServiceModel;

namespace BelvaTro.Services.Server
{
    public class BusinessPartner : IBusinessPartner
    {

        /// <summary>
        /// Only 'B' selects billing addresses; every other character, including 'S' and lowercase
        /// 'b', falls through to ship-to. For example, 'b' returns shipping addresses.
        /// </summary>
        public byte[] GetIndirizzi(string cardCode, char addressType)
        {
            byte[] dati = null;
            try
            {
                String dbName = SessionManager.GetInstance().GetDBName(SessionManager.GetIncomingSessionID());
                // The SOAID is read from the session, but the address query does not use it.
                int remoteClientSOAID = SessionManager.GetInstance().GetSOAID(SessionManager.GetIncomingSessionID());
                BusinessPartnerBL blManager = BLManager.GetInstance().GetBusinessManager<BusinessPartnerBL>();
                blManager.SetDatabase(BelvaTro.Server.Utils.GetDataBase(dbName));
                BoAddressType baseAddressType = (addressType == 'B') ? BoAddressType.bo_BillTo : BoAddressType.bo_ShipTo;
                // The BL result is zipped as-is, with no mapping step.
                dati = DataUtils.GetZipFromTable(blManager.GetIndirizzi(cardCode, baseAddressType));
            }
            catch (System.Exception ex)
            {
                Logger.Error("Errore nel reperimento degli indirizzi per il BP: " + cardCode);
                Logger.Error(ex);
                throw new FaultException("Errore nel reperimento degli indirizzi per il BP: " + cardCode+ " " + ex.Message);
            }
            return dati;
        }

        /// <summary>
        /// Same session-to-database path as GetIndirizzi, but fetches the business partner record
        /// by card code.
        /// </summary>
        public byte[] GetBP(string cardCode)
        {
            byte[] dati = null;
            try
            {
                String dbName = SessionManager.GetInstance().GetDBName(SessionManager.GetIncomingSessionID());
                int remoteClientSOAID = SessionManager.GetInstance().GetSOAID(SessionManager.GetIncomingSessionID());
                BusinessPartnerBL blManager = BLManager.GetInstance().GetBusinessManager<BusinessPartnerBL>();
                blManager.SetDatabase(BelvaTro.Server.Utils.GetDataBase(dbName));
                dati = DataUtils.GetZipFromTable(blManager.GetBP(cardCode));
            }
            catch (System.Exception ex)
            {
                Logger.Error("Errore nel reperimento dei dati per il BP: " + cardCode);
                Logger.Error(ex);
                throw new FaultException("Errore nel reperimento dei dati per il BP: " + cardCode + " " + ex.Message);
            }
            return dati;
        }

        /// <summary>
        /// The -1 starting value is replaced by the BL result on success. On error the method
        /// throws, so -1 is never returned.
        /// </summary>
        public decimal GetFidoCard(long dati)
        {
            decimal result = -1;
            try
            {
                String dbName = SessionManager.GetInstance().GetDBName(SessionManager.GetIncomingSessionID());
                BusinessPartnerBL blManager = BLManager.GetInstance().GetBusinessManager<BusinessPartnerBL>();
                blManager.SetDatabase(BelvaTro.Server.Utils.GetDataBase(dbName));
                result = blManager.GetFidoCard(dati);
            }
            catch (Exception ex)
            {
                Logger.Error("GetFidoCard: Errore nel reperimento del fido card");
                Logger.Error(ex);
                throw new FaultException(ex.Message);
            }
            return result;
        }

        /// <summary>
        /// Same structure as GetFidoCard, returning the discount the BL reports as reached for the
        /// given card number.
        /// </summary>
        public decimal GetScontoRaggiuntoCard(long dati)
        {
            decimal result = -1;
            try
            {
                String dbName = SessionManager.GetInstance().GetDBName(SessionManager.GetIncomingSessionID());
                BusinessPartnerBL blManager = BLManager.GetInstance().GetBusinessManager<BusinessPartnerBL>();
                blManager.SetDatabase(BelvaTro.Server.Utils.GetDataBase(dbName));
                result = blManager.GetScontoRaggiuntoCard(dati);
            }
            catch (Exception ex)
            {
                Logger.Error("GetScontoRaggiuntoCard: Errore nel reperimento dello sconto raggiunto fidelity");
                Logger.Error(ex);
                throw new FaultException(ex.Message);
            }
            return result;
        }

        /// <summary>
        /// The BL returns an object, not a table. GetDataTableFromObject lays it out using the
        /// TesseraSconto type so it can be zipped like the other results.
        /// </summary>
        public byte[] GetTesseraSconto(long dati)
        {
            byte[] result = null;
            try
            {
                String dbName = SessionManager.GetInstance().GetDBName(SessionManager.GetIncomingSessionID());
                BusinessPartnerBL blManager = BLManager.GetInstance().GetBusinessManager<BusinessPartnerBL>();
                blManager.SetDatabase(BelvaTro.Server.Utils.GetDataBase(dbName));

                DataTable dt = DataUtils.GetDataTableFromObject(typeof(TesseraSconto), blManager.GetTesseraSconto(dati));
                result = DataUtils.GetZipFromTable(dt);
            }
            catch (Exception ex)
            {
                Logger.Error("GetTesseraSconto: Errore nel reperimento della tessera sconto associata a " + dati.ToString());
                Logger.Error(ex);
                throw new FaultException(ex.Message);
            }
            return result;
        }

        /// <summary>
        /// Uses TessereBL rather than BusinessPartnerBL, and looks the card up by barcode string
        /// instead of a numeric ID.
        /// </summary>
        public byte[] GetTesseraScontoByBarcode(string dati)
        {
            byte[] result = null;
            try
            {
                String dbName = SessionManager.GetInstance().GetDBName(SessionManager.GetIncomingSessionID());
                TessereBL blManager = BLManager.GetInstance().GetBusinessManager<TessereBL>();
                blManager.SetDatabase(BelvaTro.Server.Utils.GetDataBase(dbName));

                DataTable dt = DataUtils.GetDataTableFromObject(typeof(TesseraSconto), blManager.GetTesseraScontoByBarcode(dati));
                result = DataUtils.GetZipFromTable(dt);
            }
            catch (Exception ex)
            {
                Logger.Error("GetTesseraScontoByBarcode: Errore nel reperimento della tessera sconto " + dati.ToString());
                Logger.Error(ex);
                throw new FaultException(ex.Message);
            }
            return result;
        }

        public bool IsTesseraValida(string dati)
        {
            bool result = false;
            try
            {
                String dbName = SessionManager.GetInstance().GetDBName(SessionManager.GetIncomingSessionID());
                TessereBL blManager = BLManager.GetInstance().GetBusinessManager<TessereBL>();
                blManager.SetDatabase(BelvaTro.Server.Utils.GetDataBase(dbName));
                // The second argument is fixed to true for every call through this service.
                result = blManager.IsTesseraValida(dati, true);
            }
            catch (Exception ex)
            {
                Logger.Error("IsTesseraValida: Errore nel reperimento della tessera sconto " + dati.ToString());
                Logger.Error(ex);
                throw new FaultException(ex.Message);
            }
            return result;
        }

        /// <summary>
        /// Links the barcode to the numeric card and returns the BL's boolean outcome. The log line
        /// calls BarCode.ToString(), so a null barcode throws a NullReferenceException inside the
        /// catch.
        /// </summary>
        public bool AssociaTessera(string BarCode, long NumCard)
        {
            bool result = false;
            try
            {
                String dbName = SessionManager.GetInstance().GetDBName(SessionManager.GetIncomingSessionID());
                TessereBL blManager = BLManager.GetInstance().GetBusinessManager<TessereBL>();
                blManager.SetDatabase(BelvaTro.Server.Utils.GetDataBase(dbName));
                result = blManager.AssociaTessera(BarCode, NumCard); 
            }
            catch (Exception ex)
            {
                Logger.Error("AssociaTessera: Errore nell'associazione della tessera sconto " + BarCode.ToString() + " al cliente " + NumCard.ToString());
                Logger.Error(ex);
                throw new FaultException(ex.Message);
            }
            return result;
        }

        /// <summary>
        /// Returns the BL's string answer for the card. The "Y" starting value is always
        /// overwritten or bypassed by the throw.
        /// </summary>
        public string GetFidoStandard(long dati)
        {
            string result = "Y";
            try
            {
                String dbName = SessionManager.GetInstance().GetDBName(SessionManager.GetIncomingSessionID());
                BusinessPartnerBL blManager = BLManager.GetInstance().GetBusinessManager<BusinessPartnerBL>();
                blManager.SetDatabase(BelvaTro.Server.Utils.GetDataBase(dbName));
                result = blManager.GetFidoStandard(dati);
            }
            catch (Exception ex)
            {
                Logger.Error("GetFidoStandard: Errore nel reperimento del fido card");
                Logger.Error(ex);
                throw new FaultException(ex.Message);
            }
            return result;
        }

        /// <summary>
        /// The client sends a zipped one-table payload. GetObjectFormDataTable rebuilds a Card from
        /// it, and the cashier code and name are passed along with it to the update.
        /// </summary>
        public bool AggiornaFido(byte[] dati, string CassCode, string CassName)
        {
            bool result = false;
            try
            {
                String dbName = SessionManager.GetInstance().GetDBName(SessionManager.GetIncomingSessionID());
                BusinessPartnerBL blManager = BLManager.GetInstance().GetBusinessManager<BusinessPartnerBL>();
                blManager.SetDatabase(BelvaTro.Server.Utils.GetDataBase(dbName));

                DataTable dt = DataUtils.GetDataTableFromZipBytes(dati);
                Card c = (Card)DataUtils.GetObjectFormDataTable(typeof(Card), dt);
                result = blManager.AggiornaFido(c,CassCode,CassName);
            }
            catch (Exception ex)
            {
                Logger.Error("AggiornaFido: Errore nell'aggiornamento del fido card");
                Logger.Error(ex);
                throw new FaultException(ex.Message);
            }
            return result;
        }

        /// <summary>
        /// Takes the same zipped Card payload as AggiornaFido and returns the card's credit history
        /// as a zipped table.
        /// </summary>
        public byte[] GetStoricoFidi(byte[] dati)
        {
            byte[] card = null;
            try
            {
                String dbName = SessionManager.GetInstance().GetDBName(SessionManager.GetIncomingSessionID());
                BusinessPartnerBL blManager = BLManager.GetInstance().GetBusinessManager<BusinessPartnerBL>();
                blManager.SetDatabase(BelvaTro.Server.Utils.GetDataBase(dbName));

                DataTable dt = DataUtils.GetDataTableFromZipBytes(dati);
                Card c = (Card)DataUtils.GetObjectFormDataTable(typeof(Card), dt);
                DataTable result = blManager.GetStoricoFidi(c);
                // The table name is set before zipping so the packed table carries this name.
                result.TableName = "PELBEVO_CARD_FIDOSTORICO";
                card = DataUtils.GetZipFromTable(result);
            }
            catch (Exception ex)
            {
                Logger.Error("GetSituazioneCard: Errore nel reperimento della situazione card");
                Logger.Error(ex);
                throw new FaultException(ex.Message);
            }
            return card;
        }

        /// <summary>
        /// Expects a zipped table whose first row has a string CardCode column. An empty table, a
        /// missing column or a DBNull value throws and comes back as a fault.
        /// </summary>
        public byte[] IsBpValid(byte[] dati)
        {
            byte[] result = null;
            try
            {
                String dbName = SessionManager.GetInstance().GetDBName(SessionManager.GetIncomingSessionID());
                BusinessPartnerBL blManager = BLManager.GetInstance().GetBusinessManager<BusinessPartnerBL>();
                blManager.SetDatabase(BelvaTro.Server.Utils.GetDataBase(dbName));

                DataTable dt = DataUtils.GetDataTableFromZipBytes(dati);
                string CardCode = (string)dt.Rows[0]["CardCode"];
                Boolean isValid = blManager.IsBpValid(CardCode);
                // The answer is wrapped in a one-row table named TABLE with a single ISVALID
                // column, so a boolean travels in the same zipped format as the other results.
                DataTable dtRes = new DataTable();
                dtRes.TableName = "TABLE";
                dtRes.Columns.Add("ISVALID", typeof(Boolean));
                dtRes.Rows.Add();
                dtRes.Rows[0]["ISVALID"] = isValid;

                result = DataUtils.GetZipFromTable(dtRes);
            }
            catch (Exception ex)
            {
                Logger.Error("IsBpValid: Errore nel reperimento della validità del cliente");
                Logger.Error(ex);
                throw new FaultException(ex.Message);
            }
            return result;
        }

        /// <summary>
        /// Reads CardCode from the first row of the zipped input, as IsBpValid does, but returns
        /// the balance as a plain decimal.
        /// </summary>
        public decimal GetSaldo(byte[] dati)
        {
            decimal result = 0;
            try
            {
                String dbName = SessionManager.GetInstance().GetDBName(SessionManager.GetIncomingSessionID());
                BusinessPartnerBL blManager = BLManager.GetInstance().GetBusinessManager<BusinessPartnerBL>();
                blManager.SetDatabase(BelvaTro.Server.Utils.GetDataBase(dbName));

                DataTable dt = DataUtils.GetDataTableFromZipBytes(dati);
                string CardCode = (string)dt.Rows[0]["CardCode"];
                result = blManager.GetSaldo(CardCode);
            }
            catch (Exception ex)
            {
                Logger.Error("GetSaldo: Errore nel reperimento del saldo cliente");
                Logger.Error(ex);
                throw new FaultException(ex.Message);
            }
            return result;
        }

        /// <summary>
        /// Existence is derived from whether GetCardByCardID returns a non-null object. Any lookup
        /// error becomes a fault rather than a false.
        /// </summary>
        public bool CardIDExists(string cardID)
        {
            bool result = true;
            try
            {
                String dbName = SessionManager.GetInstance().GetDBName(SessionManager.GetIncomingSessionID());
                BelvaTro.BusinessLayer.CardBL cl = BLManager.GetInstance().GetBusinessManager<BelvaTro.BusinessLayer.CardBL>();
                cl.SetDatabase(BelvaTro.Server.Utils.GetDataBase(dbName));
                result = cl.GetCardByCardID(cardID) != null;
            }
            catch (Exception ex)
            {
                Logger.Error("CardIDExists: Errore nella verifica se cardID esistente");
                Logger.Error(ex);
                throw new FaultException(ex.Message);
            }
            return result;
        }
    }
}
