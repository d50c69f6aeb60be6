/*
 * Serves gift-card requests that arrive as zipped table bytes and answers with zipped table bytes.
 * Each operation finds the database name for the calling session and points the server-side and
 * client-side gift-card managers at that database. It then unpacks the request, reads fixed column
 * names from it, and hands the values to the server-side manager, which does the database work.
 * The client-side manager turns business objects into tables and back. Any failure is logged and
 * sent back as a FaultException that carries only the exception message.
 */
using System.Collections.Generic;
using System.Data;
using System.IO;
using ICSharpCode.SharpZipLib.Zip;
using BelvaTro.BusinessLayer;
using BelvaTro.BusinessLayer.Server;
using BelvaTro.BusinessObjects;
using BelvaTro.Common.Business;
using BelvaTro.Common.Data;
using BelvaTro.Common.Logging;
using BelvaTro.Server;
using System;
using System.ServiceModel;
using GiftCardBLS = BelvaTro.BusinessLayer.Server.GiftCardBL;
using GiftCardBL = BelvaTro.BusinessLayer.GiftCardBL;

namespace BelvaTro.Services.Server
{
    /// <summary>
    /// Implements the IGiftCard service contract and keeps no fields, so every call depends only on
    /// its payload and on the session behind the incoming request.
    /// </summary>
    public class GiftCard : IGiftCard
    {


        #region IGiftCard Members



        /// <summary>
        /// Issues a new gift card from a zipped DataSet and returns a zipped one-row "GIFTCARD"
        /// table that holds the new card's integer ID.
        /// </summary>
        public byte[] EmettiGiftCard(byte[] dati)
        {
            byte[] retObj = null;

            try
            {
                // The session ID of the current request selects the database name, so two callers
                // in different sessions can reach different databases through the same operation.
                string dbName = SessionManager.GetInstance().GetDBName(SessionManager.GetIncomingSessionID());

                // The manager must be given its database before it is used; every later call on it
                // runs against the database chosen here.
                GiftCardBLS GiftCardBLMngServer = BLManager.GetInstance().GetBusinessManager<GiftCardBLS>();
                GiftCardBLMngServer.SetDatabase(Utils.GetDataBase(dbName));

                // The client-side manager is taken from the same BLManager. Here it only converts
                // between DataSets and business objects.
                GiftCardBL GiftCardBLMng = BLManager.GetInstance().GetBusinessManager<GiftCardBL>();
                GiftCardBLMng.SetDatabase(Utils.GetDataBase(dbName));

                // The payload is read as a zip archive straight from memory, without a temporary
                // file. Bytes that are not a valid archive make ZipFile throw, and the catch below
                // turns that into a fault.
                MemoryStream memStream = new MemoryStream(dati);
                ZipFile zf = new ZipFile(memStream);

                // A whole DataSet is rebuilt here, because building the gift card may need more
                // than one table.
                DataSet ds = DataUtils.GetDSFromZip(zf);

                BelvaTro.BusinessObjects.GiftCard r_Tickket = null;

                // Turns the DataSet into a GiftCard object. The server-side manager works only
                // with the object, not with the tables.
                r_Tickket = GiftCardBLMng.GetGiftCardFromDS(ds);

                // The server-side manager stores the card and returns the ID it was given. That ID
                // is the only data sent back to the caller.
                int newID = GiftCardBLMngServer.EmettiGiftCard(r_Tickket);

                // Builds a one-column, one-row table. The caller reads the new ID from row 0 of a
                // table named GIFTCARD.
                DataTable dt = new DataTable();
                dt.TableName = "GIFTCARD";
                dt.Columns.Add("ID", typeof(int));
                dt.Rows.Add();
                dt.Rows[0]["ID"] = newID;

                // Only a single table is zipped here, not a DataSet, so the reply holds just this
                // table.
                retObj = DataUtils.GetZipFromTable(dt);
            }
            catch (Exception ex)
            {
                // A FaultException is rethrown with only the message text. Stack traces and inner
                // exceptions stay in the log and never reach the client.
                Logger.Error("EmettiGiftCard: Errore nel reperimento del conto virtuale");
                Logger.Error(ex);
                throw new FaultException(ex.Message);


            }


            return retObj;
        }




