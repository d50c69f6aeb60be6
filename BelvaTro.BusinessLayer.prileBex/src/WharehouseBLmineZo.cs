/*
 * Builds header tables named TESTATE of stock transfers or orders for the warehouse tied to an
 * SOAID, in four methods that share one pattern. Each call gets the warehouse code, loads its
 * extended properties and opens a second SQL Server database whose connection string is configured
 * under "MINEZO" plus the current catalog name. It reads grouped rows from a view there and
 * inserts each one into 4S_DA_RISCONTRARE on the main database, tagging every row with the same
 * tick value. A final query on the main database selects back only that tick's rows. In three of
 * the methods that query also filters on whether a matching row exists in 4S_RISCONTRATI.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using Microsoft.Practices.EnterpriseLibrary.Data.Sql;
using BelvaTro.BusinessObjects;
using BelvaTro.Common.Business;
using BelvaTro.Common.Data;
using System.Linq;
using System.Configuration;
using Microsoft.Practices.EnterpriseLibrary.Data;
using BelvaTro.BusinessLayer.Server;

namespace BelvaTro.BusinessLayer._prileBex
{
    public partial class WharehouseBLmineZo : WarehousesBL
    {

        /// <summary>
        /// Lists the transfer documents whose cd_magcap is the warehouse held in
        /// MagViaggContoVendita and that have no matching row in 4S_RISCONTRATI. Every staged row
        /// gets cd_magDes 'P', because the source query sets it as a constant instead of reading
        /// NoteRetail.
        /// </summary>
        public override DataTable GetDocumentiDaRiscontrareCV(int SOAID)
        {

            // Every row this call inserts is stamped with this tick, and the final select filters
            // on it, so rows staged by earlier calls stay out of the result. DateTime.Now.Ticks
            // counts 100-nanosecond intervals of local time.
            long tick = DateTime.Now.Ticks;

            //Sostituisco la parte di DB con il mineZo
            SqlConnectionStringBuilder csb = new SqlConnectionStringBuilder(this.database.ConnectionString);
            // The catalog name picks the second connection string: with Initial Catalog X, the
            // entry read is MINEZOX. If no entry has that name, the indexer returns null and
            // reading ConnectionString throws a NullReferenceException.
            string htNomeDB = csb.InitialCatalog;

            //Mi ricavo la stringa di connessione del mineZo
            string csTaltaVio = ConfigurationManager.ConnectionStrings["MINEZO" + htNomeDB].ConnectionString;

            // Only the source view is read through this database. The insert and the final select
            // both run on this.database.
            Database dbTaltaVio = new SqlDatabase(csTaltaVio);


            DataTable table = new DataTable();
            table.TableName = "TESTATE";

            // Ricavo il magazzino viaggiante
            string htWHsCode = this.GetMagazzino(SOAID);


            //in base al magazzino recupero le proprietà di magazzino (tramite campi P_ in OWHS)
            WareHouseExtBL wharehouseBL = BLManager.GetInstance().GetBusinessManager<WareHouseExtBL>();
            // This instance's database is handed to the manager before the lookup below, so that
            // the lookup runs through it.
            wharehouseBL.SetDatabase(this.database);

            // This method uses GetWarehouseExt, not the Destinazione lookup used by the other two
            // transfer methods. Its MagViaggContoVendita is the code the view is filtered on.
            WarehouseExt whsExt = wharehouseBL.GetWarehouseExt(htWHsCode);

            // Rows are summed per document and collo. For example, three view rows for one numdoc
            // and collo with TotaleCapi 2, 3 and 5 give one row with 10. Rows with a null collo
            // group together and come out as 0. Only rows with abTrasfNeg = 1 and segno '+' count.
            string strQueryDoc = @"select cd_magcap, cd_tipdoc, numdoc, isnull(collo, 0) as Collo, datadoc, sum(TotaleCapi) as TotaleCapi, 
                                       'P' as cd_magDes
                                        from VS_MagCapMovB1Collo as c  with (nolock) 
                                        where cd_magcap = @whscode and abTrasfNeg = 1 and segno = '+'
                                        Group By cd_magcap, cd_tipdoc, numdoc, collo, datadoc";


            // Staging on the main database puts the rows in the same database as 4S_RISCONTRATI
            // and OWHS, which the final select joins in one query.
            string strSQLQuery = @"INSERT INTO [4S_DA_RISCONTRARE] (cd_magcap, cd_tipdoc , numdoc, collo, datadoc, cd_magDes, tick , TotaleCapi)   
                                   VALUES (@cd_magcap, @cd_tipdoc, @numdoc, @collo, @datadoc, @cd_magDes, @tick , @TotaleCapi)";


            // The insert command and its parameters are built once and reused for every source
            // row. Only the values change per row, while tick keeps the value it gets here.
            using (DbCommand commandInsert = this.database.GetSqlStringCommand(strSQLQuery))
            {
                this.database.AddInParameter(commandInsert, "cd_magcap", System.Data.DbType.String);
                this.database.AddInParameter(commandInsert, "cd_tipdoc", System.Data.DbType.String);
                this.database.AddInParameter(commandInsert, "numDoc", System.Data.DbType.String);
                this.database.AddInParameter(commandInsert, "collo", System.Data.DbType.Int32);
                this.database.AddInParameter(commandInsert, "datadoc", System.Data.DbType.DateTime);
                this.database.AddInParameter(commandInsert, "cd_magDes", System.Data.DbType.String);
                this.database.AddInParameter(commandInsert, "tick", System.Data.DbType.Int64, tick);
                this.database.AddInParameter(commandInsert, "TotaleCapi", System.Data.DbType.Int32);


                using (DbCommand commandSQLQuery = dbTaltaVio.GetSqlStringCommand(strQueryDoc))
                {
                    // A timeout of 0 lets the source query run without a time limit.
                    commandSQLQuery.CommandTimeout = 0;
                    dbTaltaVio.AddInParameter(commandSQLQuery, "whscode", DbType.String, whsExt.MagViaggContoVendita);
                    // The reader stays open on the second database while each insert runs on the
                    // main one, so rows pass through one at a time instead of being collected
                    // first.
                    using (IDataReader dataDocs = dbTaltaVio.ExecuteReader(commandSQLQuery))
                    {
                        while (dataDocs.Read())
                        {
                            this.database.SetParameterValue(commandInsert, "cd_magcap", DataUtils.ReadString(dataDocs["cd_magcap"], nullAsEmptyString: true));
                            this.database.SetParameterValue(commandInsert, "cd_tipdoc", DataUtils.ReadString(dataDocs["cd_tipdoc"], true));
                            this.database.SetParameterValue(commandInsert, "numDoc", DataUtils.ReadString(dataDocs["numdoc"], true));
                            this.database.SetParameterValue(commandInsert, "collo", DataUtils.ReadInt(dataDocs["collo"]));
                            this.database.SetParameterValue(commandInsert, "datadoc", DataUtils.ReadDateTime(dataDocs["datadoc"]));
                            this.database.SetParameterValue(commandInsert, "cd_magDes", DataUtils.ReadString(dataDocs["cd_magDes"], true));
                            this.database.SetParameterValue(commandInsert, "TotaleCapi", DataUtils.ReadInt(dataDocs["TotaleCapi"]));

                            // One insert runs per grouped row, all with the same tick.
                            this.database.ExecuteNonQuery(commandInsert);
                        }
                    }

                }
            }

            // A staged row is returned only if 4S_RISCONTRATI has no row with the same six key
            // columns. As in the other two transfer queries, cd_magDes is compared with '' treated
            // as 'P'.
            string strSQLQuery1 = @"select ID as DocEntry, a.numdoc as DocNum, isnull(a.Collo, 0) as Collo, a.datadoc as DocDate, a.cd_magDes as WhsFrom, isnull(c.WhsName,'') as WhsName, a.totalecapi as TotQta  
                                     from [4S_DA_RISCONTRARE] a  with (nolock) 
                                        left join OWHS c on a.cd_magDes = c.WhsCode
                                     where tick = @tick and not exists (
                                     select * 
                                     from [4S_RISCONTRATI] b  with (nolock) 
                                     where a.cd_magcap = b.cd_magcap and a.cd_tipdoc = b.cd_tipdoc 
		                                    and a.numdoc = b.numdoc and a.datadoc = b.datadoc and a.collo = b.collo and 
                                           (a.cd_magDes = b.cd_magDes or (CASE when a.cd_magDes = '' then 'P' else a.cd_magDes end = CASE when b.cd_magDes = '' then 'P' else b.cd_magDes end))
		                                    )";


            // This runs on this.database, where the rows were just inserted. The tick parameter
            // limits the result to this call's rows.
            using (DbCommand command = this.database.GetSqlStringCommand(strSQLQuery1))
            {
                this.database.AddInParameter(command, "tick", System.Data.DbType.Int64, tick);

                using (IDataReader dataDoc = this.database.ExecuteReader(command))
                {
                    // DataTable.Load takes its columns from the reader's schema, so the select's
                    // aliases (DocEntry, DocNum, Collo and the rest) become the column names.
                    table.Load(dataDoc);
                }
            }

            // When the view returns nothing, or every staged row has a match, the table still has
            // those columns but holds no rows.
            return table;
        }




        /// <summary>
        /// Lists orders from VS_OrdAfoB1 for the warehouse's own WhsCode. Unlike the transfer
        /// methods, it does no check against 4S_RISCONTRATI, so every order staged with this tick
        /// is returned. In the result Collo is always 0, Tipo is always 'Ordine' and ObjType is
        /// echoed from the argument.
        /// </summary>
        public override DataTable GetAllOrdDaRiscontrare(int SOAID, string ObjType)
        {
            long tick = DateTime.Now.Ticks;

            //Sostituisco la parte di DB con il mineZo
            SqlConnectionStringBuilder csb = new SqlConnectionStringBuilder(this.database.ConnectionString);
            string htNomeDB = csb.InitialCatalog;

            //Mi ricavo la stringa di connessione del mineZo
            string csTaltaVio = ConfigurationManager.ConnectionStrings["MINEZO" + htNomeDB].ConnectionString;

            Database dbTaltaVio = new SqlDatabase(csTaltaVio);

            DataTable table = new DataTable();
            table.TableName = "TESTATE";

            // Ricavo il magazzino viaggiante
            string htWHsCode = this.GetMagazzino(SOAID);



            //in base al magazzino recupero le proprietà di magazzino (tramite campi P_ in OWHS)
            WareHouseExtBL wharehouseBL = BLManager.GetInstance().GetBusinessManager<WareHouseExtBL>();
            wharehouseBL.SetDatabase(this.database);

            WarehouseExt whsExt = wharehouseBL.GetWarehouseExt(htWHsCode);

            // Rows are summed per order number, date and account. For example, two view rows of
            // one order with TotaleCapi 4 and 6 give one row with 10. Because RagSoc is also
            // grouped, an order whose rows carry two different RagSoc values gives two rows.
            string strQueryOrd = @"select cd_magcap, NumOrd, DataOrd, sum(TotaleCapi) as TotaleCapi, Cd_ana, RagSoc                                       
                                        from VS_OrdAfoB1 as c  with (nolock) 
                                        where cd_magcap = @whscode
                                        Group By cd_magcap, NumOrd, DataOrd, Cd_ana, RagSoc ";


            // Only these seven columns are written. cd_tipdoc, collo and cd_magDes are not set by
            // this insert.
            string strSQLQuery = @"INSERT INTO [4S_DA_RISCONTRARE] (cd_magcap, numdoc,  datadoc, tick , TotaleCapi, cd_ana, RagSoc)   
                                   VALUES (@cd_magcap, @numdoc, @datadoc, @tick , @TotaleCapi, @cd_ana, @RagSoc)";


            using (DbCommand commandInsert = this.database.GetSqlStringCommand(strSQLQuery))
            {
                this.database.AddInParameter(commandInsert, "cd_magcap", System.Data.DbType.String);
                this.database.AddInParameter(commandInsert, "numDoc", System.Data.DbType.String);
                this.database.AddInParameter(commandInsert, "datadoc", System.Data.DbType.DateTime);
                this.database.AddInParameter(commandInsert, "tick", System.Data.DbType.Int64, tick);
                this.database.AddInParameter(commandInsert, "TotaleCapi", System.Data.DbType.Int32);
                this.database.AddInParameter(commandInsert, "cd_ana", System.Data.DbType.String);
                this.database.AddInParameter(commandInsert, "RagSoc", System.Data.DbType.String);


                using (DbCommand commandSQLQuery = dbTaltaVio.GetSqlStringCommand(strQueryOrd))
                {
                    commandSQLQuery.CommandTimeout = 0;
                    // The order view is filtered on the warehouse's own WhsCode, not on
                    // MagViaggContoVendita.
                    dbTaltaVio.AddInParameter(commandSQLQuery, "whscode", DbType.String, whsExt.WhsCode);
                    using (IDataReader dataDocs = dbTaltaVio.ExecuteReader(commandSQLQuery))
                    {
                        while (dataDocs.Read())
                        {
                            this.database.SetParameterValue(commandInsert, "cd_magcap", DataUtils.ReadString(dataDocs["cd_magcap"], nullAsEmptyString: true));
                            this.database.SetParameterValue(commandInsert, "numDoc", DataUtils.ReadInt(dataDocs["NumOrd"]));
                            this.database.SetParameterValue(commandInsert, "datadoc", DataUtils.ReadDateTime(dataDocs["DataOrd"]));
                            this.database.SetParameterValue(commandInsert, "TotaleCapi", DataUtils.ReadInt(dataDocs["TotaleCapi"]));
                            this.database.SetParameterValue(commandInsert, "cd_ana", DataUtils.ReadString(dataDocs["Cd_ana"], true));
                            this.database.SetParameterValue(commandInsert, "RagSoc", DataUtils.ReadString(dataDocs["RagSoc"], true));
                            
                            this.database.ExecuteNonQuery(commandInsert);
                        }
                    }

                }
            }

            // There is no exists filter, so the result is every row staged with this tick. Here
            // WhsFrom is cd_magcap, whereas the transfer queries fill it from cd_magDes.
            string strSQLQuery1 = @" select ID as DocEntry, a.numdoc as DocNum, a.cd_ana as CardCode, a.RagSoc as CardName,  0 as Collo, a.datadoc as DocDate, 
                                        a.cd_magcap as WhsFrom, isnull(c.WhsName,'') as WhsName, a.totalecapi as TotQta , @ObjType as ObjType, 'Ordine' as Tipo 
                                     from [4S_DA_RISCONTRARE] a with (nolock) 
                                        left join OWHS c  with (nolock) on a.cd_magDes = c.WhsCode
                                     where tick = @tick ";


            using (DbCommand command = this.database.GetSqlStringCommand(strSQLQuery1))
            {
                this.database.AddInParameter(command, "tick", System.Data.DbType.Int64, tick);
                // A null ObjType is sent as an empty string, and the ObjType column then holds ''.
                this.database.AddInParameter(command, "ObjType", System.Data.DbType.String, ObjType ?? string.Empty);

                using (IDataReader dataDoc = this.database.ExecuteReader(command))
                {
                    table.Load(dataDoc);
                }
            }

            return table;
        }


        /// <summary>
        /// In questo caso devo recuperare tutti i Pali quelli consegnati dal magazzino e quelli riscontrati dal viaggiante
        /// (Devo vedere se sono già stati riscontrati nella 4S_RISCONTRATI)
        /// </summary>
        /// <param name="SOAID"></param>
        /// <param name="docDate"></param>
        /// <param name="addonType"></param>
        /// <returns></returns>
        public override DataTable GetAllDocRiscontrati(int SOAID, DateTime docDate, AddOnType addonType)
        {
            long tick = DateTime.Now.Ticks;

            //Sostituisco la parte di DB con il mineZo
            SqlConnectionStringBuilder csb = new SqlConnectionStringBuilder(this.database.ConnectionString);
            string htNomeDB = csb.InitialCatalog;

            //Mi ricavo la stringa di connessione del mineZo
            string csTaltaVio = ConfigurationManager.ConnectionStrings["MINEZO" + htNomeDB].ConnectionString;

            Database dbTaltaVio = new SqlDatabase(csTaltaVio);

            DataTable table = new DataTable();
            table.TableName = "TESTATE";

            // Ricavo il magazzino viaggiante
            string htWHsCode = this.GetMagazzino(SOAID);

           //in base al magazzino recupero le proprietà di magazzino (tramite campi P_ in OWHS)
            WareHouseExtBL wharehouseBL = BLManager.GetInstance().GetBusinessManager<WareHouseExtBL>();
            wharehouseBL.SetDatabase(this.database);

            // The Destinazione lookup supplies the WhsCode that filters the view.
            WarehouseExt whsExt = wharehouseBL.GetWarehouseExtDestinazione(htWHsCode);

            // cd_magDes comes from NoteRetail, with null read as 'P'. Because NoteRetail is
            // grouped, one document and collo split into one row per distinct NoteRetail value.
            string strQueryDoc = @"select cd_magcap, cd_tipdoc, numdoc, isnull(collo, 0) as Collo, datadoc, sum(TotaleCapi) as TotaleCapi, 
                                        isnull(NoteRetail, 'P') as cd_magDes
                                        from VS_MagCapMovB1Collo as c with (nolock) 
                                        where cd_magcap = @whscode and datadoc = @datadoc and abTrasfNeg = 1 and segno = '+'
                                        Group By cd_magcap, cd_tipdoc, numdoc, collo, datadoc, NoteRetail";


            string strSQLQuery = @"INSERT INTO [4S_DA_RISCONTRARE] (cd_magcap, cd_tipdoc , numdoc, collo, datadoc, cd_magDes, tick , TotaleCapi)   
                                   VALUES (@cd_magcap, @cd_tipdoc, @numdoc, @collo, @datadoc, @cd_magDes, @tick , @TotaleCapi)";


            using (DbCommand commandInsert = this.database.GetSqlStringCommand(strSQLQuery))
            {
                this.database.AddInParameter(commandInsert, "cd_magcap", System.Data.DbType.String);
                this.database.AddInParameter(commandInsert, "cd_tipdoc", System.Data.DbType.String);
                this.database.AddInParameter(commandInsert, "numDoc", System.Data.DbType.String);
                this.database.AddInParameter(commandInsert, "collo", System.Data.DbType.Int32);
                this.database.AddInParameter(commandInsert, "datadoc", System.Data.DbType.DateTime);
                this.database.AddInParameter(commandInsert, "cd_magDes", System.Data.DbType.String);
                this.database.AddInParameter(commandInsert, "tick", System.Data.DbType.Int64, tick);
                this.database.AddInParameter(commandInsert, "TotaleCapi", System.Data.DbType.Int32);


                using (DbCommand commandSQLQuery = dbTaltaVio.GetSqlStringCommand(strQueryDoc))
                {
                    commandSQLQuery.CommandTimeout = 0;
                    dbTaltaVio.AddInParameter(commandSQLQuery, "whscode", DbType.String, whsExt.WhsCode);
                    // datadoc is compared for exact equality, so docDate must carry the same time
                    // part as the stored value. A docDate at 10:00 matches no row stored at
                    // midnight of that day.
                    dbTaltaVio.AddInParameter(commandSQLQuery, "datadoc", DbType.DateTime, docDate);
                    using (IDataReader dataDocs = dbTaltaVio.ExecuteReader(commandSQLQuery))
                    {
                        while (dataDocs.Read())
                        {
                            this.database.SetParameterValue(commandInsert, "cd_magcap", DataUtils.ReadString(dataDocs["cd_magcap"], nullAsEmptyString: true));
                            this.database.SetParameterValue(commandInsert, "cd_tipdoc", DataUtils.ReadString(dataDocs["cd_tipdoc"], true));
                            this.database.SetParameterValue(commandInsert, "numDoc", DataUtils.ReadString(dataDocs["numdoc"], true));
                            this.database.SetParameterValue(commandInsert, "collo", DataUtils.ReadInt(dataDocs["collo"]));
                            this.database.SetParameterValue(commandInsert, "datadoc", DataUtils.ReadDateTime(dataDocs["datadoc"]));
                            this.database.SetParameterValue(commandInsert, "cd_magDes", DataUtils.ReadString(dataDocs["cd_magDes"], true));
                            this.database.SetParameterValue(commandInsert, "TotaleCapi", DataUtils.ReadInt(dataDocs["TotaleCapi"]));

                            this.database.ExecuteNonQuery(commandInsert);
                        }
                    }

                }
            }


            // A staged row is kept only when a row with the same six key columns exists, where ''
            // and 'P' count as equal. A staged 'P' matches a recorded '' through the CASE branch.
            // A null cd_magDes on either side fails both comparisons, so that row is never
            // returned here and always counts as unmatched in the not exists queries. ObjType '67'
            // and Tipo are constants.
            string strSQLQuery1 = @" select ID as DocEntry, a.numdoc as DocNum, isnull(a.Collo, 0) as Collo, a.datadoc as DocDate, a.cd_magDes as WhsFrom, isnull(c.WhsName,'') as WhsName, a.totalecapi as TotQta , '67' as ObjType, 'Trasf. Stock' as Tipo 
                                     from [4S_DA_RISCONTRARE] a with (nolock) 
                                        left join OWHS c  with (nolock) on a.cd_magDes = c.WhsCode
                                     where tick = @tick and exists (
                                     select * 
                                     from [4S_RISCONTRATI] b  with (nolock) 
                                     where a.cd_magcap = b.cd_magcap and a.cd_tipdoc = b.cd_tipdoc 
		                                    and a.numdoc = b.numdoc and a.datadoc = b.datadoc and a.collo = b.collo and 
                                           (a.cd_magDes = b.cd_magDes or (CASE when a.cd_magDes = '' then 'P' else a.cd_magDes end = CASE when b.cd_magDes = '' then 'P' else b.cd_magDes end))                    
		                                    )
		                                    ";


            using (DbCommand command = this.database.GetSqlStringCommand(strSQLQuery1))
            {
                this.database.AddInParameter(command, "tick", System.Data.DbType.Int64, tick);

                using (IDataReader dataDoc = this.database.ExecuteReader(command))
                {
                    table.Load(dataDoc);
                }
            }

            return table;
        }


        /// <summary>
        /// Uses the same source query as GetAllDocRiscontrati but without the date filter. It
        /// returns only the transfers, across all dates, that have no match in 4S_RISCONTRATI.
        /// </summary>
        public override DataTable GetAllDocumentiDaRiscontrare(int SOAID)
        {
            long tick = DateTime.Now.Ticks;

            //Sostituisco la parte di DB con il mineZo
            SqlConnectionStringBuilder csb = new SqlConnectionStringBuilder(this.database.ConnectionString);
            string htNomeDB = csb.InitialCatalog;

            //Mi ricavo la stringa di connessione del mineZo
            string csTaltaVio = ConfigurationManager.ConnectionStrings["MINEZO" + htNomeDB].ConnectionString;

            Database dbTaltaVio = new SqlDatabase(csTaltaVio);

            DataTable table = new DataTable();
            table.TableName = "TESTATE";

            // Ricavo il magazzino viaggiante
            string htWHsCode = this.GetMagazzino(SOAID);



           //in base al magazzino recupero le proprietà di magazzino (tramite campi P_ in OWHS)
            WareHouseExtBL wharehouseBL = BLManager.GetInstance().GetBusinessManager<WareHouseExtBL>();
            wharehouseBL.SetDatabase(this.database);

            // Like GetAllDocRiscontrati, this takes WhsCode from the Destinazione lookup, not
            // MagViaggContoVendita.
            WarehouseExt whsExt = wharehouseBL.GetWarehouseExtDestinazione(htWHsCode);

            string strQueryDoc = @"select cd_magcap, cd_tipdoc, numdoc, isnull(collo, 0) as Collo, datadoc, sum(TotaleCapi) as TotaleCapi, 
                                        isnull(NoteRetail, 'P') as cd_magDes
                                        from VS_MagCapMovB1Collo as c with (nolock) 
                                        where cd_magcap = @whscode and abTrasfNeg = 1 and segno = '+'
                                        Group By cd_magcap, cd_tipdoc, numdoc, collo, datadoc, NoteRetail";


            string strSQLQuery = @"INSERT INTO [4S_DA_RISCONTRARE] (cd_magcap, cd_tipdoc , numdoc, collo, datadoc, cd_magDes, tick , TotaleCapi)   
                                   VALUES (@cd_magcap, @cd_tipdoc, @numdoc, @collo, @datadoc, @cd_magDes, @tick , @TotaleCapi)";


            using (DbCommand commandInsert = this.database.GetSqlStringCommand(strSQLQuery))
            {
                this.database.AddInParameter(commandInsert, "cd_magcap", System.Data.DbType.String);
                this.database.AddInParameter(commandInsert, "cd_tipdoc", System.Data.DbType.String);
                this.database.AddInParameter(commandInsert, "numDoc", System.Data.DbType.String);
                this.database.AddInParameter(commandInsert, "collo", System.Data.DbType.Int32);
                this.database.AddInParameter(commandInsert, "datadoc", System.Data.DbType.DateTime);
                this.database.AddInParameter(commandInsert, "cd_magDes", System.Data.DbType.String);
                this.database.AddInParameter(commandInsert, "tick", System.Data.DbType.Int64, tick);
                this.database.AddInParameter(commandInsert, "TotaleCapi", System.Data.DbType.Int32);


                using (DbCommand commandSQLQuery = dbTaltaVio.GetSqlStringCommand(strQueryDoc))
                {
                    // As in the other methods, a timeout of 0 lets the query run without a time
                    // limit. Since this query has no date filter, it reads every matching document
                    // in the view.
                    commandSQLQuery.CommandTimeout = 0;
                    dbTaltaVio.AddInParameter(commandSQLQuery, "whscode", DbType.String, whsExt.WhsCode);
                    using (IDataReader dataDocs = dbTaltaVio.ExecuteReader(commandSQLQuery))
                    {
                        while (dataDocs.Read())
                        {
                            this.database.SetParameterValue(commandInsert, "cd_magcap", DataUtils.ReadString(dataDocs["cd_magcap"], nullAsEmptyString: true));
                            this.database.SetParameterValue(commandInsert, "cd_tipdoc", DataUtils.ReadString(dataDocs["cd_tipdoc"], true));
                            this.database.SetParameterValue(commandInsert, "numDoc", DataUtils.ReadString(dataDocs["numdoc"], true));
                            this.database.SetParameterValue(commandInsert, "collo", DataUtils.ReadInt(dataDocs["collo"]));
                            this.database.SetParameterValue(commandInsert, "datadoc", DataUtils.ReadDateTime(dataDocs["datadoc"]));
                            this.database.SetParameterValue(commandInsert, "cd_magDes", DataUtils.ReadString(dataDocs["cd_magDes"], true));
                            this.database.SetParameterValue(commandInsert, "TotaleCapi", DataUtils.ReadInt(dataDocs["TotaleCapi"]));

                            this.database.ExecuteNonQuery(commandInsert);
                        }
                    }

                }
            }


            // This is the same six-column match as in GetAllDocRiscontrati, negated. A staged row
            // with no recorded counterpart, or with a null cd_magDes, is returned.
            string strSQLQuery1 = @" select ID as DocEntry, a.numdoc as DocNum, isnull(a.Collo, 0) as Collo, a.datadoc as DocDate, a.cd_magDes as WhsFrom, isnull(c.WhsName,'') as WhsName, a.totalecapi as TotQta , '67' as ObjType, 'Trasf. Stock' as Tipo 
                                     from [4S_DA_RISCONTRARE] a with (nolock) 
                                        left join OWHS c  with (nolock) on a.cd_magDes = c.WhsCode
                                     where tick = @tick and not exists (
                                     select * 
                                     from [4S_RISCONTRATI] b  with (nolock) 
                                     where a.cd_magcap = b.cd_magcap and a.cd_tipdoc = b.cd_tipdoc 
		                                    and a.numdoc = b.numdoc and a.datadoc = b.datadoc and a.collo = b.collo and 
                                           (a.cd_magDes = b.cd_magDes or (CASE when a.cd_magDes = '' then 'P' else a.cd_magDes end = CASE when b.cd_magDes = '' then 'P' else b.cd_magDes end))                    
		                                    )
		                                    ";


            using (DbCommand command = this.database.GetSqlStringCommand(strSQLQuery1))
            {
                this.database.AddInParameter(command, "tick", System.Data.DbType.Int64, tick);

                using (IDataReader dataDoc = this.database.ExecuteReader(command))
                {
                    table.Load(dataDoc);
                }
            }

            // Holds one row per unmatched transfer, or no rows when every staged row has a match.
            return table;
        }
    }
}
