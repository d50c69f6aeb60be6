/*
 * Saves a whole inventory session to four tables through one connection and one transaction: a
 * header, the item lines, the per-scan details and the imported counts. For each header row the
 * method writes the header, then every row of each of the three line tables. Each write is an
 * UPDATE if the matching CheckInventario_* lookup returns any rows and an INSERT otherwise. Each
 * line's on-hand quantity is read through getInventoryForItem before it is written. Any exception
 * rolls back every write made so far and is rethrown, and the connection is closed on both paths.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using BelvaTro.BusinessLayer.Server;
using BelvaTro.BusinessObjects;
using BelvaTro.Common;

namespace BelvaTro.BusinessLayer._prileBex
{
    public partial class WharehouseBLmineZo : WarehousesBL
    {
        /// <summary>
        /// Header, item lines, scan details and imported counts are all written through one
        /// transaction, so they are saved together or not at all. Returns true only after a commit,
        /// and with no rows in testata it writes nothing.
        /// </summary>
        public override bool WriteInventario(DataTable testata, DataTable righe_R, DataTable righe_D, DataTable imp, int SOAID, string azienda, AddOnType addonType)
        {
            // Only set to true after Commit succeeds; because failures are rethrown, a normal
            // return always yields true.
            bool flg = false;
            string stm = "";

            // The method opens and owns this connection itself, so every command below must be
            // passed the transaction begun on it.
            DbConnection conn = database.CreateConnection();
            conn.Open();
            DbTransaction trans = conn.BeginTransaction();

            try
            {

                // Every pass of this loop also writes all rows of righe_R, righe_D and imp, so
                // with two header rows each line table is written twice, and the second pass
                // updates what the first inserted.
                for (int i = 0; i < testata.Rows.Count; i++)
                {
                    // Upsert decision: any row returned for this ID selects UPDATE, an empty
                    // result selects INSERT.
                    if (CheckInventario_T((Int32)testata.Rows[i]["ID"]).Rows.Count > 0)
                    {
                        stm = " UPDATE [dbo].[PELBEVO_INVENTARIO_T] " +
                               " SET [DataInv] = @DataInv, [DataChiusura] = @DataChiusura, [whscode] = @whscode, [stato] = @stato, " +
                               " [Description] = @Description, [AllChecked] = @AllChecked, [filtro] = @filtro, [InvRepDiff] = @InvRepDiff " +
                               " where ID = @ID";
                    }
                    else
                    {
                        // The INSERT lists no ID column, so the ID bound below is only used by the
                        // UPDATE's WHERE clause.
                        stm = "INSERT INTO [dbo].[PELBEVO_INVENTARIO_T]" +
                               "([DataInv], [DataChiusura], [whscode], [stato], [Description], [AllChecked], [filtro], [InvRepDiff])" +
                               " VALUES" +
                               "(@DataInv, @DataChiusura,@whscode, @stato, @Description, @AllChecked, @filtro, @InvRepDiff )";

                    }


                    using (DbCommand dbCommand = database.GetSqlStringCommand(stm))
                    {


                        // A DBNull in any column cast directly below throws InvalidCastException,
                        // which lands in the catch and rolls everything back.
                        database.AddInParameter(dbCommand, "ID", DbType.Int32, (Int32)testata.Rows[i]["ID"]);
                        database.AddInParameter(dbCommand, "whscode", DbType.String, (string)testata.Rows[i]["whscode"]);
                        database.AddInParameter(dbCommand, "stato", DbType.String, (string)testata.Rows[i]["stato"]);
                        database.AddInParameter(dbCommand, "Description", DbType.String, (string)testata.Rows[i]["Description"]);

                        // A null DataInv is written as DateTime.MinValue rather than as a database
                        // null.
                        database.AddInParameter(dbCommand, "DataInv", DbType.DateTime, testata.Rows[i]["DataInv"] != DBNull.Value ? (DateTime)testata.Rows[i]["DataInv"] : DateTime.MinValue);
                        // DataChiusura is passed as the raw cell value, so a DBNull here goes
                        // through as a database null without a cast.
                        database.AddInParameter(dbCommand, "DataChiusura", DbType.DateTime, testata.Rows[i]["DataChiusura"]);

                        database.AddInParameter(dbCommand, "AllChecked", DbType.String, (String)testata.Rows[i]["AllChecked"]);
                        // The column must hold a byte array; the cast fails for any other type,
                        // including DBNull.
                        database.AddInParameter(dbCommand, "filtro", DbType.Binary, (byte[])testata.Rows[i]["filtro"]);
                        database.AddInParameter(dbCommand, "InvRepDiff", DbType.String, (String)testata.Rows[i]["InvRepDiff"]);


                        // Runs inside the shared transaction, so nothing is visible as committed
                        // until Commit at the end.
                        base.database.ExecuteNonQuery(dbCommand, trans);
                    }



                    //Aggiornamento righe
                    for (int j = 0; j < righe_R.Rows.Count; j++)
                    {

                        //recupero inventario
                        string itemcode = (string)righe_R.Rows[j]["Itemcode"];
                        Int32 IndTag = (Int32)righe_R.Rows[j]["IndTag"];
                        string dt = DateTime.Now.ToString("yyyyMMdd");
                        DateTime dtt = (DateTime)righe_R.Rows[j]["DataInv"];
                        // The inventory date is formatted as eight digits, year then month then
                        // day, which is the form getInventoryForItem receives.
                        string dtr = dtt.ToString("yyyyMMdd");
                        string whscode = (string)righe_R.Rows[j]["whscode"];

                        // On-hand quantity for this item, tag index and warehouse at the line's
                        // date; it is stored as OnHandBefRett, on both insert and update.
                        Decimal OhB = getInventoryForItem(itemcode, IndTag, dtr, whscode);


                        // The lookup key (IDInv, Itemcode, IndTag, WhsCode) is the same four
                        // columns the UPDATE's WHERE clause matches on, so an update hits exactly
                        // the rows the check found.
                        if (CheckInventario_R((Int32)righe_R.Rows[j]["IDInv"], (String)righe_R.Rows[j]["Itemcode"], (Int32)righe_R.Rows[j]["IndTag"], (String)righe_R.Rows[j]["WhsCode"]).Rows.Count > 0)
                        {
                            stm = "UPDATE [dbo].[PELBEVO_INVENTARIO_R]" +
                                        "set [DataInv] = @DataInv, [ItemName] = @ItemName, [ItmsGrpCod] = @ItmsGrpCod, [ItmsGrpNam] = @ItmsGrpNam, [Rilevato] = @Rilevato, [OnHandBefRett] = @OnHandBefRett, [Contato] = @Contato " +
                                        "where  ItemCode = @Itemcode and IndTag = @IndTag and whscode=@whscode and IDInv=@IDInv";
                        }
                        else
                        {
                            stm = "INSERT INTO [dbo].[PELBEVO_INVENTARIO_R]" +
                                    "([IDInv], [DataInv], [whscode], [Itemcode], [ItemName], [ItmsGrpCod],[ItmsGrpNam], [IndTag], [Rilevato], [OnHandBefRett], [Contato])" +
                                    "VALUES" +
                                    "(@IDInv, @DataInv,@whscode, @Itemcode, @ItemName, @ItmsGrpCod,@ItmsGrpNam, @IndTag, @Rilevato, @OnHandBefRett, @Contato)";
                        }

                        using (DbCommand dbCommand = database.GetSqlStringCommand(stm))
                        {
                            database.AddInParameter(dbCommand, "IDInv", DbType.Int32, (Int32)righe_R.Rows[j]["IDInv"]);
                            // The line's own DataInv only decides between a date and MinValue; the
                            // date written is the current header row's DataInv, which must
                            // therefore not be DBNull when the line's is set.
                            database.AddInParameter(dbCommand, "DataInv", DbType.DateTime, righe_R.Rows[j]["DataInv"] != DBNull.Value ? (DateTime)testata.Rows[i]["DataInv"] : DateTime.MinValue);
                            database.AddInParameter(dbCommand, "whscode", DbType.String, (string)righe_R.Rows[j]["WhsCode"]);
                            database.AddInParameter(dbCommand, "Itemcode", DbType.String, (string)righe_R.Rows[j]["Itemcode"]);
                            database.AddInParameter(dbCommand, "ItemName", DbType.String, (string)righe_R.Rows[j]["ItemName"]);
                            database.AddInParameter(dbCommand, "ItmsGrpCod", DbType.Int32, (Int32)righe_R.Rows[j]["ItmsGrpCod"]);
                            database.AddInParameter(dbCommand, "ItmsGrpNam", DbType.String, (string)righe_R.Rows[j]["ItmsGrpNam"]);
                            database.AddInParameter(dbCommand, "IndTag", DbType.Int32, (Int32)righe_R.Rows[j]["IndTag"]);
                            database.AddInParameter(dbCommand, "Rilevato", DbType.Decimal, (Decimal)righe_R.Rows[j]["Rilevato"]);
                            database.AddInParameter(dbCommand, "OnHandBefRett", DbType.Decimal, OhB);
                            database.AddInParameter(dbCommand, "Contato", DbType.String, (string)righe_R.Rows[j]["Contato"]);
                            // Column lookups on DataRow are case-insensitive, so "WhsCode" and
                            // "whscode" reach the same column.
                            database.ExecuteNonQuery(dbCommand, trans);
                        }
                    }
                    //Aggiornamento dettaglio
                    for (int j = 0; j < righe_D.Rows.Count; j++)
                    {

                        // The IDInv for every detail row is taken from the righe_R row at the
                        // header's index i, not from righe_D; righe_R must have more than i rows
                        // or the indexer throws and the whole save rolls back.
                        int idinv = (Int32)righe_R.Rows[i]["IDInv"];
                        string barcode = (String)righe_D.Rows[j]["Barcode"];
                        string wscd = (String)righe_D.Rows[j]["WhsCode"];
                        string oper = (String)righe_D.Rows[j]["Operatore"];
                        string ubic = (String)righe_D.Rows[j]["Ubicazione"];

                        // Five-part key: inventory ID, barcode, warehouse, operator and location;
                        // only Rilevato is changed when a match exists.
                        if (CheckInventario_D(idinv, barcode, wscd, oper, ubic).Rows.Count > 0)
                        {
                            stm = "UPDATE [dbo].[PELBEVO_INVENTARIO_D]" +
                                        "set   [Rilevato] = @Rilevato " +
                                        "where  Barcode = @Barcode and IDInv = @IDInv and Whscode = @Whscode and Operatore=@Operatore and Ubicazione=@Ubicazione";
                        }
                        else
                        {
                            stm = " INSERT INTO [dbo].[PELBEVO_INVENTARIO_D]" +
                                    "([IDInv], [Barcode], [Whscode], [Operatore], [Ubicazione], [Rilevato])" +
                                    "VALUES" +
                                    "(@IDInv,@Barcode, @Whscode, @Operatore, @Ubicazione, @Rilevato)";


                        }

                        using (DbCommand dbCommand = database.GetSqlStringCommand(stm))
                        {
                            database.AddInParameter(dbCommand, "IDInv", DbType.Int32, idinv);
                            database.AddInParameter(dbCommand, "Barcode", DbType.String, barcode);
                            database.AddInParameter(dbCommand, "whscode", DbType.String, wscd);
                            database.AddInParameter(dbCommand, "Operatore", DbType.String, oper);
                            database.AddInParameter(dbCommand, "Ubicazione", DbType.String, ubic);
                            database.AddInParameter(dbCommand, "Rilevato", DbType.Decimal, (Decimal)righe_D.Rows[j]["Rilevato"]);

                            database.ExecuteNonQuery(dbCommand, trans);
                        }
                    }

                    // Unlike the detail loop, each imported row carries its own IdInv.
                    for (int j = 0; j < imp.Rows.Count; j++)
                    {

                        int idinv = (Int32)imp.Rows[j]["IdInv"];
                        int idimp = (Int32)imp.Rows[j]["IdImp"];
                        string barcode = (String)imp.Rows[j]["Barcode"];
                        string wscd = (String)imp.Rows[j]["WhsCode"];
                        string oper = (String)imp.Rows[j]["Operatore"];
                        string ubic = (String)imp.Rows[j]["Ubicazione"];



                        // Six-part key adds IdImp to the detail key, so the same barcode from
                        // different imports is kept as separate rows.
                        if (CheckInventario_IMP(idinv, idimp, barcode, wscd, oper, ubic).Rows.Count > 0)
                        {
                            stm = "UPDATE [dbo].[Pelbevo_Inventario_Imp]" +
                                        "set  [DataImp] = @DataImp, [Rilevato] = @Rilevato , [Contato] = @Contato, [NonImp] = @NonImp, [Descrizione] = @Descrizione " +
                                        "where [IdImp] = @IdImp and Barcode = @Barcode and IDInv = @IdInv and Whscode = @whscode and Operatore = @Operatore and Ubicazione = @Ubicazione";
                        }
                        else
                        {
                            stm = " INSERT INTO [dbo].[Pelbevo_Inventario_Imp]" +
                                   "           ([IdImp],[IdInv],[DataImp],[Barcode]" +
                                   "           ,[whscode],[Rilevato],[Contato],[Ubicazione]" +
                                   "           ,[Operatore],[NonImp],[Descrizione])" +
                                   "     VALUES" +
                                   "           (@IdImp,  @IdInv, @DataImp, @Barcode, @whscode, " +
                                   "           @Rilevato, @Contato, @Ubicazione,@Operatore, " +
                                   "           @NonImp, @Descrizione)";


                        }

                        using (DbCommand dbCommand = database.GetSqlStringCommand(stm))
                        {
                            database.AddInParameter(dbCommand, "IdImp", DbType.Int32, idimp);
                            database.AddInParameter(dbCommand, "IdInv", DbType.Int32, idinv);
                            // DataImp is cast without a null check, so an imported row with no
                            // date throws and rolls back the whole save.
                            database.AddInParameter(dbCommand, "DataImp", DbType.DateTime, (DateTime)imp.Rows[j]["DataImp"]);
                            database.AddInParameter(dbCommand, "Barcode", DbType.String, barcode);
                            database.AddInParameter(dbCommand, "whscode", DbType.String, wscd);
                            database.AddInParameter(dbCommand, "Rilevato", DbType.Decimal, (Decimal)imp.Rows[j]["Rilevato"]);
                            database.AddInParameter(dbCommand, "Contato", DbType.String, (string)imp.Rows[j]["Contato"]);
                            database.AddInParameter(dbCommand, "Ubicazione", DbType.String, ubic);
                            database.AddInParameter(dbCommand, "Operatore", DbType.String, oper);
                            database.AddInParameter(dbCommand, "NonImp", DbType.String, (string)imp.Rows[j]["NonImp"]);
                            database.AddInParameter(dbCommand, "Descrizione", DbType.String, (string)imp.Rows[j]["Descrizione"]);


                            database.ExecuteNonQuery(dbCommand, trans);
                        }
                    }
                }

                // All header, line, detail and import writes become durable together here.
                trans.Commit();
                flg = true;
            }
            catch (Exception ex)
            {
                // Undoes every write of this call, including rows from earlier header passes,
                // before the original exception is passed on.
                trans.Rollback();
                throw ex;
            }
            finally
            {
                // Runs on success and on failure, so the connection opened at the start never
                // outlives the call.
                conn.Close();
                conn.Dispose();

            }
            // Reached only when nothing was thrown, so the value is true; an empty testata writes
            // nothing yet still commits and returns true.
            return flg;

        }



    }
}