        /// <summary>
        /// Lists the gift cards for one card number. An optional date range, an optional
        /// remaining-balance filter and an optional office code narrow the list, and each filter is
        /// read from the first row of the request table.
        /// </summary>
        public byte[] GetElencoGiftCard(byte[] dati)
        {
            byte[] retObj = null;

            try
            {
                string dbName = SessionManager.GetInstance().GetDBName(SessionManager.GetIncomingSessionID());

                GiftCardBLS GiftCardBLMngServer = BLManager.GetInstance().GetBusinessManager<GiftCardBLS>();
                GiftCardBLMngServer.SetDatabase(Utils.GetDataBase(dbName));

                GiftCardBL GiftCardBLMng = BLManager.GetInstance().GetBusinessManager<GiftCardBL>();
                GiftCardBLMng.SetDatabase(Utils.GetDataBase(dbName));

                DataTable dt = DataUtils.GetDataTableFromZipBytes(dati);

                // The unboxing cast needs the NUMCARD column to hold a long (Int64). An Int32
                // value throws InvalidCastException, and an empty table fails at Rows[0]; both
                // come back as faults.
                long numCard = (long)dt.Rows[0]["NUMCARD"];

                List<ElencoGiftCard> elenco = null;

                bool conResiduo = false;

                // Default range when the request gives no dates: from 1 January 1980 through
                // today's date at midnight.
                DateTime dataDa = new DateTime(1980, 1, 1);
                DateTime dataA = DateTime.Today;

                // The request dates are used only when both columns are present. A table that
                // carries DALLADATA alone keeps both defaults.
                if (dt.Columns.Contains("DALLADATA") && dt.Columns.Contains("ALLADATA"))
                {
                    dataDa = (DateTime)dt.Rows[0]["DALLADATA"];
                    dataA = (DateTime)dt.Rows[0]["ALLADATA"];
                }


                // A missing CONRESIDUO column means no balance filter. A DBNull value in the
                // column throws on the bool cast.
                if (dt.Columns.Contains("CONRESIDUO"))
                {
                    conResiduo = (bool)dt.Rows[0]["CONRESIDUO"];
                }

                string codUffEsterno = "";

                // DBNull.ToString gives an empty string, so a null WHSCODE counts the same as a
                // missing one.
                if (dt.Columns.Contains("WHSCODE"))
                {
                    codUffEsterno = dt.Rows[0]["WHSCODE"].ToString();
                }

                // A code that is only whitespace counts as absent, but a non-blank code is passed
                // on untrimmed. For example, WHSCODE " " with CONRESIDUO true calls the
                // three-argument SoloConResiduo overload with no office filter.
                if (codUffEsterno.Trim() != "")
                {
                    if (conResiduo == true)
                    {
                        elenco = GiftCardBLMngServer.GetElencoGiftCardSoloConResiduo(numCard, dataDa, dataA, codUffEsterno);
                    }
                    else
                    {
                        elenco = GiftCardBLMngServer.GetElencoGiftCard(numCard, dataDa, dataA, codUffEsterno);
                    }
                }
                else
                {
                    if (conResiduo == true)
                    {
                        elenco = GiftCardBLMngServer.GetElencoGiftCardSoloConResiduo(numCard, dataDa, dataA);
                    }
                    else
                    {
                        elenco = GiftCardBLMngServer.GetElencoGiftCard(numCard, dataDa, dataA);
                    }
                }

                // The list from whichever of the four branches ran is turned into a DataSet by the
                // client-side manager and then zipped as a whole.
                DataSet newDS = GiftCardBLMng.GetDSFromElencoGiftCard(elenco);

                retObj = DataUtils.GetZipFromDS(newDS);
            }
            catch (Exception ex)
            {
                Logger.Error("GetElencoGiftCard: Errore nel reperimento del conto virtuale");
                Logger.Error(ex);
                throw new FaultException(ex.Message);


            }


            return retObj;
        }

