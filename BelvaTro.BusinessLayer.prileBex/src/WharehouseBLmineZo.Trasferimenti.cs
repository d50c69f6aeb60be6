/*
 * Reconciles a pending record between warehouses and records the resulting stock movements in a
 * separate movements database. WriteRiscontro flags the pending row and calls WrtiteStockTransfer
 * when the SOAID warehouse and the arrival warehouse differ. It then archives the row and issues
 * transfer orders for the quantity differences. WrtiteStockTransfer can check stock first, writes
 * movement rows through the first WriteMovmineZo overload, registers them with RegistramineZo and
 * deletes the rows tagged with its tick. Both WriteMovmineZo overloads add a line's quantity into
 * an existing movement row's size column when getMovExist finds one, and insert a new row
 * otherwise.
 */
namespace BelvaTro.BusinessLayer._prileBex
{
    using global::BelvaTro.BusinessLayer.Server;
    using global::BelvaTro.BusinessObjects;
    using global::BelvaTro.Common.Logging;
    using Microsoft.Practices.EnterpriseLibrary.Data.Sql;
    using System;
    using System.Collections.Generic;
    using System.Configuration;
    using Microsoft.Practices.EnterpriseLibrary.Data;
    using System.Data;
    using System.Data.Common;
    using System.Data.SqlClient;

    using global::BelvaTro.Common.Business;
    using global::BelvaTro.BusinessLayer;

    public partial class WharehouseBLmineZo : WarehousesBL
    {
        /// <summary>
        /// Returns false only when a cross-warehouse stock transfer gives a result of zero or less.
        /// Header fields are read from the first row of testata, so an empty testata throws before
        /// this method writes anything.
        /// </summary>
        public override bool WriteRiscontro(DataTable testata, DataTable righe, int SOAID, string azienda, AddOnType addonType)
        {
            // ok starts true, so both the same-warehouse path and an archive step that only logs
            // still return true.
            bool ok = true;
            // The extension manager is pointed at this instance's database, so both warehouse
            // lookups read the same database that the updates below write to.
            var warehouseextbl = BLManager.GetInstance().GetBusinessManager<WareHouseExtBL>();
            warehouseextbl.SetDatabase(this.database);
            WarehouseExt WExtFrom = warehouseextbl.GetWarehouseExtFromSOAID(SOAID);
            // The arrival warehouse comes from ArrivoWhsCode in the first header row, while
            // WExtFrom is looked up by SOAID, so the two can name the same warehouse.
            WarehouseExt WExtTo = warehouseextbl.GetWarehouseExt(testata.Rows[0]["ArrivoWhsCode"].ToString());
            // Note falls back to an empty string when the column is missing or holds DBNull; the
            // direct cast requires a string value when one is present.
            string note = testata.Columns.Contains("Note") && (testata.Rows[0]["Note"] != DBNull.Value) ? (string)testata.Rows[0]["Note"] : "";
            int outDocNum = -1;
            int outNumIFT = -1;
            // docentry is the ID of the pending row; the cast requires Documento to be boxed as
            // int, and any other type throws InvalidCastException.
            int docentry = (int)testata.Rows[0]["Documento"];

            // The pending row is flagged TRATTATO = 'Y' before any transfer is tried, so it stays
            // flagged even if the transfer later fails or throws.
            string updateinLav = "UPDATE [4S_DA_RISCONTRARE] SET TRATTATO = 'Y'\r\n                              " +
                              "WHERE ID = " + docentry.ToString();
            this.database.ExecuteNonQuery(CommandType.Text, updateinLav);

            // brand and campAcquisti stay empty; arrayOutLineNumFrom is filled only through the
            // out parameter, which WrtiteStockTransfer sets to an empty dictionary.
            Dictionary<string, int> arrayOutLineNumFrom = null;
            var brand = "";
            var campAcquisti = "";

            // A stock transfer is written only when the warehouse codes differ. The arrival
            // warehouse is passed as the source parameter and the SOAID warehouse's code as WhsTo,
            // with "67" as object type and docentry as base entry.
            if (WExtFrom.WhsCode != WExtTo.WhsCode)
            {
                // trasferimento tra diversi magazzini

                // stocktransfer in partenza
                outNumIFT = WrtiteStockTransfer(WExtTo, WExtFrom.BpAssociato, WExtFrom.WhsCode, testata, righe, azienda,
                    out outDocNum, addonType, out arrayOutLineNumFrom, brand, campAcquisti, "67", docentry);
                // With a positive docentry, WrtiteStockTransfer returns 1 on success, -1 when
                // registration fails and 0 when no movement row was written; only 1 keeps ok true.
                ok = outNumIFT > 0;
            }
            else
            {
                // Same warehouse: no movement rows are written and ok stays true, so control goes
                // straight to archiving.
                outNumIFT = docentry;
            }

            if (ok)
            {
                // One batch copies the pending header into 4S_RISCONTRATI, then deletes it and its
                // detail rows from 4S_DARISCONTRARE_R; rowCount is whatever ExecuteNonQuery
                // reports for the whole batch.
                int rowCount = this.database.ExecuteNonQuery(CommandType.Text,
                    "INSERT INTO [4S_RISCONTRATI]\r\n                                 ([cd_magcap],[cd_tipdoc],[numdoc],[Collo],[datadoc],[cd_magDes])   \r\n                                    Select [cd_magcap],[cd_tipdoc],[numdoc],[Collo],[datadoc],[cd_magDes]    \r\n                                    FROM [4S_DA_RISCONTRARE] with (nolock) \r\n                                    WHERE ID = " + docentry.ToString() + ";\r\n                                    DELETE from [4S_DA_RISCONTRARE] WHERE ID = " + docentry.ToString() + ";\r\n                                    DELETE from [4S_DARISCONTRARE_R] WHERE DocEntry = " + docentry.ToString());
                // Zero or less means the batch reported no affected rows. The method then only
                // logs and skips the transfer orders, and it still returns ok.
                if (rowCount <= 0)
                {
                    Logger.Log("Il riscontro numero " + docentry.ToString() + " non è stato aggiornato correttamente");
                    Logger.Log("E' probabile che l'operazione venga ripetuta duplicando i documenti");
                }

                else
                {
                    // WExtLav is another reference to the arrival warehouse object.
                    WarehouseExt WExtLav = WExtTo;

                    // Rows are split before Qta is rewritten below. The arrays hold the same
                    // DataRow objects, so the orders receive the new Qta values from the loop.
                    // Rows where Qta equals QtaRiscontro fall into neither array.
                    DataRow[] rowsInOrdini = righe.Select("Qta > QtaRiscontro", "ItemCode");
                    DataRow[] rowsInOrdiniRettifica = righe.Select("Qta < QtaRiscontro", "ItemCode");
                    for (int i = 0; i <= righe.Rows.Count - 1; i++)
                    {
                        // Qta becomes the absolute difference. Qta 5 with QtaRiscontro 3 gives 2,
                        // and that row is in rowsInOrdini. Qta 2 with QtaRiscontro 6 gives 4, and
                        // that row is in rowsInOrdiniRettifica. Both values are parsed from their
                        // string form, so non-numeric text throws FormatException.
                        righe.Rows[i]["Qta"] = Math.Abs(double.Parse(righe.Rows[i]["QtaRiscontro"].ToString()) - double.Parse(righe.Rows[i]["Qta"].ToString()));
                    }

                    // For rows whose Qta was above QtaRiscontro, the order gets the arrival
                    // warehouse's BpAssociato and the SOAID warehouse's code.
                    if (rowsInOrdini.Length > 0)
                        // in Ordini Merce dal magazzino Commissione al magazzino Effettivo
                        WriteOrdineTrasferimento(global::SAPbobsCOM.BoYesNoEnum.tNO, WExtLav.BpAssociato, note, WExtFrom.WhsCode,
                            rowsInOrdini, azienda, addonType, brand, campAcquisti, "67", docentry, false);

                    // For rows whose Qta was below QtaRiscontro the roles swap: the SOAID
                    // warehouse's BpAssociato and the arrival warehouse's code.
                    if (rowsInOrdiniRettifica.Length > 0)
                        // carico sul magazzino arrivo
                        WriteOrdineTrasferimento(global::SAPbobsCOM.BoYesNoEnum.tNO, WExtFrom.BpAssociato, note, WExtLav.WhsCode,
                        rowsInOrdiniRettifica, azienda, addonType, brand, campAcquisti, "67", docentry, false);
                }
            }

            return ok;
        }


