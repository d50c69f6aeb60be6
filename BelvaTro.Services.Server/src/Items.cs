/*
 * Answers stock, batch, serial and warehouse queries over WCF for the caller's session. Each
 * method gets the database name (and usually the company id) from the incoming session ID, asks
 * BLManager for a business object and points it at that database with SetDatabase. It then runs
 * one query and returns either a scalar or a DataTable packed by DataUtils.GetZipFromTable. Byte[]
 * parameters are zipped DataTables, unpacked with GetDataTableFromZipBytes, from which fixed
 * column names are read, mostly from the first row only. Several methods pick between two business
 * methods depending on whether the database's add-on type is SAPB1TAD. The class keeps no fields,
 * and every failure is logged and rethrown as a FaultException.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.ServiceModel;
using BelvaTro.BusinessLayer;
using BelvaTro.BusinessLayer.Server;
using BelvaTro.BusinessObjects;
using BelvaTro.Common.Business;
using BelvaTro.Common.Data;
using BelvaTro.Common.Logging;
using BelvaTro.Server;

namespace BelvaTro.Services.Server
{
    /// <summary>
    /// Implemetntazione dei metodi per la gestione di operazioni riguardanti gli articoli
    /// </summary>
    public class Items : IItems
    {

        /// <summary>
        /// Metodo che restituisce un datatable contenente la giacenza degli articoli passati
        /// </summary>
        /// <param name="references">LEtterali degli articoli da verificare</param>
        /// <returns>i dati da inviare</returns>
        public Byte[] GetDTGiacenza(string[] references)
        {
            // Any exception from the session lookup, the configuration call, the query or the
            // packing is caught by the single handler below, so the client only ever sees a
            // FaultException.
            try
            {
                // The database name and the company id both come from the session ID of the
                // incoming call. Together they select the DBConfiguration whose Magazzino is used
                // below as the warehouse.
                string dbName = SessionManager.GetInstance().GetDBName(SessionManager.GetIncomingSessionID());
                int company = SessionManager.GetInstance().GetSOAID(SessionManager.GetIncomingSessionID());

                Services.ServiceManager.ConnectionServiceManager clientMgr = new BelvaTro.Services.ServiceManager.ConnectionServiceManager();
                BelvaTro.Services.Beans.DBConfiguration config = clientMgr.GetDBConfiguration(company, dbName);

                // The business object is pointed at the session's database before any query is
                // issued on it. Every method in this class repeats this pair of calls before
                // touching the business layer.
                ArticoliBL art = BLManager.GetInstance().GetBusinessManager<ArticoliBL>();
                art.SetDatabase(BelvaTro.Server.Utils.GetDataBase(dbName));

                // The client supplies only item references. The warehouse comes from the session's
                // database configuration, not from the request.
                DataTable dt = art.GetDTGiacenza(references, config.Magazzino);
                
                // The table is renamed before packing, so the client receives it under the fixed
                // name GIACENZE whatever name the business layer gave it.
                dt.TableName = "GIACENZE";
                return DataUtils.GetZipFromTable(dt);
            }
            catch (Exception ex)
            {
                // The details go only to the log. The client receives a fixed message without the
                // original exception text.
                Logger.Error("Errore nel reperimento della giacenza");
                Logger.Error(ex);
                throw new FaultException("Errore nel reperimento della giacenza");
            }
        }

        /// <summary>
        /// Metodo che restituisce un datatable contenente la verifica della giacenza degli articoli di un ordine
        /// </summary>
        /// <param name="vendArts">Articoli dell'ordine da verificare</param>
        /// <returns>i dati da inviare</returns>
        public Byte[] CheckGiacenzaOrdine(Byte[] vendArts)
        {
            DataTable vendArtsTable = null;
            try
            {
                // This uses the same setup as GetDTGiacenza: the session's database and company
                // select the configuration whose Magazzino is the warehouse the order is checked
                // against.
                string dbName = SessionManager.GetInstance().GetDBName(SessionManager.GetIncomingSessionID());
                int company = SessionManager.GetInstance().GetSOAID(SessionManager.GetIncomingSessionID());

                Services.ServiceManager.ConnectionServiceManager clientMgr = new BelvaTro.Services.ServiceManager.ConnectionServiceManager();
                BelvaTro.Services.Beans.DBConfiguration config = clientMgr.GetDBConfiguration(company, dbName);

                ArticoliBL art = BLManager.GetInstance().GetBusinessManager<ArticoliBL>();
                art.SetDatabase(BelvaTro.Server.Utils.GetDataBase(dbName));
                
                // vendArts is passed to the business layer still packed, because this method does
                // not unpack it itself. The warehouse again comes from config.Magazzino.
                vendArtsTable = art.GetDTCheckOrdine(vendArts, config.Magazzino);
                // The table is returned under whatever name GetDTCheckOrdine gave it, because it
                // is not renamed here.
                return DataUtils.GetZipFromTable(vendArtsTable);
            }
            catch (Exception ex)
            {
                Logger.Error("Errore nel reperimento della giacenza");
                Logger.Error(ex);
                throw new FaultException("Errore nel reperimento della giacenza");
            }
        }

        /// <summary>
        /// Metodo per controllare che un seriale esista
        /// </summary>
        /// <param name="dati">parametri di controllo</param>
        /// <returns></returns>
        public bool CheckSeriale(Byte[] dati)
        {
            bool result = false;
            try
            {
                // dati trasferiti => itm code; whscode; seriale
                DataTable dt = DataUtils.GetDataTableFromZipBytes(dati);
                // Only the first row is read and extra rows are ignored. An empty table throws
                // IndexOutOfRangeException, which ends up as a FaultException. Each cast needs the
                // cell to hold a string; a DBNull value throws InvalidCastException.
                string itemcode = (string)dt.Rows[0]["ItemCode"];
                string whscode = (string)dt.Rows[0]["WhsCode"];
                string seriale = (string)dt.Rows[0]["Seriale"];

                // Only the database name is needed here. No company configuration is read, because
                // the warehouse comes from the client's payload.
                string dbName = SessionManager.GetInstance().GetDBName(SessionManager.GetIncomingSessionID());

                ArticoliBL art = BLManager.GetInstance().GetBusinessManager<ArticoliBL>();
                art.SetDatabase(BelvaTro.Server.Utils.GetDataBase(dbName));

                result = art.CheckSeriale(itemcode, whscode, seriale);
            }
            catch (Exception ex)
            {
                Logger.Error("CheckSeriale: Errore nella verifica del seriale ");
                Logger.Error(ex);
                // Unlike GetDTGiacenza, this forwards the exception's own message to the client
                // inside the fault.
                throw new FaultException(ex.Message);
            }

            return result;
        }

        /// <summary>
        /// Metodo per reperire le informazioni delle gestione lotti
        /// </summary>
        /// <param name="dati">parametri di controllo</param>
        /// <returns></returns>
        public Byte[] GetInfoLotto(Byte[] dati)
        {
            Byte[] arrDati = null;

            try
            {
                // dati trasferiti => itm code; whscode; lotto
                DataTable dt = DataUtils.GetDataTableFromZipBytes(dati);                

                // One InfoLotto instance is reused as the query key for every input row. Only
                // ItemCode, BatchNum and WhsCode are overwritten on each pass; its other
                // properties are never set here.
                InfoLotto infoLotto = new InfoLotto();
                List<InfoLotto> list;
                // nome db
                string dbName = SessionManager.GetInstance().GetDBName(SessionManager.GetIncomingSessionID());

                ArticoliBL art = BLManager.GetInstance().GetBusinessManager<ArticoliBL>();
                art.SetDatabase(BelvaTro.Server.Utils.GetDataBase(dbName));

                // riempio la tabella da restituire ai client
                DataTable dtRisultato = new DataTable();
                // The result schema is fixed here, so the client always gets the same seven
                // columns. An empty input table, or input rows that match no batch, yields a
                // packed table with these columns and no rows.
                dtRisultato.TableName = "PELBEVO_LOTTI";
                dtRisultato.Columns.Add("ItemCode", typeof(string));
                dtRisultato.Columns.Add("BatchNum", typeof(string));
                dtRisultato.Columns.Add("WhsCode", typeof(string));
                dtRisultato.Columns.Add("Quantity", typeof(decimal));
                dtRisultato.Columns.Add("InDate", typeof(DateTime));
                dtRisultato.Columns.Add("ExpDate", typeof(DateTime));
                dtRisultato.Columns.Add("CreateDate", typeof(DateTime));

                // Each input row triggers one query, and all returned batches are appended in
                // order. For example, two input rows matching three batches and zero batches
                // produce three result rows, all from the first row's query.
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    infoLotto.ItemCode = (string)dt.Rows[i]["ItemCode"];
                    infoLotto.BatchNum = (string)dt.Rows[i]["BatchNum"];
                    infoLotto.WhsCode = (string)dt.Rows[i]["WhsCode"];

                    list = art.GetInfoLotto(infoLotto);

                    for(int j = 0; j < list.Count; j++)
                    {
                        InfoLotto info = list[j];
                        // Rows.Add() with no arguments creates and appends a row of default
                        // values. The row is then filled column by column from the returned
                        // InfoLotto.
                        DataRow row = dtRisultato.Rows.Add();
                        row["ItemCode"] = info.ItemCode;
                        row["BatchNum"] = info.BatchNum;
                        row["WhsCode"] = info.WhsCode;
                        row["Quantity"] = info.Quantity;
                        row["InDate"] = info.InDate;
                        row["ExpDate"] = info.ExpDate;
                        row["CreateDate"] = info.CreateDate;
                    }
                }

                arrDati = DataUtils.GetZipFromTable(dtRisultato);
                
            }
            catch (Exception ex)
            {
                Logger.Error("GetInfoLotto: Errore nel reperimento delle informazioni lotti ");
                Logger.Error(ex);
                throw new FaultException(ex.Message);
            }

            return arrDati;
        }

        /// <summary>
        /// Metodo per reperire le informazioni delle gestione seriali
        /// </summary>
        /// <param name="dati">parametri di controllo</param>
        /// <returns></returns>
        public Byte[] GetInfoSeriale(Byte[] dati)
        {
            Byte[] arrDati = null;

            try
            {
                // dati trasferiti => itm code; whscode
                DataTable dt = DataUtils.GetDataTableFromZipBytes(dati);

                List<InfoSeriale> list;
                // nome db
                string dbName = SessionManager.GetInstance().GetDBName(SessionManager.GetIncomingSessionID());

                ArticoliBL art = BLManager.GetInstance().GetBusinessManager<ArticoliBL>();
                art.SetDatabase(BelvaTro.Server.Utils.GetDataBase(dbName));

                // riempio la tabella da restituire ai client
                DataTable dtRisultato = new DataTable();
                // This follows the same pattern as GetInfoLotto but with five columns. Each input
                // row supplies only ItemCode and WhsCode, and every serial found for that pair
                // becomes one output row.
                dtRisultato.TableName = "PELBEVO_SERIALI";
                dtRisultato.Columns.Add("ItemCode", typeof(string));
                dtRisultato.Columns.Add("DistNumber", typeof(string));
                dtRisultato.Columns.Add("WhsCode", typeof(string));
                dtRisultato.Columns.Add("Quantity", typeof(decimal));
                dtRisultato.Columns.Add("CreateDate", typeof(DateTime));

                // itemCode and whsCode are declared outside the loop but reassigned from each row
                // before use, so no value carries over between rows.
                string itemCode = "";
                string whsCode = "";

                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    itemCode = (string)dt.Rows[i]["ItemCode"];
                    whsCode = (string)dt.Rows[i]["WhsCode"];

                    list = art.GetInfoSeriale(itemCode, whsCode);

                    for (int j = 0; j < list.Count; j++)
                    {
                        InfoSeriale info = list[j];
                        DataRow row = dtRisultato.Rows.Add();
                        row["ItemCode"] = info.ItemCode;
                        row["DistNumber"] = info.DistNumber;
                        row["WhsCode"] = info.WhsCode;
                        row["Quantity"] = info.Quantity;
                        row["CreateDate"] = info.CreateDate;
                    }
                }

                arrDati = DataUtils.GetZipFromTable(dtRisultato);

            }
            catch (Exception ex)
            {
                Logger.Error("GetInfoLotto: Errore nel reperimento delle informazioni seriali ");
                Logger.Error(ex);
                throw new FaultException(ex.Message);
            }

            return arrDati;
        }

        /// <summary>
        /// Metodo per reperire la giacenza di un articolo in un magazzino
        /// </summary>
        /// <param name="dati">parametri di controllo</param>
        /// <returns></returns>
        public decimal GetGiacenza(Byte[] dati)
        {
            decimal qta = 0;

            try
            {
                // dati trasferiti => itm code; whscode; indtag
                DataTable dt = DataUtils.GetDataTableFromZipBytes(dati);

                // IndTag is read and cast on every call even though only the SAPB1TAD branch uses
                // it. The column must therefore exist and hold a boxed int (not a long or DBNull)
                // for any add-on type, or the unboxing cast throws.
                string itemCode = (string)dt.Rows[0]["ItemCode"];
                string whsCode = (string)dt.Rows[0]["WhsCode"];
                int indTag = (int)dt.Rows[0]["IndTag"];


                // nome db
                string dbName = SessionManager.GetInstance().GetDBName(SessionManager.GetIncomingSessionID());

                ArticoliBL art = BLManager.GetInstance().GetBusinessManager<ArticoliBL>();
                art.SetDatabase(BelvaTro.Server.Utils.GetDataBase(dbName));

                // The database's add-on type chooses the query. For SAPB1TAD, IndTag and a true
                // flag go to GetGiazenzaByItem, whose argument order is item, IndTag, warehouse.
                // Any other type calls the variant that takes only item and warehouse.
                AddOnType type = BelvaTro.Server.Utils.GetAddOnType(dbName);

                if (type == AddOnType.SAPB1TAD)
                {
                    qta = art.GetGiazenzaByItem(itemCode, indTag, whsCode, true);
                }
                else
                {
                    qta = art.GetGiacenzaByItemSenzaTaglie(itemCode, whsCode);
                }
            }
            catch (Exception ex)
            {
                Logger.Error("GetGiacenza: Errore nel reperimento della giacenza ");
                Logger.Error(ex);
                throw new FaultException(ex.Message);
            }

            return qta;
        }

        /// <summary>
        /// Metodo per reperire la disponibilità di un articolo in un magazzino
        /// </summary>
        /// <param name="dati">parametri di controllo</param>
        /// <returns></returns>
        public decimal GetDisponibilita(Byte[] dati)
        {
            decimal qta = 0;

            try
            {
                // dati trasferiti => itm code; whscode; indtag
                DataTable dt = DataUtils.GetDataTableFromZipBytes(dati);

                // The payload is the same as in GetGiacenza: only the first row is read, and
                // IndTag must be a boxed int even when the add-on type discards it.
                string itemCode = (string)dt.Rows[0]["ItemCode"];
                string whsCode = (string)dt.Rows[0]["WhsCode"];
                int indTag = (int)dt.Rows[0]["IndTag"];

                // nome db
                string dbName = SessionManager.GetInstance().GetDBName(SessionManager.GetIncomingSessionID());

                ArticoliBL art = BLManager.GetInstance().GetBusinessManager<ArticoliBL>();
                art.SetDatabase(BelvaTro.Server.Utils.GetDataBase(dbName));

                AddOnType type = BelvaTro.Server.Utils.GetAddOnType(dbName);

                // Both branches call the same method. For other add-on types, -1 is passed in
                // place of the client's IndTag, so the client's value only reaches the business
                // layer for SAPB1TAD.
                if (type == AddOnType.SAPB1TAD)
                {
                    qta = art.GetDisponibilita(itemCode, whsCode, indTag);
                }
                else
                {
                    qta = art.GetDisponibilita(itemCode, whsCode, -1);
                }
            }
            catch (Exception ex)
            {
                Logger.Error("GetGiacenza: Errore nel reperimento della giacenza ");
                Logger.Error(ex);
                throw new FaultException(ex.Message);
            }

            return qta;
        }

        /// <summary>
        /// Metodo per verificare la giacenza di un articolo rispetto alla quantità richiesta
        /// </summary>
        /// <param name="dati">parametri di controllo</param>
        /// <returns></returns>
        public decimal CheckGiacenza(Byte[] dati)
        {
            decimal qta = 0;

            try
            {
                // dati trasferiti => itm code; whscode; indtag; quantity
                DataTable dt = DataUtils.GetDataTableFromZipBytes(dati);

                string itemCode = (string)dt.Rows[0]["ItemCode"];
                string whsCode = (string)dt.Rows[0]["WhsCode"];
                int indTag = (int)dt.Rows[0]["IndTag"];
                // Quantity must arrive as a boxed decimal. A double or int stored in the cell
                // fails the unboxing cast before any query runs.
                decimal quantity = (decimal)dt.Rows[0]["Quantity"];

                // nome db
                string dbName = SessionManager.GetInstance().GetDBName(SessionManager.GetIncomingSessionID());

                ArticoliBL art = BLManager.GetInstance().GetBusinessManager<ArticoliBL>();
                art.SetDatabase(BelvaTro.Server.Utils.GetDataBase(dbName));
                                
                // The returned decimal is whatever CheckGiacenza computes. This method makes no
                // comparison itself and, unlike GetGiacenza, does not consult the add-on type.
                qta = art.CheckGiacenza(itemCode, indTag, whsCode, quantity);                
            }
            catch (Exception ex)
            {
                Logger.Error("CheckGiacenza: Errore nella verifica della giacenza ");
                Logger.Error(ex);
                throw new FaultException(ex.Message);
            }

            return qta;
        }


        /// <summary>
        /// Metodo che restituisce un datatable contenente la giacenza del magazzino passato
        /// </summary>
        /// <param name="dati">codice del magazzino da verificare</param>
        /// <returns>i dati da inviare</returns>
        public Byte[] GetDTGiacenzaMagazzino(Byte[] dati)
        {
            try
            {
                string dbName = SessionManager.GetInstance().GetDBName(SessionManager.GetIncomingSessionID());
                int company = SessionManager.GetInstance().GetSOAID(SessionManager.GetIncomingSessionID());

                Services.ServiceManager.ConnectionServiceManager clientMgr = new BelvaTro.Services.ServiceManager.ConnectionServiceManager();
                BelvaTro.Services.Beans.DBConfiguration config = clientMgr.GetDBConfiguration(company, dbName);

                ArticoliBL art = BLManager.GetInstance().GetBusinessManager<ArticoliBL>();
                art.SetDatabase(BelvaTro.Server.Utils.GetDataBase(dbName));

                DataTable dt = DataUtils.GetDataTableFromZipBytes(dati);
                // Only WhsCode of the first row is used. Here the warehouse comes from the client,
                // not from config.Magazzino.
                string whscode = (string)dt.Rows[0]["WhsCode"];

                DataTable dtGiacenza = art.GetDTGiacenzaMagazzino(whscode);

                dtGiacenza.TableName = "GIACENZE";
                return DataUtils.GetZipFromTable(dtGiacenza);
            }
            catch (Exception ex)
            {
                Logger.Error("Errore nel reperimento della giacenza magazzino");
                Logger.Error(ex);
                throw new FaultException("Errore nel reperimento della giacenza magazzino");
            }
        }


        /// <summary>
        /// This overload covers the whole history up to today. It calls GetDTSituazStockDate with a
        /// fixed early start date and DateTime.Now.Date, which is today's date at midnight in the
        /// server's local time.
        /// </summary>
        public Byte[] GetDTSituazStock(string itemcode, string whscode, bool Liste)
        {
            return GetDTSituazStockDate(itemcode, whscode, Liste, new DateTime(1900, 1, 1), DateTime.Now.Date);
        }

        /// <summary>
        /// DataDa and DataA are passed through unchanged to the business layer, together with Liste
        /// and a fixed false flag in fifth position, in both branches.
        /// </summary>
        public Byte[] GetDTSituazStockDate(string itemcode, string whscode, bool Liste, DateTime DataDa, DateTime DataA)
        {
            try
            {
                string dbName = SessionManager.GetInstance().GetDBName(SessionManager.GetIncomingSessionID());
                int company = SessionManager.GetInstance().GetSOAID(SessionManager.GetIncomingSessionID());

                Services.ServiceManager.ConnectionServiceManager clientMgr = new BelvaTro.Services.ServiceManager.ConnectionServiceManager();
                BelvaTro.Services.Beans.DBConfiguration config = clientMgr.GetDBConfiguration(company, dbName);

                ArticoliBL art = BLManager.GetInstance().GetBusinessManager<ArticoliBL>();
                art.SetDatabase(BelvaTro.Server.Utils.GetDataBase(dbName));

                DataTable dt = null;
                AddOnType type = BelvaTro.Server.Utils.GetAddOnType(dbName);
                // SAPB1TAD databases use GetDTSituazioneStock. All others use the SenzaTaglie
                // variant with exactly the same arguments.
                if (type == AddOnType.SAPB1TAD)
                {
                    dt = art.GetDTSituazioneStock(itemcode, whscode, Liste, false, DataDa, DataA);
                }
                else
                {
                    dt = art.GetDTSituazioneStockSenzaTaglie(itemcode, whscode, Liste, false, DataDa, DataA);
                }

                // The table is renamed to STOCK before packing, whichever branch produced it.
                dt.TableName = "STOCK";
                return DataUtils.GetZipFromTable(dt);
            }
            catch (Exception ex)
            {
                Logger.Error("Errore nel reperimento della situazione stock");
                Logger.Error(ex);
                throw new FaultException("Errore nel reperimento della situazione stock");
            }
        }


        /// <summary>
        /// Metodo che restituisce un datatable contenente la giacenza degli articoli passati
        /// </summary>
        /// <param name="itemCodes">LEtterali degli articoli da verificare</param>
        /// <returns>i dati da inviare</returns>
        public Byte[] GetDTGiacenzaArticoloOrizzontale(string[] itemCodes)
        {
            try
            {
                string dbName = SessionManager.GetInstance().GetDBName(SessionManager.GetIncomingSessionID());
                int company = SessionManager.GetInstance().GetSOAID(SessionManager.GetIncomingSessionID());

                Services.ServiceManager.ConnectionServiceManager clientMgr = new BelvaTro.Services.ServiceManager.ConnectionServiceManager();
                BelvaTro.Services.Beans.DBConfiguration config = clientMgr.GetDBConfiguration(company, dbName);

                ArticoliBL art = BLManager.GetInstance().GetBusinessManager<ArticoliBL>();
                art.SetDatabase(BelvaTro.Server.Utils.GetDataBase(dbName));
                DataTable dt = null;

                AddOnType type = BelvaTro.Server.Utils.GetAddOnType(dbName);
                // This is the same add-on switch as in GetDTSituazStockDate. Non-SAPB1TAD
                // databases get the SenzaTaglie variant with the same itemCodes array.
                if (type == AddOnType.SAPB1TAD)
                {
                    dt = art.GetDTGiacenzaArticoloOrizzontale(itemCodes);
                }
                else
                {
                    dt = art.GetDTGiacenzaArticoloOrizzontaleSenzaTaglie(itemCodes);
                }

                dt.TableName = "GIACENZE";
                return DataUtils.GetZipFromTable(dt);
            }
            catch (Exception ex)
            {
                Logger.Error("Errore nel reperimento della giacenza");
                Logger.Error(ex);
                throw new FaultException("Errore nel reperimento della giacenza");
            }
        }


        /// <summary>
        /// Metodo che restituisce un datatable contenente la giacenza degli articoli passati
        /// </summary>
        /// <param name="dati">LEtterali degli articoli da verificare e utente</param>
        /// <returns>i dati da inviare</returns>
        public Byte[] GetDTGiacenzaArticoloOrizzontaleUsr(Byte[] dati)
        {
            try
            {
                string dbName = SessionManager.GetInstance().GetDBName(SessionManager.GetIncomingSessionID());
                int company = SessionManager.GetInstance().GetSOAID(SessionManager.GetIncomingSessionID());

                Services.ServiceManager.ConnectionServiceManager clientMgr = new BelvaTro.Services.ServiceManager.ConnectionServiceManager();
                BelvaTro.Services.Beans.DBConfiguration config = clientMgr.GetDBConfiguration(company, dbName);

                ArticoliBL art = BLManager.GetInstance().GetBusinessManager<ArticoliBL>();
                art.SetDatabase(BelvaTro.Server.Utils.GetDataBase(dbName));

                DataTable dta = DataUtils.GetDataTableFromZipBytes(dati);
                // ItemCodes is a single cell holding a whole string array, so the packed table
                // must carry an array-typed value there; anything else fails the cast. The user
                // name comes from the payload, not from the session.
                string[] itemCodes = (string[])dta.Rows[0]["ItemCodes"];
                string user = (string)dta.Rows[0]["user"];

                DataTable dt = null;

                AddOnType type = BelvaTro.Server.Utils.GetAddOnType(dbName);
                if (type == AddOnType.SAPB1TAD)
                {
                    dt = art.GetDTGiacenzaArticoloOrizzontale(itemCodes, user);
                }
                else
                {
                    dt = art.GetDTGiacenzaArticoloOrizzontaleSenzaTaglie(itemCodes, user);
                }

                dt.TableName = "GIACENZE";
                return DataUtils.GetZipFromTable(dt);
            }
            catch (Exception ex)
            {
                Logger.Error("Errore nel reperimento della giacenza");
                Logger.Error(ex);
                throw new FaultException("Errore nel reperimento della giacenza");
            }
        }

        /// <summary>
        /// Metodo che restituisce un datatable contenente la giacenza degli articoli passati
        /// </summary>
        /// <param name="dati">LEtterali degli articoli da verificare</param>
        /// <returns>i dati da inviare</returns>
        public Byte[] GetDTDatiGiacenzaByItemListSenzaTaglie(Byte[] dati)
        {
            try
            {
                string dbName = SessionManager.GetInstance().GetDBName(SessionManager.GetIncomingSessionID());
                int company = SessionManager.GetInstance().GetSOAID(SessionManager.GetIncomingSessionID());

                Services.ServiceManager.ConnectionServiceManager clientMgr = new BelvaTro.Services.ServiceManager.ConnectionServiceManager();
                BelvaTro.Services.Beans.DBConfiguration config = clientMgr.GetDBConfiguration(company, dbName);

                ArticoliBL art = BLManager.GetInstance().GetBusinessManager<ArticoliBL>();
                art.SetDatabase(BelvaTro.Server.Utils.GetDataBase(dbName));

                DataTable dta = DataUtils.GetDataTableFromZipBytes(dati);
                // The payload has the same shape as in GetDTGiacenzaArticoloOrizzontaleUsr, but
                // the column named whscode carries a warehouse code in place of the user.
                string[] itemCodes = (string[])dta.Rows[0]["ItemCodes"];
                string whscode = (string)dta.Rows[0]["whscode"];

                DataTable dt = new DataTable();

                AddOnType type = BelvaTro.Server.Utils.GetAddOnType(dbName);
                if (type == AddOnType.SAPB1TAD)
                {

                }
                else
                {
                    // For non-SAPB1TAD databases, the item list and warehouse go to
                    // GetDatiGiacenzaByItemListSenzaTaglie, whose table replaces the empty one
                    // created above.
                    dt = art.GetDatiGiacenzaByItemListSenzaTaglie(itemCodes, whscode);
                }

                dt.TableName = "GIACENZE";
                return DataUtils.GetZipFromTable(dt);
            }
            catch (Exception ex)
            {
                Logger.Error("Errore nel reperimento dei dati giacenza SAP");
                Logger.Error(ex);
                throw new FaultException("Errore nel reperimento dei dati giacenza SAP");
            }
        }

        /// <summary>
        /// Metodo che aggiorna lo stato di un pacchetto della tabella di comunicazione delle variazioni di pezzi
        /// </summary>
        /// <param name="dati">i parametri di controllo</param>
        /// <returns>indicazione dell'esito dell'operazioner</returns>
        public bool SetStatoPacchetto(Byte[] dati)
        {
            try
            {
                string dbName = SessionManager.GetInstance().GetDBName(SessionManager.GetIncomingSessionID());
                int company = SessionManager.GetInstance().GetSOAID(SessionManager.GetIncomingSessionID());

                Services.ServiceManager.ConnectionServiceManager clientMgr = new BelvaTro.Services.ServiceManager.ConnectionServiceManager();
                BelvaTro.Services.Beans.DBConfiguration config = clientMgr.GetDBConfiguration(company, dbName);

                // This method uses SchedulerUpdatesBL instead of ArticoliBL but follows the same
                // session and SetDatabase sequence.
                SchedulerUpdatesBL sched = BLManager.GetInstance().GetBusinessManager<SchedulerUpdatesBL>();
                sched.SetDatabase(BelvaTro.Server.Utils.GetDataBase(dbName));

                DataTable dta = DataUtils.GetDataTableFromZipBytes(dati);
                // ID must be a boxed int, and CAMPO and VALORE must be strings. The field name and
                // value are forwarded as they are, so SetStatoPacchetto alone decides how they are
                // applied.
                int id = (int)dta.Rows[0]["ID"];
                string campo = (string)dta.Rows[0]["CAMPO"];
                string valore = (string)dta.Rows[0]["VALORE"];

                bool aggiornato = false;

                // The boolean from the business layer is returned directly. A false result is not
                // turned into a fault; only exceptions are.
                aggiornato = sched.SetStatoPacchetto(id, campo, valore);

                return aggiornato;
            }
            catch (Exception ex)
            {
                Logger.Error("Errore nell'aggiornamento dello stato Pacchetto variazioni pezzi");
                Logger.Error(ex);
                throw new FaultException("Errore nell'aggiornamento dello stato Pacchetto variazioni pezzi");
            }
        }



        /// <summary>
        /// Metodo che restituisce un datatable contenente la giacenza dell'articolo passato
        /// </summary>
        /// <param name="dati">Letterale dell'articolo da verificare e utente</param>
        /// <returns>i dati da inviare</returns>
        public Byte[] GetDTGiacenzaArticoloUsr(Byte[] dati)
        {
            try
            {
                string dbName = SessionManager.GetInstance().GetDBName(SessionManager.GetIncomingSessionID());
                int company = SessionManager.GetInstance().GetSOAID(SessionManager.GetIncomingSessionID());

                Services.ServiceManager.ConnectionServiceManager clientMgr = new BelvaTro.Services.ServiceManager.ConnectionServiceManager();
                BelvaTro.Services.Beans.DBConfiguration config = clientMgr.GetDBConfiguration(company, dbName);

                ArticoliBL art = BLManager.GetInstance().GetBusinessManager<ArticoliBL>();
                art.SetDatabase(BelvaTro.Server.Utils.GetDataBase(dbName));

                DataTable dta = DataUtils.GetDataTableFromZipBytes(dati);
                string itemCode = (string)dta.Rows[0]["ItemCode"];
                string user = (string)dta.Rows[0]["user"];

                DataTable dt = null;

                AddOnType type = BelvaTro.Server.Utils.GetAddOnType(dbName);
                if (type == AddOnType.SAPB1TAD)
                {
                    // Only SAPB1TAD databases are queried. For any other add-on type, the client
                    // receives an empty table with no columns, still named GIACENZE.
                    dt = art.GetDTGiacenzaArticolo(itemCode, user);
                }
                else
                {
                    dt = new DataTable();
                }

                dt.TableName = "GIACENZE";
                return DataUtils.GetZipFromTable(dt);
            }
            catch (Exception ex)
            {
                Logger.Error("Errore nel reperimento della giacenza");
                Logger.Error(ex);
                throw new FaultException("Errore nel reperimento della giacenza");
            }
        }
    }
}