        /// <summary>
        /// Returns the zipped movement history for a single card number.
        /// </summary>
        public byte[] GetEstrattoContoGiftCardByNumCard(byte[] dati)
        {
            byte[] retObj = null;

            try
            {
                string dbName = SessionManager.GetInstance().GetDBName(SessionManager.GetIncomingSessionID());

                GiftCardBLS GiftCardBLMngServer = BLManager.GetInstance().GetBusinessManager<GiftCardBLS>();
                GiftCardBLMngServer.SetDatabase(Utils.GetDataBase(dbName));

                GiftCardBL GiftCardBLMng = BLManager.GetInstance().GetBusinessManager<GiftCardBL>();
                GiftCardBLMng.SetDatabase(Utils.GetDataBase(dbName));

                DataTable dt = DataUtils.GetDataTableFromZipBytes(dati);

                // As in GetElencoGiftCard, NUMCARD must be an Int64 in row 0. No date or office
                // filters are read here.
                long numCard = (long)dt.Rows[0]["NUMCARD"];

                List<MovimentoGiftCard> elenco = null;


                elenco = GiftCardBLMngServer.GetEstrattoContoGiftCardByNumCard(numCard);

                // The same movement-to-DataSet conversion is used by GetEstrattoContoGiftCard and
                // GetMovimentiByUID, so all three replies have the same shape.
                DataSet newDS = GiftCardBLMng.GetDSFromElencoMovimGiftCard(elenco);

                retObj = DataUtils.GetZipFromDS(newDS);
            }
            catch (Exception ex)
            {
                Logger.Error("GetEstrattoContoGiftCardByNumCard: Errore nel reperimento del conto virtuale");
                Logger.Error(ex);
                throw new FaultException(ex.Message);


            }


            return retObj;
        }


        /// <summary>
        /// Cancels the gift card whose ID is in row 0 and replies with a zipped "DELETERESULT"
        /// table holding the manager's bool.
        /// </summary>
        public byte[] AnnullaGiftCardByID(byte[] dati)
        {
            byte[] retObj = null;

            try
            {
                string dbName = SessionManager.GetInstance().GetDBName(SessionManager.GetIncomingSessionID());

                GiftCardBLS GiftCardBLMngServer = BLManager.GetInstance().GetBusinessManager<GiftCardBLS>();
                GiftCardBLMngServer.SetDatabase(Utils.GetDataBase(dbName));

                GiftCardBL GiftCardBLMng = BLManager.GetInstance().GetBusinessManager<GiftCardBL>();
                GiftCardBLMng.SetDatabase(Utils.GetDataBase(dbName));

                DataTable dt = DataUtils.GetDataTableFromZipBytes(dati);

                // ID must be a boxed Int32. A long or a decimal in the request throws
                // InvalidCastException before anything is cancelled.
                int ID = (int)dt.Rows[0]["ID"];


                bool result = GiftCardBLMngServer.AnnullaGiftCardByID(ID);


                // A false result from the manager still comes back as a normal reply with RESULT =
                // false, not as a fault. Only exceptions become faults.
                DataTable newDS = new DataTable();
                newDS.TableName = "DELETERESULT";
                newDS.Columns.Add("RESULT", typeof(bool));
                newDS.Rows.Add();
                newDS.Rows[0]["RESULT"] = result;

                retObj = DataUtils.GetZipFromTable(newDS);
            }
            catch (Exception ex)
            {
                Logger.Error("GetEstrattoContoGiftCardByNumCard: Errore nel reperimento del conto virtuale");
                Logger.Error(ex);
                throw new FaultException(ex.Message);


            }


            return retObj;
        }


        /// <summary>
        /// Deletes one card use identified by the UIDUtilizzo value in row 0. Unlike most
        /// operations here, it returns the manager's bool as it is, with no zipping.
        /// </summary>
        public bool EliminaUtilizzoGiftCardByUIDUtilizzo(byte[] dati)
        {
            bool retObj = false;

            try
            {
                string dbName = SessionManager.GetInstance().GetDBName(SessionManager.GetIncomingSessionID());

                GiftCardBLS GiftCardBLMngServer = BLManager.GetInstance().GetBusinessManager<GiftCardBLS>();
                GiftCardBLMngServer.SetDatabase(Utils.GetDataBase(dbName));

                GiftCardBL GiftCardBLMng = BLManager.GetInstance().GetBusinessManager<GiftCardBL>();
                GiftCardBLMng.SetDatabase(Utils.GetDataBase(dbName));

                DataTable dt = DataUtils.GetDataTableFromZipBytes(dati);

                // The direct string cast throws on DBNull, so a null UIDUtilizzo becomes a fault
                // instead of an empty-string delete.
                string uidUtilizzo = (string)dt.Rows[0]["UIDUtilizzo"];

                // Whatever bool the server-side manager returns is passed straight back to the
                // caller.
                retObj = GiftCardBLMngServer.EliminaUtilizzoGiftCardByUIDUtilizzo(uidUtilizzo);


            }
            catch (Exception ex)
            {
                Logger.Error("EliminaUtilizzoGiftCardByUIDUtilizzo: Errore nel reperimento del conto virtuale");
                Logger.Error(ex);
                throw new FaultException(ex.Message);


            }


            return retObj;
        }