        /// <summary>
        /// The return value and docNum are always equal: 1, 0 or -1 as set below; outLineNum is
        /// always an empty dictionary. The whole body runs under lock(locker), so calls sharing
        /// that object write, register and delete their tagged rows one at a time.
        /// </summary>
        public override int WrtiteStockTransfer(WarehouseExt WExtFrom, string cardCode, string WhsTo,
            DataTable testata, DataTable righe, string azienda, out int docNum, AddOnType addonType, out Dictionary<string, int> outLineNum,
            string brand, string campAcquisti, string td1BaseObjType, int td1BaseDocEntry)
        {
            // The lock is released when an exception leaves the block, including the stock-check
            // throw below.
            lock (locker)
            {
                int lastDoc = 0;

                // Configuration keys are built from the catalog name in this.database's connection
                // string, so each catalog needs its own MINEZO and MINEZOMOV entries. A missing
                // entry makes the indexer return null, and reading ConnectionString then throws
                // NullReferenceException.
                SqlConnectionStringBuilder constrBuilder =
                    new SqlConnectionStringBuilder(this.database.ConnectionString);
                string constrChar = constrBuilder.InitialCatalog;
                string connectionString = ConfigurationManager.ConnectionStrings["MINEZO" + constrChar].ConnectionString;
                Database databaseMD = new SqlDatabase(connectionString);

                string connectionStringMov = ConfigurationManager.ConnectionStrings["MINEZOMOV" + constrChar].ConnectionString;
                Database databaseMovRetail = new SqlDatabase(connectionStringMov);

                // Validation errors left over from an earlier call are cleared.
                this.ValidationErrors.Clear();
                var artbl = BLManager.GetInstance().GetBusinessManager<ArticoliBL>();
                artbl.SetDatabase(this.database);

                // tick comes from the current time and tags every MovimentiRetail row inserted in
                // this call, so deleteMovRegistrati removes exactly the rows of this run.
                long tick = DateTime.Now.Ticks;
                #region controllo_Giacenza
                // The check runs whenever the header table has a CONTROLLOGIACENZA column,
                // whatever its value. Each row's Qta is compared with the stock reported for its
                // item, its INDTAG size and the source warehouse.
                if (testata.Columns.Contains("CONTROLLOGIACENZA"))
                {
                    foreach (var row in righe.Rows)
                    {
                        decimal giacenzaInput = new decimal();
                        var itemCode = (string)((DataRow)row)["ItemCode"];
                        var qta = double.Parse(((DataRow)row)["Qta"].ToString());
                        var TG = int.Parse(((DataRow)row)["INDTAG"].ToString());
                        giacenzaInput = artbl.GetGiazenzaByItem(itemCode, TG, WExtFrom.WhsCode, false);
                        // Stock 3 against Qta 5 throws with item and size in the message. The
                        // exception is not caught here or in WriteRiscontro, and no movement row
                        // has been written yet.
                        if (giacenzaInput < (decimal)qta)
                        {
                            throw new Exception("Giacenza mancante: Prodotto " + itemCode + ", taglia " + TG.ToString());
                        }
                    }
                }
                #endregion

                var numdoc = "-1";
                var collo = 0;
                // With a positive base entry, the document number and Collo come from that entry.
                // Otherwise numdoc is the header DocNum, or "0" when it is missing or null, and
                // collo stays 0.
                if (td1BaseDocEntry > 0)
                {
                    numdoc = this.GetNumDoc(td1BaseDocEntry);
                    collo = this.GetCollo(td1BaseDocEntry);
                }
                else
                    numdoc = testata.Columns.Contains("DocNum") && (testata.Rows[0]["DocNum"] != DBNull.Value) ? testata.Rows[0]["DocNum"].ToString() : "0";

                // The returned IDs are the movement rows that were inserted or added to. An empty
                // list means every line had zero quantity or the write was rolled back.
                List<int> listMovIdForTable4SRISCONTRATI = this.WriteMovmineZo(testata, righe, WExtFrom, WhsTo, numdoc, tick, collo);
                if (listMovIdForTable4SRISCONTRATI.Count > 0)
                {
                    // "67" is the object type passed to registration, the same value stored in
                    // ObjType on each row.
                    bool top = RegistramineZo(listMovIdForTable4SRISCONTRATI, "67");
                    if (top == true)
                    {
                        // After a successful registration the tagged rows are deleted and the
                        // result is 1.
                        lastDoc = 1;
                        deleteMovRegistrati(tick);
                    }
                    else
                    {
                        // A failed registration with a base entry deletes the tagged rows and
                        // returns -1. Without a base entry it returns 1 and the rows stay in
                        // MovimentiRetail.
                        if (td1BaseDocEntry > 0)
                        {
                            deleteMovRegistrati(tick);
                            lastDoc = -1;
                        }
                        else
                            lastDoc = 1;
                    }
                }
                else
                {
                    // Empty list: the result stays 0 and any rows still tagged with this tick are
                    // deleted.
                    deleteMovRegistrati(tick);
                }
                docNum = lastDoc;

                outLineNum = new Dictionary<string, int>();

                return lastDoc;

            }
        }        

