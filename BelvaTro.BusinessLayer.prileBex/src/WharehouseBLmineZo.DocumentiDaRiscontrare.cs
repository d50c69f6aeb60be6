/*
 * Finds transfer documents that still need checking and their lines by reading from a second ERP
 * database, staging the rows in local tables, and returning them as DataTables. The two header
 * methods aggregate positive transfer movements per document and parcel for one warehouse code and
 * copy them into [4S_DA_RISCONTRARE] under a per-call tick value. They then read back only that
 * tick's rows that have no matching entry in [4S_RISCONTRATI]. The detail method takes a staged
 * header ID, expands the ERP order's per-size quantities into one local line per size, fills in
 * item attributes, and returns the lines.
 */
using System;using System.Collections.Generic;using System.Data;using System.Data.Common;using System.Text; using System.Configuration; using System.Data.SqlClient;
using Microsoft.Practices.EnterpriseLibrary.Data;using Microsoft.Practices.EnterpriseLibrary.Data.Sql;using BelvaTro.BusinessLayer.Server;using BelvaTro.Common.Data;using BelvaTro.Common.Business; using BelvaTro.BusinessObjects;using BelvaTro.BusinessLayer;
namespace BelvaTro.BusinessLayer._prileBex
{
    public partial class WharehouseBLmineZo : WarehousesBL
    {
        /// <summary>
        /// Returns one row per document and parcel for the SOAID's destination warehouse. The tick
        /// marks the rows this call inserts, so the final select returns only them, while rows left
        /// by earlier calls stay in the table and are filtered out.
        /// </summary>
        public override DataTable GetDocumentiDaRiscontrare(int SOAID)
        {
            // DateTime.Now.Ticks counts 100-nanosecond intervals, so it serves as the batch key
            // written into every staged row and used again in the final select.
            long tick = DateTime.Now.Ticks;
            SqlConnectionStringBuilder build = new SqlConnectionStringBuilder(this.database.ConnectionString);
            string initialCatalog = build.InitialCatalog;
            // The catalog name is taken from the local connection string and used to build the
            // configuration key, so a catalog "Shop1" looks up "MINEZOShop1". If no entry has that
            // name, the indexer returns null and reading ConnectionString throws a
            // NullReferenceException.
            string connString = ConfigurationManager.ConnectionStrings["MINEZO" + initialCatalog].ConnectionString;
            // The ERP source database is reached through a second connection string whose name is
            // "MINEZO" followed by the local catalog name, so each local database needs its own
            // matching entry in the configuration file.
            Database database2 = new SqlDatabase(connString);
            DataTable dt = new DataTable();
            dt.TableName = "TESTATE";


            // The SOAID is first turned into a local warehouse code. The extension record's
            // WhsCode then becomes the filter on the ERP query. SetDatabase must come before the
            // lookup so the helper reads from the same database as this instance.
            string cd_magcap = base.GetMagazzino(SOAID);
            WareHouseExtBL wareHouseExtBL = BLManager.GetInstance().GetBusinessManager<WareHouseExtBL>();
            wareHouseExtBL.SetDatabase(this.database);
            WarehouseExt warehouseExt = wareHouseExtBL.GetWarehouseExtDestinazione(cd_magcap);
            // Only '+' movements with abTrasfNeg = 1 are kept, and TotaleCapi is summed per
            // document and parcel. Rows with a null collo fall into one group, which is reported
            // as 0, so the later equality match against [4S_RISCONTRATI] can still succeed.
            // cd_magDes is fixed to 'P' here.
            string QueryMagVen = @"select cd_magcap, cd_tipdoc, numdoc, isnull(collo, 0) as Collo, datadoc, sum(TotaleCapi) as TotaleCapi, 
                                       'P' as cd_magDes
                                        from VS_MagCapMovB1Collo as c with (nolock) 
                                        where cd_magcap = @whscode and abTrasfNeg = 1 and segno = '+'
                                        Group By cd_magcap, cd_tipdoc, numdoc, collo, datadoc";
            string InsertRow = @"INSERT INTO [4S_DA_RISCONTRARE] (cd_magcap, cd_tipdoc , numdoc, collo, datadoc, cd_magDes, tick , TotaleCapi)   
                                   VALUES (@cd_magcap, @cd_tipdoc, @numdoc, @collo, @datadoc, @cd_magDes, @tick , @TotaleCapi)";
            // The insert command is built once with typed parameters and reused for every source
            // row. Only tick gets its value up front, because it is the same for the whole batch.
            using (DbCommand command = this.database.GetSqlStringCommand(InsertRow))
            {
                this.database.AddInParameter(command, "cd_magcap", DbType.String);
                this.database.AddInParameter(command, "cd_tipdoc", DbType.String);
                this.database.AddInParameter(command, "numDoc", DbType.String);
                this.database.AddInParameter(command, "collo", DbType.Int32);
                this.database.AddInParameter(command, "datadoc", DbType.DateTime);
                this.database.AddInParameter(command, "cd_magDes", DbType.String);
                this.database.AddInParameter(command, "tick", DbType.Int64, tick);
                this.database.AddInParameter(command, "TotaleCapi", DbType.Int32);

                using (DbCommand command1 = database2.GetSqlStringCommand(QueryMagVen))
                {
                    // A CommandTimeout of 0 lets the aggregation run without a time limit.
                    command1.CommandTimeout = 0;
                    database2.AddInParameter(command1, "whscode", System.Data.DbType.String, warehouseExt.WhsCode);
                    using (IDataReader idr = database2.ExecuteReader(command1))
                    {
                        // Each ERP row is inserted as soon as it is read, and no transaction wraps
                        // the loop. If an insert fails part way, the rows already written stay
                        // under this tick.
                        while (idr.Read())
                        {
                            this.database.SetParameterValue(command, "cd_magcap", idr["cd_magcap"].ReadString());
                            this.database.SetParameterValue(command, "cd_tipdoc", idr["cd_tipdoc"].ReadString());
                            this.database.SetParameterValue(command, "numDoc", idr["numdoc"].ReadString());
                            this.database.SetParameterValue(command, "collo", idr["collo"].ReadInt());
                            this.database.SetParameterValue(command, "datadoc", idr["datadoc"].ReadDateTime());
                            this.database.SetParameterValue(command, "cd_magDes", idr["cd_magDes"].ReadString());
                            this.database.SetParameterValue(command, "TotaleCapi", idr["TotaleCapi"].ReadInt());
                            this.database.ExecuteNonQuery(command);
                        }
                    }
                }
            }


            // The select keeps this call's tick and drops documents already recorded in
            // [4S_RISCONTRATI] on all five key columns. The staging ID is exposed as DocEntry,
            // which callers pass to the detail method. WhsName is '' when cd_magDes matches no
            // OWHS code.
            string Select = @"select ID as DocEntry, a.numdoc as DocNum, isnull(a.Collo, 0) as Collo, a.datadoc as DocDate, a.cd_magDes as WhsFrom, isnull(c.WhsName,'') as WhsName, a.totalecapi as TotQta  
                                     from [4S_DA_RISCONTRARE] a with (nolock) 
                                        left join OWHS c  with (nolock) on a.cd_magDes = c.WhsCode
                                     where tick = @tick and not exists (
                                     select * 
                                     from [4S_RISCONTRATI] b  with (nolock) 
                                     where a.cd_magcap = b.cd_magcap and a.cd_tipdoc = b.cd_tipdoc 
		                                    and a.numdoc = b.numdoc and a.datadoc = b.datadoc and a.collo = b.collo
		                                    )";

            using (DbCommand comand = this.database.GetSqlStringCommand(Select))
            {
                this.database.AddInParameter(comand, "tick", DbType.Int64, tick);
                using (IDataReader idr = this.database.ExecuteReader(comand))
                {
                    // DataTable.Load takes its column names from the select aliases (DocEntry,
                    // DocNum, Collo, DocDate, WhsFrom, WhsName, TotQta).
                    dt.Load(idr);
                }
            }

            return dt;
        }