        /// <summary>
        /// Returns the movements for many gift cards at once, taking every ID row in the request.
        /// </summary>
        public byte[] GetEstrattoContoGiftCard(byte[] dati)
        {
            byte[] retObj = null;

            try
            {
                string dbName = SessionManager.GetInstance().GetDBName(SessionManager.GetIncomingSessionID());

                GiftCardBLS GiftCardBLMngServer = BLManager.GetInstance().GetBusinessManager<GiftCardBLS>();
                GiftCardBLMngServer.SetDatabase(Utils.GetDataBase(dbName));

                GiftCardBL GiftCardBLMng = BLManager.GetInstance().GetBusinessManager<GiftCardBL>();
                GiftCardBLMng.SetDatabase(Utils.GetDataBase(dbName));

                DataTable dt = DataUtils.GetDataTableFromZipBytes(dati);

                // The IDs keep the row order of the request table. The manager receives them as
                // one list instead of being called once per card.
                List<int> IDList = new List<int>();

                // The loop reads every row and never indexes Rows[0], so an empty request table
                // gives an empty ID list rather than an exception. What the manager returns for an
                // empty list decides the reply.
                for (int r = 0; r < dt.Rows.Count; r++)
                {
                    IDList.Add((int)dt.Rows[r]["ID"]);
                }


                List<MovimentoGiftCard> elenco = null;

                // A single call to the server-side manager covers all requested cards.
                elenco = GiftCardBLMngServer.GetEstrattoContoGiftCard(IDList);

                DataSet newDS = GiftCardBLMng.GetDSFromElencoMovimGiftCard(elenco);

                retObj = DataUtils.GetZipFromDS(newDS);
            }
            catch (Exception ex)
            {
                Logger.Error("GetElencoGiftCardByID: Errore nel reperimento del conto virtuale");
                Logger.Error(ex);
                throw new FaultException(ex.Message);


            }


            return retObj;
        }


        /// <summary>
        /// Looks up one gift card by its GIFT_ID value and returns it as a zipped single table.
        /// </summary>
        public byte[] GetGiftCardByCodPredef(byte[] dati)
        {
            byte[] retObj = null;

            try
            {
                string dbName = SessionManager.GetInstance().GetDBName(SessionManager.GetIncomingSessionID());

                GiftCardBLS GiftCardBLMngServer = BLManager.GetInstance().GetBusinessManager<GiftCardBLS>();
                GiftCardBLMngServer.SetDatabase(Utils.GetDataBase(dbName));

                GiftCardBL GiftCardBLMng = BLManager.GetInstance().GetBusinessManager<GiftCardBL>();
                GiftCardBLMng.SetDatabase(Utils.GetDataBase(dbName));

                DataTable dt = DataUtils.GetDataTableFromZipBytes(dati);

                // ToString accepts any column type, so both numeric and text GIFT_ID values work.
                // A DBNull value becomes an empty string.
                string codPredef = dt.Rows[0]["GIFT_ID"].ToString();

                ElencoGiftCard card = null;

                card = GiftCardBLMngServer.GetGiftCardByCodPredef(codPredef);

                // The object is turned into a table by reflecting over the ElencoGiftCard type.
                // The client-side manager's DataSet helpers are not used here, so the reply is a
                // table rather than a DataSet.
                DataTable newDS = DataUtils.GetDataTableFromObject(typeof(ElencoGiftCard), card);

                retObj = DataUtils.GetZipFromTable(newDS);
            }
            catch (Exception ex)
            {
                Logger.Error("GetGiftCardByCodPredef: Errore nel reperimento del conto virtuale");
                Logger.Error(ex);
                throw new FaultException(ex.Message);


            }


            return retObj;
        }