        /// <summary>
        /// Deletes every MovimentiRetail row whose tick matches. Any exception, including a missing
        /// configuration entry, is only logged, so callers never see a cleanup failure.
        /// </summary>
        private void deleteMovRegistrati(long tick)
        {
            try
            {
                SqlConnectionStringBuilder constrBuilder =
                    new SqlConnectionStringBuilder(this.database.ConnectionString);
                string constrChar = constrBuilder.InitialCatalog;
                string connectionStringMov = ConfigurationManager.ConnectionStrings["MINEZOMOV" + constrChar].ConnectionString;
                Database databaseMovRetail = new SqlDatabase(connectionStringMov);

                string queryString = "DELETE FROM MovimentiRetail WHERE tick = " + tick.ToString() + " ";
                databaseMovRetail.ExecuteNonQuery(CommandType.Text, queryString);
            }
            catch (Exception Exc)
            {
                BelvaTro.Common.Logging.Logger.Log("Eccezione generata da deleteMovRegistrati: " + Exc.Message.ToString());
            }
        }

        /// <summary>
        /// Transactional overload used by WrtiteStockTransfer. All inserts and updates for righe
        /// run in one transaction on a new connection, which is committed at the end or rolled back
        /// on any exception; after a rollback an empty list is returned. The Collo argument is
        /// replaced by each row's Collo whenever righe has that column.
        /// </summary>
        public List<int> WriteMovmineZo(DataTable testata, DataTable righe, WarehouseExt WExtFrom, string WhsTo,
            string numdoc, long tick, int Collo)
        {
            List<int> listMovIDtoRegister = new List<int>();
            string Cd_MovR, Cd_MagNeg, Cd_MagDest, ItemCode;
            int congelamento, Tg, IDmov;

            // linenum counts inserted rows only, so a line merged into an existing row does not
            // advance NumRiga.
            int linenum = 0;
            string Cd_TipoDoc;
            string valuta, state, OAtyp;

            DateTime DataDoc = DateTime.MinValue;

            //ANCHE PER UNA SINGOLA LINEA COPIO GLI ATTRIBUTI DI UN ORDINE ACQUISTO SU 4S
            int NumOA, NRigaOA, FrazOA;

            SqlConnectionStringBuilder constrBuilder =
                new SqlConnectionStringBuilder(this.database.ConnectionString);
            string constrChar = constrBuilder.InitialCatalog;
            string connectionStringMov = ConfigurationManager.ConnectionStrings["MINEZOMOV" + constrChar].ConnectionString;
            Database databaseMovRetail = new SqlDatabase(connectionStringMov);

            string queryValue = "";
            string queryValueUpdate = "";

            // The connection opened here is closed in finally, whether the writes succeed or fail.
            DbConnection dbConnection = databaseMovRetail.CreateConnection();
            dbConnection.Open();
            DbTransaction dbTransaction = dbConnection.BeginTransaction();
            {
                try
                {
                    // Prepara la query per l'inserimento dei movimenti
                    using (DbCommand dbCommand = dbConnection.CreateCommand())
                    {
                        // Every parameter is declared once and stays on the reused command for
                        // both the UPDATE and the INSERT texts set below.
                        databaseMovRetail.AddInParameter(dbCommand, "Cd_MovR", DbType.String);
                        databaseMovRetail.AddInParameter(dbCommand, "Cd_MagNeg", DbType.String);
                        databaseMovRetail.AddInParameter(dbCommand, "Cd_MagDest", DbType.String);
                        databaseMovRetail.AddInParameter(dbCommand, "ObjType", DbType.String);
                        databaseMovRetail.AddInParameter(dbCommand, "NumDoc", DbType.String);
                        databaseMovRetail.AddInParameter(dbCommand, "NumRiga", DbType.String);
                        databaseMovRetail.AddInParameter(dbCommand, "DataDoc", DbType.DateTime);
                        databaseMovRetail.AddInParameter(dbCommand, "Id_BarCode", DbType.Int32);
                        databaseMovRetail.AddInParameter(dbCommand, "Cd_TipoDoc", DbType.String);
                        databaseMovRetail.AddInParameter(dbCommand, "Valuta", DbType.String);
                        databaseMovRetail.AddInParameter(dbCommand, "Cambio", DbType.Decimal);
                        databaseMovRetail.AddInParameter(dbCommand, "tick", DbType.Int64);
                        databaseMovRetail.AddInParameter(dbCommand, "NumOA", DbType.Int32);
                        databaseMovRetail.AddInParameter(dbCommand, "NRigaOA", DbType.Int32);
                        databaseMovRetail.AddInParameter(dbCommand, "FrazOA", DbType.Int32);
                        databaseMovRetail.AddInParameter(dbCommand, "Collo", DbType.Int32);
                        databaseMovRetail.AddInParameter(dbCommand, "Tg", DbType.Int32);
                        databaseMovRetail.AddInParameter(dbCommand, "ValTg", DbType.Decimal);
                        databaseMovRetail.AddInParameter(dbCommand, "ID", DbType.Int32);

                        // Causale and DataDoc are read once from the first header row; DataDoc
                        // must be a DateTime when present.
                        Cd_TipoDoc = testata.Columns.Contains("Causale") && (testata.Rows[0]["Causale"] != DBNull.Value) ? testata.Rows[0]["Causale"].ToString() : "";
                        DataDoc = testata.Columns.Contains("DataDoc") && (testata.Rows[0]["DataDoc"] != DBNull.Value) ? (DateTime)testata.Rows[0]["DataDoc"] : DateTime.MinValue;
                        foreach (DataRow row in righe.Rows)
                        {
                            // Per-row values are reset at the start of each row so nothing carries
                            // over from the previous line.
                            Cd_MovR = "";
                            Cd_MagNeg = "";
                            Cd_MagDest = "";
                            ItemCode = "";
                            Tg = -1;
                            congelamento = 0;
                            decimal ValTg = new decimal();
                            IDmov = -1;

                            var objType = "67";
                            state = numdoc;
                            valuta = "EUR";
                            decimal cambio = 1;

                            NumOA = 0;
                            NRigaOA = 0;
                            FrazOA = 0;

                            // The movement code is the header Causale when it is not blank.
                            // Otherwise it is "SV" if the header has a RISCMERCE column and "TF"
                            // if not. OAtyp is stored in both Cd_MovR and Cd_TipoDoc.
                            if (testata.Columns.Contains("RISCMERCE"))
                            {
                                if (Cd_TipoDoc.Trim() != "")
                                    OAtyp = Cd_TipoDoc;
                                else
                                    OAtyp = "SV";
                            }
                            else
                            {
                                // in arrivo dal fornitore
                                if (Cd_TipoDoc.Trim() != "")
                                    OAtyp = Cd_TipoDoc;
                                else
                                    OAtyp = "TF";
                            }

                            // ItemCode must be a string and is later parsed as the integer
                            // Id_BarCode; the size index comes from INDTAG and must be boxed as
                            // int.
                            ItemCode = (string)row["ItemCode"];
                            Cd_MagDest = WhsTo;
                            Cd_MagNeg = WExtFrom.WhsCode;

                            Tg = (int)row["INDTAG"];
                            // Qta must be int or decimal. Any other type, such as double, throws
                            // InvalidCastException and rolls back the whole transaction.
                            // Convert.ToInt32 on a decimal rounds to the nearest integer with ties
                            // to even: 2.5 gives 2 and 3.5 gives 4.
                            if (row["Qta"].GetType() == typeof(int))
                                congelamento = Convert.ToInt32((int)row["Qta"]);
                            else
                                congelamento = Convert.ToInt32((decimal)row["Qta"]);

                            ValTg = 0;
                            // The sign of Qta is dropped, so -4 is stored as 4.
                            congelamento = Math.Abs(congelamento);

                            // These columns are optional; when present they must hold int values.
                            if (row.Table.Columns.Contains("NumOA"))
                                NumOA = (int)row["NumOA"];

                            if (row.Table.Columns.Contains("NRigaOA"))
                                NRigaOA = (int)row["NRigaOA"];

                            if (row.Table.Columns.Contains("FrazOA"))
                                FrazOA = (int)row["FrazOA"];

                            if (row.Table.Columns.Contains("Collo"))
                                Collo = (int)row["Collo"];

                            // Lines with zero quantity are skipped entirely and add no ID.
                            if (congelamento != 0)
                            {
                                // getMovExist looks for a row matching item, both warehouses,
                                // movement code, tick, object type "67" and Collo. A positive ID
                                // means the quantity is added to that row.
                                IDmov = getMovExist(ItemCode, Cd_MagNeg, Cd_MagDest, OAtyp, databaseMovRetail, tick, "67", Collo);
                                if (IDmov > 0)
                                {
                                    //AGGIUNGO LA QUANTITA AL MOVIMENTO ESISTENTE
                                    queryValueUpdate = "UPDATE [MovimentiRetail]\r\n                                             SET [Tg" + Tg.ToString() + "] = [Tg" + Tg.ToString() + "] + @Tg, [ValTg" + Tg.ToString() + "] = @ValTg      \r\n                                             WHERE ID = @ID ";
                                    // The column name is built from Tg: Tg 3 adds @Tg to [Tg3] and
                                    // sets [ValTg3] to @ValTg, which is always 0 here.
                                    dbCommand.CommandText = queryValueUpdate;
                                    databaseMovRetail.SetParameterValue(dbCommand, "Tg", congelamento);
                                    databaseMovRetail.SetParameterValue(dbCommand, "ValTg", ValTg);
                                    databaseMovRetail.SetParameterValue(dbCommand, "ID", IDmov);
                                    databaseMovRetail.ExecuteNonQuery(dbCommand, dbTransaction);
                                    // Each ID is listed once, even when several lines are merged
                                    // into the same row.
                                    if (!listMovIDtoRegister.Contains(IDmov))
                                        listMovIDtoRegister.Add(IDmov);
                                }
                                else
                                {
                                    // linenum becomes this inserted row's NumRiga.
                                    linenum += 1;

                                    // The loop below completes the VALUES list with 30 size pairs.
                                    // Position Tg gets @Tg and @ValTg, and every other pair gets 0
                                    // and 0, so with Tg 2 the tail reads ",0 ,0 ,@Tg ,@ValTg ,0 ,0
                                    // ...". A Tg outside 1 to 30 still inserts a row, with every
                                    // size at 0.
                                    queryValue = "INSERT INTO [MovimentiRetail]\r\n                                               ([Cd_MovR],[Cd_MagNeg],[Cd_MagDest],[ObjType],[NumDoc],[NumRiga],[DataDoc],[Id_BarCode] ,[Cd_TipoDoc],[Valuta],[Cambio],[Tick]\r\n                                               ,[NumOA],[NRigaOA],[FrazOA],[Collo]\r\n                                               ,[Tg1],[ValTg1],[Tg2],[ValTg2],[Tg3],[ValTg3],[Tg4],[ValTg4],[Tg5],[ValTg5],[Tg6],[ValTg6],[Tg7],[ValTg7],[Tg8],[ValTg8],[Tg9],[ValTg9]\r\n                                               ,[Tg10],[ValTg10],[Tg11],[ValTg11],[Tg12],[ValTg12],[Tg13],[ValTg13],[Tg14],[ValTg14],[Tg15],[ValTg15]\r\n                                               ,[Tg16],[ValTg16],[Tg17],[ValTg17],[Tg18],[ValTg18],[Tg19],[ValTg19],[Tg20],[ValTg20],[Tg21],[ValTg21]\r\n                                               ,[Tg22],[ValTg22],[Tg23],[ValTg23],[Tg24],[ValTg24],[Tg25],[ValTg25],[Tg26],[ValTg26],[Tg27],[ValTg27],[Tg28],[ValTg28],[Tg29],[ValTg29],[Tg30] ,[ValTg30]                                                           \r\n                                               )\r\n                                             VALUES\r\n                                               (@Cd_MovR, @Cd_MagNeg, @Cd_MagDest, @ObjType, @NumDoc, @NumRiga, @DataDoc, @Id_BarCode, @Cd_TipoDoc, @Valuta, @Cambio, @tick, @NumOA, @NRigaOA, @FrazOA, @Collo\r\n                                              ";
                                    for (int i = 1; i <= 30; i++)
                                    {
                                        if (i == Tg)
                                        {
                                            queryValue = queryValue + " ,@Tg ";
                                            queryValue = queryValue + " ,@ValTg ";
                                        }
                                        else
                                        {
                                            queryValue = queryValue + " ,0 ,0 ";
                                        }
                                    }
                                    // SCOPE_IDENTITY returns the identity created by this INSERT
                                    // in the same batch, and ExecuteScalar reads it back as the
                                    // new ID.
                                    queryValue = queryValue + " ) SELECT SCOPE_IDENTITY() AS IDmov ";

                                    dbCommand.CommandText = queryValue;
                                    databaseMovRetail.SetParameterValue(dbCommand, "Cd_MovR", OAtyp);
                                    databaseMovRetail.SetParameterValue(dbCommand, "Cd_MagNeg", Cd_MagNeg);
                                    databaseMovRetail.SetParameterValue(dbCommand, "Cd_MagDest", Cd_MagDest);
                                    databaseMovRetail.SetParameterValue(dbCommand, "ObjType", objType);
                                    databaseMovRetail.SetParameterValue(dbCommand, "NumDoc", numdoc);
                                    databaseMovRetail.SetParameterValue(dbCommand, "NumRiga", linenum.ToString());
                                    // A missing header DataDoc (MinValue) is replaced by today's
                                    // date.
                                    if (DataDoc != DateTime.MinValue)
                                        databaseMovRetail.SetParameterValue(dbCommand, "DataDoc", DataDoc);
                                    else
                                        databaseMovRetail.SetParameterValue(dbCommand, "DataDoc", DateTime.Today);
                                    // ItemCode must be numeric text; otherwise FormatException
                                    // rolls back every row written so far.
                                    databaseMovRetail.SetParameterValue(dbCommand, "Id_BarCode", int.Parse(ItemCode));
                                    databaseMovRetail.SetParameterValue(dbCommand, "Cd_TipoDoc", OAtyp);
                                    databaseMovRetail.SetParameterValue(dbCommand, "Valuta", valuta);
                                    databaseMovRetail.SetParameterValue(dbCommand, "Cambio", cambio);
                                    databaseMovRetail.SetParameterValue(dbCommand, "tick", tick);

                                    databaseMovRetail.SetParameterValue(dbCommand, "NumOA", NumOA);
                                    databaseMovRetail.SetParameterValue(dbCommand, "NRigaOA", NRigaOA);
                                    databaseMovRetail.SetParameterValue(dbCommand, "FrazOA", FrazOA);
                                    databaseMovRetail.SetParameterValue(dbCommand, "Collo", Collo);

                                    databaseMovRetail.SetParameterValue(dbCommand, "Tg", congelamento);
                                    databaseMovRetail.SetParameterValue(dbCommand, "ValTg", ValTg);

                                    // The new ID is parsed from the scalar's string form.
                                    IDmov = int.Parse(databaseMovRetail.ExecuteScalar(dbCommand, dbTransaction).ToString());
                                    if (IDmov > 0)
                                    {
                                        listMovIDtoRegister.Add(IDmov);
                                    }
                                }
                            }
                        }
                    }
                    // The commit runs only after every line has succeeded, so the rows of one call
                    // are kept together or not at all.
                    dbTransaction.Commit();
                }
                catch (Exception Exc)
                {
                    // On failure the list is emptied, so WrtiteStockTransfer sees no movement rows
                    // and returns 0.
                    listMovIDtoRegister = new List<int>();
                    dbTransaction.Rollback();
                    BelvaTro.Common.Logging.Logger.Log("Eccezione generata da WriteMovmineZo: " + Exc.Message.ToString());
                }
                finally
                {
                    // Close and Dispose run on both the commit and the rollback path.
                    dbConnection.Close();
                    dbConnection.Dispose();
                }
            }


            return listMovIDtoRegister;
        }