        /// <summary>
        /// Follows the same stage-then-filter flow as GetDocumentiDaRiscontrare, with three
        /// differences. The warehouse comes from GetWarehouseExt, and the ERP filter is its
        /// MagViaggContoVendita code. The source of each document is taken from NoteRetail. The
        /// result also carries constant ObjType and Tipo columns.
        /// </summary>
        public override DataTable GetAllDocumentiDaRiscontrareCV(int SOAID)
        {
            long tick = DateTime.Now.Ticks;
            SqlConnectionStringBuilder build = new SqlConnectionStringBuilder(this.database.ConnectionString);
            string initialCatalog = build.InitialCatalog;
            string connString = ConfigurationManager.ConnectionStrings["MINEZO" + initialCatalog].ConnectionString;
            Database database2 = new SqlDatabase(connString);
            DataTable dt = new DataTable();
            dt.TableName = "TESTATE";


            string cd_magcap = base.GetMagazzino(SOAID);
            WareHouseExtBL wareHouseExtBL = BLManager.GetInstance().GetBusinessManager<WareHouseExtBL>();
            wareHouseExtBL.SetDatabase(this.database);
            WarehouseExt warehouseExt = wareHouseExtBL.GetWarehouseExt(cd_magcap);
            // NoteRetail is part of the grouping, so one document and parcel whose movements carry
            // NoteRetail 'A' and null gives two rows: cd_magDes 'A' and cd_magDes 'P'.
            string QueryMagVen = @"select cd_magcap, cd_tipdoc, numdoc, isnull(collo, 0) as Collo, datadoc, sum(TotaleCapi) as TotaleCapi, 
                                        isnull(NoteRetail, 'P') as cd_magDes
                                        from VS_MagCapMovB1Collo as c with (nolock) 
                                        where cd_magcap = @whscode and abTrasfNeg = 1 and segno = '+'
                                        Group By cd_magcap, cd_tipdoc, numdoc, collo, datadoc , NoteRetail";
            string InsertRow = @"INSERT INTO [4S_DA_RISCONTRARE] (cd_magcap, cd_tipdoc , numdoc, collo, datadoc, cd_magDes, tick , TotaleCapi)   
                                   VALUES (@cd_magcap, @cd_tipdoc, @numdoc, @collo, @datadoc, @cd_magDes, @tick , @TotaleCapi)";
            using (DbCommand command = this.database.GetSqlStringCommand(InsertRow))
            {
                this.database.AddInParameter(command, "cd_magcap", DbType.String);
                this.database.AddInParameter(command, "cd_tipdoc", DbType.String);
                this.database.AddInParameter(command, "numDoc", DbType.String);
                this.database.AddInParameter(command, "collo", DbType.Int32);
                this.database.AddInParameter(command, "datadoc", DbType.DateTime);
                this.database.AddInParameter(command, "cd_magDes", DbType.String);
                // The tick is bound once here, as in the other header method, so the final select
                // finds exactly this call's inserts.
                this.database.AddInParameter(command, "tick", DbType.Int64, tick);
                this.database.AddInParameter(command, "TotaleCapi", DbType.Int32);

                using (DbCommand command1 = database2.GetSqlStringCommand(QueryMagVen))
                {
                    command1.CommandTimeout = 0;
                    // The consignment travel warehouse code, rather than WhsCode, selects which
                    // ERP movements are staged.
                    database2.AddInParameter(command1, "whscode", DbType.String, warehouseExt.MagViaggContoVendita);
                    using (IDataReader idr = database2.ExecuteReader(command1))
                    {
                        while (idr.Read())
                        {
                            this.database.SetParameterValue(command, "cd_magcap", idr["cd_magcap"].ReadString());
                            this.database.SetParameterValue(command, "cd_tipdoc", idr["cd_tipdoc"].ReadString());
                            this.database.SetParameterValue(command, "numDoc", idr["numdoc"].ReadString());
                            this.database.SetParameterValue(command, "collo", idr["collo"].ReadInt());
                            this.database.SetParameterValue(command, "datadoc", idr["datadoc"].ReadDateTime());
                            this.database.SetParameterValue(command, "cd_magDes", idr["cd_magDes"].ReadString());
                            this.database.SetParameterValue(command, "TotaleCapi", idr["TotaleCapi"].ReadInt());
                            this.database.ExecuteNonQuery(command);
                        }
                    }
                }
            }


            // Each returned row also gets ObjType '67' and Tipo 'Trasf. Stock' as constants. The
            // duplicate filter on [4S_RISCONTRATI] is the same as in the other header method.
            string Select = @"select ID as DocEntry, a.numdoc as DocNum, isnull(a.Collo, 0) as Collo, a.datadoc as DocDate, a.cd_magDes as WhsFrom, isnull(c.WhsName,'') as WhsName, a.totalecapi as TotQta , '67' as ObjType, 'Trasf. Stock' as Tipo  
                                     from [4S_DA_RISCONTRARE] a with (nolock) 
                                        left join OWHS c  with (nolock) on a.cd_magDes = c.WhsCode
                                     where tick = @tick and not exists (
                                     select * 
                                     from [4S_RISCONTRATI] b  with (nolock) 
                                     where a.cd_magcap = b.cd_magcap and a.cd_tipdoc = b.cd_tipdoc 
		                                    and a.numdoc = b.numdoc and a.datadoc = b.datadoc and a.collo = b.collo
		                                    )";

            using (DbCommand comand = this.database.GetSqlStringCommand(Select))
            {
                this.database.AddInParameter(comand, "tick", DbType.Int64, tick);
                using (IDataReader idr = this.database.ExecuteReader(comand))
                {
                    // Load still builds the columns when the reader has no rows, so an empty
                    // result has the same shape as a full one.
                    dt.Load(idr);
                }
            }

            return dt;

        }
        /// <summary>
        /// Rebuilds the staged lines for one header ID in four steps. It deletes the old lines,
        /// reads the header's keys from [4S_DA_RISCONTRARE], copies the matching ERP order lines
        /// one per size with a positive quantity, and fills in item attributes. It then returns the
        /// lines, tagged with the given ObjType.
        /// </summary>
        public override DataTable GetDettaglioOrdDaRiscontrareWithObjType(int SOAID, int docEntry, AddOnType addonType, string ObjType)
        {
            SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder(this.database.ConnectionString);
            string initialCatalog = builder.InitialCatalog;
            string connString = ConfigurationManager.ConnectionStrings["MINEZO" + initialCatalog].ConnectionString;
            Database database1 = new SqlDatabase(connString);

            WareHouseExtBL wareHouseExtBL = BLManager.GetInstance().GetBusinessManager<WareHouseExtBL>();
            wareHouseExtBL.SetDatabase(this.database);
            WarehouseExt warehouseExt = wareHouseExtBL.GetWarehouseExtDestinazione(base.GetMagazzino(SOAID));

            DataTable dt = new DataTable();
            dt.TableName = "RIGHE";
            string query = "";
            // The header row supplies the four keys used to find the order in the ERP view.
            string queryHeader = @"select cd_magcap, numdoc, datadoc, cd_ana
                                from [4S_DA_RISCONTRARE] with (nolock) 
                                where ID = @docentry";

            // Each inserted line is tied to the header through DocEntry. Descriptive columns are
            // left for the later update.
            string queryToInsert = @"INSERT INTO [4S_DARISCONTRARE_R]
                                       ([whscode], [DocEntry], [LineNum],[ItemCode], [Qta], [INDTAG], [Frazio], [DocNum])
                                 VALUES
                                       (@whscode, @DocEntry, @LineNum, @ItemCode, @Qta, @INDTAG, @Frazio, @DocNum) ";

            // The update enriches all lines of the document at once. Attributes come from
            // PELBEVO_Oitm_S1, the item name from OITM, and Misura and CODTAG from the size table,
            // matched by the item's CodTagOpe and the line's IndTag. Linea comes from the OMRC
            // FirmName. Because every join is a left join, a missing match leaves that column null
            // instead of dropping the line.
            string queryToUpdate = @"UPDATE [4S_DARISCONTRARE_R]
                                   SET [ItemName] = c.ItemName
                                      ,[Misura] = d.Misura   
                                      ,[CODTAG] = d.CODTAG
                                      ,[REFERENZA] = b.REFERENZA
                                      ,[COLORE] = b.COLORE
                                      ,[VARIANTE] = b.VARIANTE
                                      ,[CAMPACQU] = b.CAMPACQU
                                      ,[Flash] = b.Flash
                                      ,[ClienteModello] = b.ClienteModello
                                      ,[Articolo] = b.Articolo
                                      ,[VarianteArticolo] = b.VarianteArticolo
                                      ,[CartellaColore] = b.CartellaColore
                                      ,[VarianteCapo] = b.VarianteCapo
                                      ,[Lavaggio] = b.Lavaggio
                                      ,[DropCapo] = b.DropCapo
                                      ,[Statura] = b.Statura
                                      ,[Collezione] = b.Collezione
                                      ,[Linea] = e.FirmName 
                                      ,[Col_Forn] = b.Col_Forn 
                                      ,[Des_Var] = b.Des_Var 
                                 from [4S_DARISCONTRARE_R] a  with (nolock) 
		                                left join PELBEVO_Oitm_S1 b  with (nolock) on a.ItemCode = b.ItemCode
		                                left join OITM c  with (nolock) on a.ItemCode = c.ItemCode
		                                left join Pelbevo_Taglie d  with (nolock) on b.CodTagOpe = d.CodTagOpe and a.IndTag = d.IndTag
		                                left join OMRC e  with (nolock) on c.FirmCode = e.FirmCode
                                 WHERE a.[DocEntry] = @DocEntry ";


            // The query unpivots up to 30 size columns per order line. master..spt_values with
            // type 'P' holds consecutive integers, and BETWEEN 1 AND 30 keeps 30 of them, so each
            // line is repeated 30 times. The CASE picks Tg column idx, and the idx becomes Indtag.
            // For example, a line with Tg3 = 2 and Tg5 = 1 yields two rows, Indtag 3 with Qta 2
            // and Indtag 5 with Qta 1. All other sizes are dropped by Qta > 0.
            query = @"SELECT  whscode, LineNum, ItemCode, Qta, Indtag, Frazio, NumOrd 
                        FROM (    
                        SELECT Cd_MagCap AS whscode, NRiga as LineNum, Id_Barcode as ItemCode, Frazio, NumOrd,
                        Qta = case idx when 1 then d.Tg1 when 2 then d.Tg2 when 3 then d.Tg3 when 4 then Tg4 when 5 then Tg5 when 6 then Tg6 when 7 then Tg7 when 8 then Tg8 when 9 then Tg9 when 10 then tg10
                           when 11 then d.Tg11 when 12 then d.Tg12 when 13 then d.Tg13 when 14 then Tg14 when 15 then Tg15 when 16 then Tg16 when 17 then Tg17 when 18 then Tg18 when 19 then Tg19 when 20 then tg20
                           when 21 then d.Tg21 when 22 then d.Tg22 when 23 then d.Tg23 when 24 then Tg24 when 25 then Tg25 when 26 then Tg26 when 27 then Tg27 when 28 then Tg28 when 29 then Tg29 when 30 then tg30
                         end ,tgidx.idx AS Indtag
                        FROM VS_OrdAfoB1 d  with (nolock) 
                        cross join ( SELECT idx=number FROM master..spt_values WHERE type='P' AND number BETWEEN 1 AND 30
                             ) tgidx
                        where cd_magcap = @cd_magcap and numOrd = @numDoc and dataOrd = @datadoc and cd_ana = @cd_ana 
                         
                        ) as a
                        where Qta > 0";

            // Old lines for this DocEntry are deleted first, so calling again for the same
            // document replaces its lines instead of duplicating them.
            using (DbCommand command = this.database.GetSqlStringCommand("DELETE FROM [4S_DARISCONTRARE_R] where docentry = @docentry "))
            {
                this.database.AddInParameter(command, "docentry", DbType.Int32, docEntry);
                this.database.ExecuteNonQuery(command);
            }



            using (DbCommand dbCommand = database1.GetSqlStringCommand(query))
            {

                // These parameters are declared without values and filled in only after the header
                // row has been read.
                database1.AddInParameter(dbCommand, "cd_magcap", DbType.String);
                database1.AddInParameter(dbCommand, "numDoc", DbType.String);
                database1.AddInParameter(dbCommand, "datadoc", DbType.DateTime);
                database1.AddInParameter(dbCommand, "cd_ana", DbType.String);

                using (DbCommand commandHeader = this.database.GetSqlStringCommand(queryHeader))
                {
                    this.database.AddInParameter(commandHeader, "docentry", DbType.Int32, docEntry);


                    using (DbCommand commandInsert = this.database.GetSqlStringCommand(queryToInsert))
                    {
                        this.database.AddInParameter(commandInsert, "whscode", DbType.String);
                        this.database.AddInParameter(commandInsert, "DocEntry", DbType.Int32);
                        this.database.AddInParameter(commandInsert, "LineNum", DbType.Int32);
                        // ItemCode is bound as an integer and filled from the order's Id_Barcode.
                        this.database.AddInParameter(commandInsert, "ItemCode", DbType.Int32);
                        this.database.AddInParameter(commandInsert, "Qta", DbType.Int32);
                        this.database.AddInParameter(commandInsert, "INDTAG", DbType.Int32);
                        this.database.AddInParameter(commandInsert, "Frazio", DbType.Int32);
                        this.database.AddInParameter(commandInsert, "DocNum", DbType.Int32);

                        using (IDataReader idrheader = this.database.ExecuteReader(commandHeader))
                        {
                            // If no header has this ID, nothing is inserted, the update touches no
                            // rows, and the method returns an empty table with the final select's
                            // columns.
                            if (idrheader.Read())
                            {
                                database1.SetParameterValue(dbCommand, "cd_magcap", idrheader["cd_magcap"].ReadString());
                                database1.SetParameterValue(dbCommand, "numDoc", idrheader["numdoc"].ReadString());
                                database1.SetParameterValue(dbCommand, "datadoc", idrheader["datadoc"].ReadDateTime());
                                database1.SetParameterValue(dbCommand, "cd_ana", idrheader["cd_ana"].ReadString());


                                // The ERP reader yields one row per size with a positive quantity,
                                // and each row becomes one insert into [4S_DARISCONTRARE_R].
                                using (IDataReader idr = database1.ExecuteReader(dbCommand))
                                {
                                    while (idr.Read())
                                    {
                                        this.database.SetParameterValue(commandInsert, "whscode", idr["whscode"].ReadString());
                                        // DocEntry comes from the argument rather than the ERP
                                        // row, so the delete, update and final select all address
                                        // the same set of lines.
                                        this.database.SetParameterValue(commandInsert, "DocEntry", docEntry);
                                        this.database.SetParameterValue(commandInsert, "LineNum", idr["LineNum"].ReadInt16());
                                        this.database.SetParameterValue(commandInsert, "ItemCode", idr["ItemCode"].ReadInt());
                                        this.database.SetParameterValue(commandInsert, "Qta", idr["Qta"].ReadInt());
                                        this.database.SetParameterValue(commandInsert, "INDTAG", idr["INDTAG"].ReadInt());
                                        this.database.SetParameterValue(commandInsert, "Frazio", idr["Frazio"].ReadInt16());
                                        // The order number NumOrd is stored as the line's DocNum.
                                        this.database.SetParameterValue(commandInsert, "DocNum", idr["NumOrd"].ReadInt());

                                        this.database.ExecuteNonQuery(commandInsert);

                                    }
                                }
                            }
                        }



                    }
                }




            }

            // This runs after every insert, so all lines of the document are enriched in a single
            // statement.
            using (DbCommand command = this.database.GetSqlStringCommand(queryToUpdate))
            {
                this.database.AddInParameter(command, "docentry", DbType.Int32, docEntry);
                this.database.ExecuteNonQuery(command);
            }



            // The caller's ObjType is echoed as a column. LineNum is returned twice, as LineNum
            // and as NumRiga. Messaggio is fixed to 'Ok' and Barcode to an empty string.
            query = @"select whscode, @objtype as ObjType, docentry, LineNum, ItemCode, ItemName, Qta, Misura, INDTAG, CODTAG,
                    REFERENZA, COLORE, VARIANTE, CAMPACQU, Flash, ClienteModello ,Articolo, VarianteArticolo, CartellaColore
                     , VarianteCapo, Lavaggio, DropCapo, Statura, Collezione, Linea, Frazio as Frazione, DocNum, 'Ok' as Messaggio, LineNum as NumRiga, '' as Barcode, Col_Forn, Des_Var
                    FROM [4S_DARISCONTRARE_R]  with (nolock) Where DocEntry = @docentry Order by LineNum ";

            using (DbCommand comand = this.database.GetSqlStringCommand(query))
            {
                // A null ObjType is replaced with an empty string, because a parameter whose value
                // is null is not sent to SQL Server and the query would fail.
                this.database.AddInParameter(comand, "objtype", DbType.String, ObjType ?? string.Empty);
                this.database.AddInParameter(comand, "docentry", DbType.String, docEntry);

                using (IDataReader idr = this.database.ExecuteReader(comand))
                {
                    dt.Load(idr);
                }
            }



            // The table is named "RIGHE", and its rows are ordered by LineNum.
            return dt;

        }

    }
}