        /// <summary>
        /// Loads the full gift card for an integer ID from row 0 and returns it as a zipped
        /// DataSet.
        /// </summary>
        public byte[] GetGiftCardByID(byte[] dati)
        {
            byte[] retObj = null;

            try
            {
                string dbName = SessionManager.GetInstance().GetDBName(SessionManager.GetIncomingSessionID());

                GiftCardBLS GiftCardBLMngServer = BLManager.GetInstance().GetBusinessManager<GiftCardBLS>();
                GiftCardBLMngServer.SetDatabase(Utils.GetDataBase(dbName));

                GiftCardBL GiftCardBLMng = BLManager.GetInstance().GetBusinessManager<GiftCardBL>();
                GiftCardBLMng.SetDatabase(Utils.GetDataBase(dbName));

                DataTable dt = DataUtils.GetDataTableFromZipBytes(dati);

                // The ID is unboxed as an Int32, like in AnnullaGiftCardByID.
                int idGift = (int)dt.Rows[0]["ID"];

                BelvaTro.BusinessObjects.GiftCard card = null;

                card = GiftCardBLMngServer.GetGiftCardById(idGift);

                DataSet newDS = GiftCardBLMng.GetDSFromGiftCard(card);

                retObj = DataUtils.GetZipFromDS(newDS);
            }
            catch (Exception ex)
            {
                Logger.Error("GetGiftCardByCodPredef: Errore nel reperimento del conto virtuale");
                Logger.Error(ex);
                throw new FaultException(ex.Message);


            }


            return retObj;
        }


        /// <summary>
        /// Lists gift cards by a set of IDs, optionally limited to one office code.
        /// </summary>
        public byte[] GetElencoGiftCardByID(byte[] dati)
        {
            byte[] retObj = null;

            try
            {
                string dbName = SessionManager.GetInstance().GetDBName(SessionManager.GetIncomingSessionID());

                GiftCardBLS GiftCardBLMngServer = BLManager.GetInstance().GetBusinessManager<GiftCardBLS>();
                GiftCardBLMngServer.SetDatabase(Utils.GetDataBase(dbName));

                GiftCardBL GiftCardBLMng = BLManager.GetInstance().GetBusinessManager<GiftCardBL>();
                GiftCardBLMng.SetDatabase(Utils.GetDataBase(dbName));

                DataTable dt = DataUtils.GetDataTableFromZipBytes(dati);

                // Each request row adds one ID. Duplicate IDs are passed on as they are, with no
                // filtering here.
                List<int> IDList = new List<int>();

                for (int r = 0; r < dt.Rows.Count; r++)
                {
                    IDList.Add((int)dt.Rows[r]["ID"]);
                }

                List<ElencoGiftCard> elenco = null;

                // The office code is read from the first row only. If the WHSCODE column exists
                // but the table has no rows, Rows[0] throws; without the column, an empty table
                // passes an empty list.
                if (dt.Columns.Contains("WHSCODE"))
                {
                    elenco = GiftCardBLMngServer.GetElencoGiftCard(IDList, dt.Rows[0]["WHSCODE"].ToString());
                }
                else
                {
                    elenco = GiftCardBLMngServer.GetElencoGiftCard(IDList);
                }

                DataSet newDS = GiftCardBLMng.GetDSFromElencoGiftCard(elenco);

                retObj = DataUtils.GetZipFromDS(newDS);
            }
            catch (Exception ex)
            {
                Logger.Error("GetElencoGiftCardByID: Errore nel reperimento del conto virtuale");
                Logger.Error(ex);
                throw new FaultException(ex.Message);


            }


            return retObj;
        }