        /// <summary>
        /// Overload with a caller-supplied ObjType and a single warehouse code. Each statement runs
        /// on its own through the Database object, so an exception leaves earlier rows in place and
        /// reaches the caller. For every inserted row the destination is empty, NumDoc is "-1" and
        /// DataDoc is today.
        /// </summary>
        public List<int> WriteMovmineZo(DataTable testata, DataTable righe, string WExtFrom, long tick, string ObjType)
        {
            List<int> listMovIDtoRegister = new List<int>();
            string Cd_MovR, Cd_MagNeg, Cd_MagDest, ItemCode;
            int congelamento, Tg, IDmov;

            int linenum = 0;
            string Cd_TipoDoc;
            string valuta, state;

            DateTime DataDoc = DateTime.MinValue;

            //ANCHE PER UNA SINGOLA LINEA COPIO GLI ATTRIBUTI DI UN ORDINE ACQUISTO SU 4S
            int NumOA, NRigaOA, FrazOA, Collo;

            SqlConnectionStringBuilder constrBuilder =
                new SqlConnectionStringBuilder(this.database.ConnectionString);
            string constrChar = constrBuilder.InitialCatalog;
            string connectionStringMov = ConfigurationManager.ConnectionStrings["MINEZOMOV" + constrChar].ConnectionString;
            Database databaseMovRetail = new SqlDatabase(connectionStringMov);

            string queryValue = "";
            string queryValueUpdate = "";

            // Prepara la query per l'inserimento dei movimenti
            using (DbCommand dbCommand = databaseMovRetail.GetSqlStringCommand("*"))
            {
                databaseMovRetail.AddInParameter(dbCommand, "Cd_MovR", DbType.String);
                databaseMovRetail.AddInParameter(dbCommand, "Cd_MagNeg", DbType.String);
                databaseMovRetail.AddInParameter(dbCommand, "Cd_MagDest", DbType.String);
                databaseMovRetail.AddInParameter(dbCommand, "ObjType", DbType.String);
                databaseMovRetail.AddInParameter(dbCommand, "NumDoc", DbType.String);
                databaseMovRetail.AddInParameter(dbCommand, "NumRiga", DbType.String);
                databaseMovRetail.AddInParameter(dbCommand, "DataDoc", DbType.DateTime);
                databaseMovRetail.AddInParameter(dbCommand, "Id_BarCode", DbType.Int32);
                databaseMovRetail.AddInParameter(dbCommand, "Cd_TipoDoc", DbType.String);
                databaseMovRetail.AddInParameter(dbCommand, "Valuta", DbType.String);
                databaseMovRetail.AddInParameter(dbCommand, "Cambio", DbType.Decimal);
                databaseMovRetail.AddInParameter(dbCommand, "tick", DbType.Int64);
                databaseMovRetail.AddInParameter(dbCommand, "NumOA", DbType.Int32);
                databaseMovRetail.AddInParameter(dbCommand, "NRigaOA", DbType.Int32);
                databaseMovRetail.AddInParameter(dbCommand, "FrazOA", DbType.Int32);
                databaseMovRetail.AddInParameter(dbCommand, "Collo", DbType.Int32);
                databaseMovRetail.AddInParameter(dbCommand, "Tg", DbType.Int32);
                databaseMovRetail.AddInParameter(dbCommand, "ValTg", DbType.Decimal);
                databaseMovRetail.AddInParameter(dbCommand, "ID", DbType.Int32);

                // Causale is read once from the first header row and is empty when the column is
                // missing or null.
                Cd_TipoDoc = testata.Columns.Contains("Causale") && (testata.Rows[0]["Causale"] != DBNull.Value) ? testata.Rows[0]["Causale"].ToString() : "";
                {
                    foreach (DataRow row in righe.Rows)
                    {

                        Cd_MovR = "";
                        Cd_MagNeg = "";
                        Cd_MagDest = "";
                        ItemCode = "";
                        Tg = -1;
                        congelamento = 0;
                        decimal ValTg = new decimal();
                        IDmov = -1;

                        // state stays "-1" and is stored as NumDoc for every inserted row.
                        state = "-1";
                        valuta = "EUR";
                        decimal cambio = 1;

                        NumOA = 0;
                        NRigaOA = 0;
                        FrazOA = 0;
                        // Collo defaults to 0 for each row unless righe has a Collo column.
                        Collo = 0;

                        // For CONSINTERNO and CARICOINTERNO headers a non-blank Causale wins, with
                        // defaults "CI" and "EI". For CAMBIOTAGLIA the code is "CI" when ObjType
                        // is "60" and "EI" otherwise, and Causale is ignored. With none of the
                        // three columns the code is empty.
                        if (testata.Columns.Contains("CONSINTERNO"))
                        {
                            if (Cd_TipoDoc.Trim() != "")
                                Cd_MovR = Cd_TipoDoc;
                            else
                                Cd_MovR = "CI";
                        }
                        else if (testata.Columns.Contains("CARICOINTERNO"))
                        {
                            if (Cd_TipoDoc.Trim() != "")
                                Cd_MovR = Cd_TipoDoc;
                            else
                                Cd_MovR = "EI";
                        }
                        else if (testata.Columns.Contains("CAMBIOTAGLIA"))
                        {

                            if (ObjType == "60")//sono in entrata
                                Cd_MovR = "CI";
                            else
                                Cd_MovR = "EI";
                        }
                        else
                        {
                            Cd_MovR = "";
                        }

                        // Here the size index comes from U_INDTAG, not INDTAG, and must be boxed
                        // as int.
                        ItemCode = (string)row["ItemCode"];
                        Cd_MagNeg = WExtFrom;
                        Cd_MagDest = "";

                        Tg = (int)row["U_INDTAG"];
                        // Quantity comes from Qta when that column exists and is not null,
                        // otherwise from Quantity; either must be int or decimal, or the cast
                        // throws.
                        if (row.Table.Columns.Contains("Qta") && (row["Qta"] != DBNull.Value))
                        {
                            if (row["Qta"].GetType() == typeof(int))
                                congelamento = Convert.ToInt32((int)row["Qta"]);
                            else
                                congelamento = Convert.ToInt32((decimal)row["Qta"]);
                        }
                        else
                        {
                            if (row["Quantity"].GetType() == typeof(int))
                                congelamento = Convert.ToInt32((int)row["Quantity"]);
                            else
                                congelamento = Convert.ToInt32((decimal)row["Quantity"]);
                        }

                        ValTg = 0;
                        congelamento = Math.Abs(congelamento);

                        if (row.Table.Columns.Contains("NumOA"))
                            NumOA = (int)row["NumOA"];

                        if (row.Table.Columns.Contains("NRigaOA"))
                            NRigaOA = (int)row["NRigaOA"];

                        if (row.Table.Columns.Contains("FrazOA"))
                            FrazOA = (int)row["FrazOA"];

                        if (row.Table.Columns.Contains("Collo"))
                            Collo = (int)row["Collo"];

                        if (congelamento != 0)
                        {
                            // A positive ID from getMovExist, which also matches on the caller's
                            // ObjType, means the quantity is added to that row.
                            IDmov = getMovExist(ItemCode, Cd_MagDest, Cd_MagNeg, Cd_MovR, databaseMovRetail, tick, ObjType, Collo);
                            if (IDmov > 0)
                            {
                                //AGGIUNGO LA QUANTITA AL MOVIMENTO ESISTENTE
                                queryValueUpdate = "UPDATE [MovimentiRetail]\r\n                                             SET [Tg" + Tg.ToString() + "] = [Tg" + Tg.ToString() + "] + @Tg, [ValTg" + Tg.ToString() + "] = @ValTg      \r\n                                             WHERE ID = @ID ";
                                // Same size-column update as the other overload, but with no
                                // transaction it takes effect as soon as it runs.
                                dbCommand.CommandText = queryValueUpdate;
                                databaseMovRetail.SetParameterValue(dbCommand, "Tg", congelamento);
                                databaseMovRetail.SetParameterValue(dbCommand, "ValTg", ValTg);
                                databaseMovRetail.SetParameterValue(dbCommand, "ID", IDmov);
                                databaseMovRetail.ExecuteNonQuery(dbCommand);
                                if (!listMovIDtoRegister.Contains(IDmov))
                                    listMovIDtoRegister.Add(IDmov);
                            }
                            else
                            {
                                linenum += 1;

                                // The 30 size pairs are appended exactly as in the other overload:
                                // only position Tg carries @Tg and @ValTg.
                                queryValue = "INSERT INTO [MovimentiRetail]\r\n                                               ([Cd_MovR],[Cd_MagNeg],[Cd_MagDest],[ObjType],[NumDoc],[NumRiga],[DataDoc],[Id_BarCode] ,[Cd_TipoDoc],[Valuta],[Cambio],[Tick]\r\n                                               ,[NumOA],[NRigaOA],[FrazOA],[Collo]                                               \r\n                                               ,[Tg1],[ValTg1],[Tg2],[ValTg2],[Tg3],[ValTg3],[Tg4],[ValTg4],[Tg5],[ValTg5],[Tg6],[ValTg6],[Tg7],[ValTg7],[Tg8],[ValTg8],[Tg9],[ValTg9]\r\n                                               ,[Tg10],[ValTg10],[Tg11],[ValTg11],[Tg12],[ValTg12],[Tg13],[ValTg13],[Tg14],[ValTg14],[Tg15],[ValTg15]\r\n                                               ,[Tg16],[ValTg16],[Tg17],[ValTg17],[Tg18],[ValTg18],[Tg19],[ValTg19],[Tg20],[ValTg20],[Tg21],[ValTg21]\r\n                                               ,[Tg22],[ValTg22],[Tg23],[ValTg23],[Tg24],[ValTg24],[Tg25],[ValTg25],[Tg26],[ValTg26],[Tg27],[ValTg27],[Tg28],[ValTg28],[Tg29],[ValTg29],[Tg30] ,[ValTg30]                                                           \r\n                                               )\r\n                                             VALUES\r\n                                               (@Cd_MovR, @Cd_MagNeg, @Cd_MagDest, @ObjType, @NumDoc, @NumRiga, @DataDoc, @Id_BarCode, @Cd_TipoDoc, @Valuta, @Cambio, @tick, @NumOA, @NRigaOA, @FrazOA, @Collo\r\n                                              ";
                                for (int i = 1; i <= 30; i++)
                                {
                                    if (i == Tg)
                                    {
                                        queryValue = queryValue + " ,@Tg ";
                                        queryValue = queryValue + " ,@ValTg ";
                                    }
                                    else
                                    {
                                        queryValue = queryValue + " ,0 ,0 ";
                                    }
                                }
                                queryValue = queryValue + " ) SELECT SCOPE_IDENTITY() AS IDmov ";

                                dbCommand.CommandText = queryValue;
                                databaseMovRetail.SetParameterValue(dbCommand, "Cd_MovR", Cd_MovR);
                                databaseMovRetail.SetParameterValue(dbCommand, "Cd_MagNeg", Cd_MagNeg);
                                databaseMovRetail.SetParameterValue(dbCommand, "Cd_MagDest", Cd_MagDest);
                                databaseMovRetail.SetParameterValue(dbCommand, "ObjType", ObjType);
                                databaseMovRetail.SetParameterValue(dbCommand, "NumDoc", state);
                                databaseMovRetail.SetParameterValue(dbCommand, "NumRiga", linenum.ToString());
                                // DataDoc is always today's date here; the header is not
                                // consulted.
                                databaseMovRetail.SetParameterValue(dbCommand, "DataDoc", DateTime.Today);
                                databaseMovRetail.SetParameterValue(dbCommand, "Id_BarCode", int.Parse(ItemCode));
                                databaseMovRetail.SetParameterValue(dbCommand, "Cd_TipoDoc", Cd_MovR);
                                databaseMovRetail.SetParameterValue(dbCommand, "Valuta", valuta);
                                databaseMovRetail.SetParameterValue(dbCommand, "Cambio", cambio);
                                databaseMovRetail.SetParameterValue(dbCommand, "tick", tick);

                                databaseMovRetail.SetParameterValue(dbCommand, "NumOA", NumOA);
                                databaseMovRetail.SetParameterValue(dbCommand, "NRigaOA", NRigaOA);
                                databaseMovRetail.SetParameterValue(dbCommand, "FrazOA", FrazOA);
                                databaseMovRetail.SetParameterValue(dbCommand, "Collo", Collo);


                                databaseMovRetail.SetParameterValue(dbCommand, "Tg", congelamento);
                                databaseMovRetail.SetParameterValue(dbCommand, "ValTg", ValTg);

                                // ExecuteScalar runs without a transaction, so each inserted row
                                // is kept even if a later line throws.
                                IDmov = int.Parse(databaseMovRetail.ExecuteScalar(dbCommand).ToString());
                                if (IDmov > 0)
                                {
                                    listMovIDtoRegister.Add(IDmov);
                                }
                            }
                        }
                    }
                }
            }
            // The list holds each inserted or merged row ID once, in the order first touched.
            return listMovIDtoRegister;
        }
    }
}