        /// <summary>
        /// Records one gift-card movement from a zipped DataSet and returns its new ID in a one-row
        /// "GIFTCARD_MOV" table.
        /// </summary>
        public byte[] InserisciMovimentoGift(byte[] dati)
        {
            byte[] retObj = null;

            try
            {
                string dbName = SessionManager.GetInstance().GetDBName(SessionManager.GetIncomingSessionID());

                GiftCardBLS GiftCardBLMngServer = BLManager.GetInstance().GetBusinessManager<GiftCardBLS>();
                GiftCardBLMngServer.SetDatabase(Utils.GetDataBase(dbName));

                GiftCardBL GiftCardBLMng = BLManager.GetInstance().GetBusinessManager<GiftCardBL>();
                GiftCardBLMng.SetDatabase(Utils.GetDataBase(dbName));

                MemoryStream memStream = new MemoryStream(dati);
                ZipFile zf = new ZipFile(memStream);

                DataSet ds = DataUtils.GetDSFromZip(zf);

                // Fully qualified, like the GiftCard type above, because this service class is
                // also called GiftCard.
                BelvaTro.BusinessObjects.GiftCard_Mov r = null;

                r = GiftCardBLMng.GetGiftCardMovFromDS(ds);

                // The server-side manager saves the movement and returns its generated ID.
                int newID = GiftCardBLMngServer.InserisciMovimentoGiftCard(r);

                // Same reply layout as EmettiGiftCard, but the table is named GIFTCARD_MOV.
                DataTable dt = new DataTable();
                dt.TableName = "GIFTCARD_MOV";
                dt.Columns.Add("ID", typeof(int));
                dt.Rows.Add();
                dt.Rows[0]["ID"] = newID;

                retObj = DataUtils.GetZipFromTable(dt);
            }
            catch (Exception ex)
            {
                Logger.Error("InserisciMovimentoGift: Errore nel reperimento del conto virtuale");
                Logger.Error(ex);
                throw new FaultException(ex.Message);


            }


            return retObj;
        }

        /// <summary>
        /// Records a batch of gift-card uses and returns one new movement ID per saved use.
        /// </summary>
        public byte[] UsaGiftCard(byte[] dati)
        {
            byte[] retObj = null;

            try
            {
                string dbName = SessionManager.GetInstance().GetDBName(SessionManager.GetIncomingSessionID());

                GiftCardBLS GiftCardBLMngServer = BLManager.GetInstance().GetBusinessManager<GiftCardBLS>();
                GiftCardBLMngServer.SetDatabase(Utils.GetDataBase(dbName));

                GiftCardBL GiftCardBLMng = BLManager.GetInstance().GetBusinessManager<GiftCardBL>();
                GiftCardBLMng.SetDatabase(Utils.GetDataBase(dbName));

                MemoryStream memStream = new MemoryStream(dati);
                ZipFile zf = new ZipFile(memStream);

                DataSet ds = DataUtils.GetDSFromZip(zf);

                List<GiftCard_Mov> r = null;

                // The client-side manager reads every use in the DataSet into a list, so one call
                // can spend from several cards.
                r = GiftCardBLMng.GetGiftCardUsateFromDS(ds);

                // The server-side manager returns the IDs it created. The reply keeps them in the
                // order of this list.
                List<int> newIDsList = GiftCardBLMngServer.UsaGiftCard(r);

                DataTable dt = new DataTable();
                dt.TableName = "GIFTCARD_MOV";
                dt.Columns.Add("ID", typeof(int));

                // Each pass adds one row and then fills it by the same index. This works because
                // the new table starts empty. With an empty ID list, the reply is a GIFTCARD_MOV
                // table with no rows.
                for (int idx = 0; idx < newIDsList.Count; idx++)
                {
                    dt.Rows.Add();
                    dt.Rows[idx]["ID"] = newIDsList[idx];
                }


                retObj = DataUtils.GetZipFromTable(dt);
            }
            catch (Exception ex)
            {
                Logger.Error("InserisciMovimentoGift: Errore nel reperimento del conto virtuale");
                Logger.Error(ex);
                throw new FaultException(ex.Message);


            }


            return retObj;
        }


        /// <summary>
        /// Returns the gift-card types for an office code. Only the server-side manager is needed,
        /// because it returns a table that is ready to zip.
        /// </summary>
        public byte[] GetTipiGiftCard(byte[] dati)
        {
            byte[] retObj = null;

            try
            {
                string dbName = SessionManager.GetInstance().GetDBName(SessionManager.GetIncomingSessionID());

                GiftCardBLS GiftCardBLMngServer = BLManager.GetInstance().GetBusinessManager<GiftCardBLS>();
                GiftCardBLMngServer.SetDatabase(Utils.GetDataBase(dbName));

                DataTable dt = DataUtils.GetDataTableFromZipBytes(dati);

                // WHSCODE is required in row 0 here. A missing column or an empty table ends in a
                // fault.
                string codUfficio = dt.Rows[0]["WHSCODE"].ToString();


                // The manager returns a DataTable directly, so there is no business-object
                // conversion step.
                DataTable dtTipi = GiftCardBLMngServer.GetTipiGiftCard(codUfficio);

                // The returned table is renamed PELBEVO_FIDELITY_MOV before zipping, so clients must
                // look for that name rather than a gift-card table name.
                dtTipi.TableName = "PELBEVO_FIDELITY_MOV";

                retObj = DataUtils.GetZipFromTable(dtTipi);
            }
            catch (Exception ex)
            {
                Logger.Error("GetTipiGiftCard: Errore nel reperimento della situazione card");
                Logger.Error(ex);
                throw new FaultException(ex.Message);


            }


            return retObj;
        }

        /// <summary>
        /// Returns the movements matching a list of UIDs, one UID per request row.
        /// </summary>
        public byte[] GetMovimentiByUID(byte[] dati)
        {
            byte[] retObj = null;

            try
            {
                string dbName = SessionManager.GetInstance().GetDBName(SessionManager.GetIncomingSessionID());

                GiftCardBLS GiftCardBLMngServer = BLManager.GetInstance().GetBusinessManager<GiftCardBLS>();
                GiftCardBLMngServer.SetDatabase(Utils.GetDataBase(dbName));

                GiftCardBL GiftCardBLMng = BLManager.GetInstance().GetBusinessManager<GiftCardBL>();
                GiftCardBLMng.SetDatabase(Utils.GetDataBase(dbName));

                DataTable dt = DataUtils.GetDataTableFromZipBytes(dati);

                List<string> UIDList = new List<string>();

                // Every row adds its UID through ToString, so DBNull rows add empty strings to the
                // list instead of throwing.
                for (int r = 0; r < dt.Rows.Count; r++)
                {
                    UIDList.Add(dt.Rows[r]["UID"].ToString());
                }


                List<MovimentoGiftCard> elenco = null;

                elenco = GiftCardBLMngServer.GetMovimentiByUID(UIDList);

                DataSet newDS = GiftCardBLMng.GetDSFromElencoMovimGiftCard(elenco);

                retObj = DataUtils.GetZipFromDS(newDS);
            }
            catch (Exception ex)
            {
                Logger.Error("GetMovimentiByUID: Errore nel reperimento del conto virtuale");
                Logger.Error(ex);
                throw new FaultException(ex.Message);


            }


            return retObj;
        }


        /// <summary>
        /// Takes plain int arguments instead of a zipped payload. Only the reply is zipped.
        /// </summary>
        public byte[] GetGiftCardInfoById(int id, int type)
        {
            byte[] retObj = null;

            try
            {
                string dbName = SessionManager.GetInstance().GetDBName(SessionManager.GetIncomingSessionID());

                GiftCardBLS GiftCardBLMngServer = BLManager.GetInstance().GetBusinessManager<GiftCardBLS>();
                GiftCardBLMngServer.SetDatabase(Utils.GetDataBase(dbName));


                // Both id and type are passed on unchecked. Their meaning and allowed values are
                // up to the server-side manager.
                DataTable newDS = GiftCardBLMngServer.GetGiftCardInfoById(id, type);

                retObj = DataUtils.GetZipFromTable(newDS);
            }
            catch (Exception ex)
            {
                Logger.Error("GetGiftCardInfoById");
                Logger.Error(ex);
                throw new FaultException(ex.Message);


            }


            return retObj;
        }

        /// <summary>
        /// Answers whether the given ID is marked as accounted, returning a plain bool.
        /// </summary>
        public bool IsContabilizzata(int id)
        {
            bool retObj = false;

            try
            {
                string dbName = SessionManager.GetInstance().GetDBName(SessionManager.GetIncomingSessionID());

                GiftCardBLS GiftCardBLMngServer = BLManager.GetInstance().GetBusinessManager<GiftCardBLS>();
                GiftCardBLMngServer.SetDatabase(Utils.GetDataBase(dbName));

                GiftCardBL GiftCardBLMng = BLManager.GetInstance().GetBusinessManager<GiftCardBL>();
                GiftCardBLMng.SetDatabase(Utils.GetDataBase(dbName));

                // The answer comes from the client-side GiftCardBL manager, not the server-side
                // one, after that manager has been pointed at the session's database.
                retObj = GiftCardBLMng.IsContabilizzata(id);
            }
            catch (Exception ex)
            {
                Logger.Error("GetMovimentiByUID: Errore nel reperimento del conto virtuale");
                Logger.Error(ex);
                throw new FaultException(ex.Message);


            }


            return retObj;
        }



        #endregion
    }
}
