/*
 * Computes stock per size for items by adding quantities from three SQL Server sources. Two are
 * external databases, a stock view and a movements store, reached through connection strings named
 * from "MINEZO" or "MINEZOMOV" and the main catalog name. The third is the till tables in the
 * inherited main database. GetGiazenzaByItem returns one number for one item, warehouse and size
 * from four scalar queries. The grid methods copy stock rows, movement rows and grouped till rows
 * into PELBEVO_TMPGIACERP under one DateTime.Now.Ticks value, pivot them by size using the first
 * item's MISURA labels as column names, then delete that tick's rows. GetDTSituazioneStock follows
 * the same fill, read and delete order on PELBEVO_TMPGIACDETERP to list dated movements after an
 * opening balance per size.
 */
using System;
using System.Data;
using System.Configuration;
using System.Data.Common;
using System.Data.SqlClient;

using Microsoft.Practices.EnterpriseLibrary.Data;
using Microsoft.Practices.EnterpriseLibrary.Data.Sql;
using BelvaTro.Common.Data;

using BelvaTro.Common.Business;
using BelvaTro.BusinessLayer.Server;
using BelvaTro.Common.SAP;
using System.Collections.Generic;

namespace BelvaTro.BusinessLayer._prileBex
{
    /// <summary>
    /// Summary description for ArticoliBL
    /// </summary>
    public class ArticoliBLmineZo : ArticoliBL
    {
        /// <summary>
        /// Adds four quantities for one item, one warehouse and one size index. They come from the
        /// stock view on the first external database, the restocking view and the signed retail
        /// movements on the second, and the till rows in the main database. Each source is queried
        /// separately and yields a single scalar or at most one row, so no temporary table is
        /// involved here. The item code is bound as an integer for the stock and movement queries,
        /// so it must be numeric.
        /// </summary>
        public override decimal GetGiazenzaByItem(string itemcode, int indtag, string whscode, bool consideraListeEM)
        {
            // Both strings start empty and are filled either from the configuration file's
            // connectionStrings section or, when that lookup throws, from PELBEVO_Config with the
            // same two keys.
            string _ConnectionStringmineZo = "";
            string _ConnectionStringmineZoMov = "";
            // Parsing the main connection string is how the method learns the catalog name that
            // picks the external connection strings. A main string without Initial Catalog yields
            // an empty suffix, so the keys become plain MINEZO and MINEZOMOV.
            SqlConnectionStringBuilder connectionStringbuilder = new SqlConnectionStringBuilder(database.ConnectionString);
            string SAPDatabaseName = connectionStringbuilder.InitialCatalog;
            try
            {
                // The connection strings are looked up as "MINEZO" and "MINEZOMOV" plus the
                // catalog name, so catalog X reads "MINEZOX" and "MINEZOMOVX".
                _ConnectionStringmineZo = ConfigurationManager.ConnectionStrings["MINEZO" + SAPDatabaseName].ConnectionString;
                _ConnectionStringmineZoMov = ConfigurationManager.ConnectionStrings["MINEZOMOV" + SAPDatabaseName].ConnectionString;
            }
            catch (Exception ex)
            {
                // A missing config entry throws a NullReferenceException, and the same keys are
                // then read from PELBEVO_Config instead.
                _ConnectionStringmineZo = PELBEVO_Config.GetInstance().getValue(database, "MINEZO" + SAPDatabaseName);
                // Both keys are read again from the fallback store even when only the second one
                // was missing from the configuration file, because the first assignment is simply
                // overwritten.
                _ConnectionStringmineZoMov = PELBEVO_Config.GetInstance().getValue(database, "MINEZOMOV" + SAPDatabaseName);
            }

            // Each SqlDatabase wraps its own connection string. The first serves only the stock
            // view. The second serves both the restocking view and the MovimentiRetail table.
            Database databasemineZo = new SqlDatabase(_ConnectionStringmineZo);
            Database databasemineZoMov = new SqlDatabase(_ConnectionStringmineZoMov);

            // This starting value cannot reach the caller. The try block either assigns the
            // four-way sum or ends in the catch, which throws.
            decimal _result = -9999999;

            // qta1 holds warehouse stock, qta2 restocking, qta3 signed retail movements and qta4
            // the till delta. Each keeps 0 only until its own query succeeds.
            decimal qta1 = 0;
            decimal qta2 = 0;
            decimal qta3 = 0;
            decimal qta4 = 0;

            // indtag is an int concatenated into the column name, because column names cannot be
            // parameters. Only Tg1 to Tg30 exist.
            string query = " Select isnull(Sum(Tg" + indtag.ToString() + "),0) as Qta  FROM VS_MagCapB1 WITH (NOLOCK) where ID_BarCode = @ItemCode and Cd_MagCap = @WhsCode ";
            // Any failure inside this block, including an unparseable item code or an unexpected
            // scalar type, reaches the caller as a plain Exception whose message begins with the
            // method name.
            try
            {
                // The stock query sums the single size column across all matching view rows.
                // isnull turns an empty match into 0 rather than NULL, so the unboxing cast below
                // still receives a value when the item is not stocked in that warehouse.
                using (DbCommand cmd = databasemineZo.GetSqlStringCommand(query))
                {
                    // itemcode must parse as an int here. A FormatException is wrapped by the
                    // catch at 122.
                    databasemineZo.AddInParameter(cmd, "ItemCode", DbType.Int32, int.Parse(itemcode));
                    databasemineZo.AddInParameter(cmd, "WhsCode", DbType.String, whscode);
                    // ExecuteScalar returns a boxed int, so it is unboxed as int before widening.
                    // A direct decimal cast would throw InvalidCastException.
                    qta1 = (decimal)(int)databasemineZo.ExecuteScalar(cmd);
                }

                // Because of the GROUP BY, no row comes back when nothing matches. Read then
                // returns false and qta2 stays 0.
                query = @" select isnull(sum(qta), 0) as Qta
				            from VS_RiassortimentiRetail WITH (NOLOCK)
				            where ItemCode = @ItemCode
                               and Magazzino = @WhsCode 
					           and IndTag = @IndTag
					         group by ItemCode, Magazzino, indtag ";

                // Here the item code is bound as a string against ItemCode, while the stock and
                // movement queries bind the same value as an integer against ID_BarCode.
                using (DbCommand cmd = databasemineZoMov.GetSqlStringCommand(query))
                {
                    databasemineZoMov.AddInParameter(cmd, "ItemCode", DbType.String, itemcode);
                    databasemineZoMov.AddInParameter(cmd, "WhsCode", DbType.String, whscode);
                    databasemineZoMov.AddInParameter(cmd, "IndTag", DbType.Int32, indtag);
                    using (IDataReader dr = databasemineZoMov.ExecuteReader(cmd))
                    {
                        // At most one row can come back, because the WHERE clause fixes every
                        // grouping column to a single value.
                        if (dr.Read())
                        {
                            qta2 = DataUtils.ReadInt(dr["Qta"]);
                        }
                    }
                }

                // The sign depends on ObjType: 15 and 60 subtract, 16 and 59 add. For 67 and CV
                // the row subtracts when whscode is the source and adds when it is only the
                // destination. A row with whscode on both sides is counted once, as a subtraction.
                query = @"select isnull(SUM(Qta), 0) as Qta from (
                          SELECT isnull(  case ObjType when '15' then -Tg" + indtag.ToString() + @" when '16' then Tg" + indtag.ToString() + @" when '59' then Tg" + indtag.ToString() + @" when '60' then -Tg" + indtag.ToString() + @" end ,0) as Qta
                         FROM MovimentiRetail WITH (NOLOCK) 
                         where ID_BarCode = @ItemCode and Cd_MagNEG = @WhsCode and ObjType in ('16', '15', '59', '60')
                         union all
                         SELECT isnull( case when Cd_MagNEG = @WhsCode then -Tg" + indtag.ToString() + @" else Tg" + indtag.ToString() + @" end  ,0) as Qta
                         FROM MovimentiRetail WITH (NOLOCK) 
                         where ID_BarCode = @ItemCode and ( Cd_MagNEG = @WhsCode or Cd_MagDest = @WhsCode) and ObjType in ('67', 'CV')
                         ) as a";
                // Both UNION ALL branches filter on the same item, and the outer SUM adds their
                // signed rows into one value. Example: an ObjType 15 row with size value 2, plus a
                // type 67 row of 3 whose destination is whscode and whose source is another
                // warehouse, gives -2 + 3 = 1.
                using (DbCommand cmd = databasemineZoMov.GetSqlStringCommand(query))
                {
                    databasemineZoMov.AddInParameter(cmd, "ItemCode", DbType.Int32, int.Parse(itemcode));
                    databasemineZoMov.AddInParameter(cmd, "WhsCode", DbType.String, whscode);
                    // The scalar is unboxed as int and then widened implicitly to decimal, so the
                    // movement SUM has to come back as an integer column.
                    qta3 = (int)databasemineZoMov.ExecuteScalar(cmd);
                }
                // Till rows count only when AGGMAG = -1. Type V subtracts and type R adds, and
                // PELBEVO_CVIS_R rows subtract only in state A.
                query = @" Select isnull(Sum(Qta),0) as Qta FROM (
                            SELECT isnull(SUM(CASE WHEN TIPRIGA='V' THEN -QTA  WHEN TIPRIGA='R' THEN QTA END),0) as qta 
                            FROM PELBEVO_VEN_R  WITH (NOLOCK) 
                            WHERE ITEMCODE = @ItemCode and indtag = @IndTag AND AGGMAG=-1 and CODMAG  = @WhsCode 
                            UNION ALL
                            SELECT isnull(SUM(-QTA),0) as qta 
                            FROM PELBEVO_CVIS_R   WITH (NOLOCK)                             
                            WHERE ITEMCODE = @ItemCode and indtag = @IndTag AND AGGMAG=-1  AND STATO='A' and CODMAG  = @WhsCode
                            ) as A ";

                // The till tables are read through the inherited main database, with the item code
                // bound as text as in the restocking query. Each UNION branch wraps its own
                // isnull(SUM()), so the outer sum sees two numbers even when neither table has a
                // matching row.
                using (DbCommand cmd = database.GetSqlStringCommand(query))
                {
                    database.AddInParameter(cmd, "ItemCode", DbType.String, itemcode);
                    database.AddInParameter(cmd, "IndTag", DbType.Int32, indtag);
                    database.AddInParameter(cmd, "WhsCode", DbType.String, whscode);
                    // The unbox to decimal only works if the SUM comes back as decimal. Another
                    // column type would throw InvalidCastException.
                    qta4 = (decimal)database.ExecuteScalar(cmd);
                }

                // The result is the sum of all four sources. For example, stock 10, restocking 2,
                // movements -3 and till 1 give 10.
                _result = qta1 + qta2 + qta4 + qta3;
            }
            catch (Exception ex)
            {
                // Only the inner message is carried into the new exception.
                throw new Exception("Eccezione generata da GetGiazenzaByItem " + ex.Message);
            }
            return _result;
        }

        /// <summary>
        /// This method gets all the data in a DataTable to display as a horizontal quantity of articles
        /// </summary>
        /// <param name="itemCodes"></param>
        /// <returns></returns>
        public override DataTable GetDTGiacenzaArticoloOrizzontale(string[] itemCodes)
        {
            //per rendere la tabella unica per ogni utenze
            long _tick = DateTime.Now.Ticks;
            // Every temporary row this call writes carries _tick. Both the pivot read and the
            // closing DELETE filter on that value, so rows stored under a different tick are
            // neither read nor removed here.
            DataTable _dt = new DataTable();
            //Recupera tutte le giacenze utili ed inseriscile nella tabella PELBEVO_TMPGIACERP
            GetGiacenzaArticoloOrizzontale4S(itemCodes, new List<string>(), _tick);

            // Stock rows and movement rows are inserted as separate rows under the same tick and
            // are not netted at insert time. The final grouped SELECT adds them up per warehouse
            // and item. The empty list passed here means neither import filters by warehouse.
            GetGiacenzaArticoloOrizzontale4SMov(itemCodes, new List<string>(), _tick);

            // This INSERT stores the third source, the till rows produced by the pivot query built
            // next, in the same temporary table and under the same tick as the two imports.
            string query = @" INSERT INTO [PELBEVO_TMPGIACERP]
                                           ([Tick],[Cd_MagCap],[Id_BarCode],[Tg1],[Tg2],[Tg3],[Tg4],[Tg5],[Tg6],[Tg7]
                                           ,[Tg8],[Tg9],[Tg10],[Tg11],[Tg12],[Tg13],[Tg14],[Tg15],[Tg16],[Tg17]
                                           ,[Tg18],[Tg19],[Tg20],[Tg21],[Tg22],[Tg23],[Tg24],[Tg25],[Tg26],[Tg27]
                                           ,[Tg28],[Tg29],[Tg30],[TotaliCapi])
                                     VALUES
                                           (@Tick,@Cd_MagCap, @Id_BarCode
                                           ,@Tg1,@Tg2,  @Tg3,@Tg4,@Tg5, @Tg6,  @Tg7,  @Tg8, @Tg9, @Tg10, @Tg11, @Tg12, @Tg13
                                           ,@Tg14, @Tg15, @Tg16, @Tg17, @Tg18, @Tg19, @Tg20, @Tg21, @Tg22, @Tg23, @Tg24
                                           ,@Tg25, @Tg26, @Tg27, @Tg28, @Tg29, @Tg30, @TotaliCapi) ";

            // Passing true with an empty warehouse list makes the till query skip its warehouse
            // filter. It then covers every warehouse, like the two unfiltered imports above.
            string _select = GetQueryGiacenzaArticoloOrizzontale(itemCodes, new List<string>(), true);
            using (DbCommand cmd = database.GetSqlStringCommand(query))
            {
                cmd.CommandText = query;
                // A CommandTimeout of 0 means no time limit, which the row-by-row insert loop
                // relies on.
                cmd.CommandTimeout = 0;
                // Tick gets its value once here. Cd_MagCap, Id_BarCode, the 30 sizes and
                // TotaliCapi are declared without values and overwritten for each row read below,
                // so one command object is executed once per till row.
                database.AddInParameter(cmd, "Tick", DbType.Int64, _tick);
                database.AddInParameter(cmd, "Cd_MagCap", DbType.String);
                database.AddInParameter(cmd, "Id_BarCode", DbType.Int32);
                for (int indtag = 1; indtag <= 30; indtag++)
                {
                    database.AddInParameter(cmd, "Tg" + indtag.ToString(), DbType.Int32);
                }
                database.AddInParameter(cmd, "TotaliCapi", DbType.Int32);

                //inserice le giacenze generali nella tabella PELBEVO_TMPGIACERP attraverso la funzione
                using (IDataReader dr = database.ExecuteReader(CommandType.Text, _select))
                {
                    // Each row of the till pivot is one item in one warehouse, already summed
                    // across all of its till lines.
                    while (dr.Read())
                    {
                        // The pivot names the warehouse Magazzino and the item ItemCode. They are
                        // stored in the Cd_MagCap and Id_BarCode columns that the two imports also
                        // fill, so the final GROUP BY merges all three sources into one row.
                        database.SetParameterValue(cmd, "Cd_MagCap", DataUtils.ReadString(dr["Magazzino"], true));
                        // The ItemCode text must parse as an int to fit the Id_BarCode column.
                        database.SetParameterValue(cmd, "Id_BarCode", int.Parse(DataUtils.ReadString(dr["ItemCode"], true)));
                        for (int indtag = 1; indtag <= 30; indtag++)
                        {
                            // The cast truncates toward zero, so 2.7 becomes 2 and -1.5 becomes
                            // -1. Both branches end up storing either that truncated value or 0.
                            if ((int)DataUtils.ReadDecimal(dr["Tg" + indtag.ToString()]) != 0)
                            {
                                database.SetParameterValue(cmd, "Tg" + indtag.ToString(), (int)DataUtils.ReadDecimal(dr["Tg" + indtag.ToString()]));
                            }
                            else
                                database.SetParameterValue(cmd, "Tg" + indtag.ToString(), 0);
                        }
                        // TotaliCapi takes the pivot's Totale, which sums every till row of the
                        // item and warehouse rather than only the sizes copied above.
                        database.SetParameterValue(cmd, "TotaliCapi", (int)DataUtils.ReadDecimal(dr["Totale"])); //Totale
                        // One INSERT runs per pivot row while the reader is still open on its own
                        // command.
                        database.ExecuteNonQuery(cmd);
                    }
                }
            }

            //obtains index and taglie by itemcode
            string taglie = @" SELECT INDTAG, MISURA  
                        FROM 
                        OITM AS C   WITH (NOLOCK) 
                        Join PELBEVO_OITM_S1 AS B  WITH (NOLOCK) ON C.ItemCode=B.ItemCode 
                        join PELBEVO_TAGLIE f  WITH (NOLOCK) on f.codtagope = B.CODTAGOPE                                                   
                        WHERE B.ITEMCODE = @ItemCode ";

            // dt receives the first item's size grid: one row per INDTAG with its MISURA label,
            // found through the item's CODTAGOPE in PELBEVO_TAGLIE.
            DataTable dt = new DataTable();

            using (DbCommand cmd = database.GetSqlStringCommand(taglie))
            {
                // The size grid is read for the first item only, so every item in the request is
                // assumed to share that grid.
                database.AddInParameter(cmd, "ItemCode", DbType.String, itemCodes[0]);
                using (IDataReader dr1 = database.ExecuteReader(cmd))
                {
                    // When the item has no grid rows, dt stays empty and the final SELECT carries
                    // only the warehouse, description, item and Totale columns.
                    dt.Load(dr1);
                }
            }

            // The final SELECT reads all three sources back from the temporary table and renames
            // them for display. The warehouse description comes from OWHS.
            _select = " select Cd_MagCap as Magazzino, isnull(WhsName, '') as DesMagazzino, Id_BarCode as ItemCode ";

            // Example: a stock row with Tg2 = 5 and a movement row with Tg2 = -1 for the same item
            // and warehouse sum to 4 under size 2's MISURA label.
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                // Each size's MISURA value becomes an output column name, in brackets. Only sizes
                // defined in the grid get a column, while Totale still includes all 30.
                _select += ", SUM([Tg" + dt.Rows[i]["INDTAG"] + "]) as [" + dt.Rows[i]["MISURA"] + "] ";
            }
            // The tick is appended as a literal number. The LEFT JOIN keeps warehouses that are
            // absent from OWHS, and their name shows as an empty string through isnull.
            _select += @", SUM(TotaliCapi) as 'Totale'
                from PELBEVO_TMPGIACERP a  WITH (NOLOCK) left join OWHS b  WITH (NOLOCK) on a.Cd_MagCap = b.whsCode
                where tick = " + _tick + @"
                group by Cd_MagCap, Id_BarCode, Tick, WhsName 
                Order by Magazzino ";

            // The grouped result is fully loaded into _dt before the DELETE runs, so the returned
            // table does not depend on the temporary rows.
            using (IDataReader dr = database.ExecuteReader(CommandType.Text, _select))
            {
                _dt.Load(dr);
            }
            // Removes this request's rows once the result is loaded.
            query = "DELETE FROM PELBEVO_TMPGIACERP Where tick = " + _tick;
            database.ExecuteNonQuery(CommandType.Text, query);

            return _dt;
        }

        /// <summary>
        /// This method gets all the data in a DataTable to display as a horizontal quantity of articles
        /// </summary>
        /// <param name="itemCodes"></param>
        /// <param name="users"></param>
        /// <returns></returns>
        public override DataTable GetDTGiacenzaArticoloOrizzontale(string[] itemCodes, string users)
        {
            //se è impostato come ALLREF deve andare a prendere tutti gli itemcode che sono uguali a quello passato
            bool _islStyle = false;
            try
            {
                // A missing ALLREF setting throws on Equals. The exception is swallowed and the
                // flag stays false, so only "Y" turns on the reference expansion.
                _islStyle = ConfigurationManager.AppSettings["ALLREF"].Equals("Y");
            }
            catch (Exception)
            {

            }

            // With the expansion on, the caller's array is replaced, and every code after the
            // first plays no further part. The new list is built only from the first item's
            // REFERENZA.
            if (_islStyle)
            {
                // This selects every item sharing the first item's REFERENZA, including the item
                // itself. If the first item has no PELBEVO_OITM_S1 row the list comes back empty, and
                // the later itemCodes[0] throws.
                string queryRef = @"select s2.ItemCode from PELBEVO_OITM_S1 s1 WITH (NOLOCK) 
                           join PELBEVO_OITM_S1 s2  WITH (NOLOCK) on s2.REFERENZA = s1.REFERENZA
                           where s1.ItemCode = @itemcode";
                List<string> lista = new List<string>();
                using (DbCommand cmd = database.GetSqlStringCommand(queryRef))
                {
                    database.AddInParameter(cmd, "itemcode", DbType.String, itemCodes[0]);
                    using (IDataReader dr = database.ExecuteReader(cmd))
                    {
                        while (dr.Read())
                        {
                            // Each matching code is read from the first column as text, in the
                            // order the database returns the rows.
                            lista.Add(dr[0].ToString());
                        }
                    }
                }
                // The replaced array then drives both imports, the size grid lookup and the till
                // pivot query below.
                itemCodes = lista.ToArray();
            }


            // UtentiBL is taken from BLManager and given this instance's database before use, so
            // the enabled-warehouse lookup reads the same catalog as the rest of the method.
            UtentiBL _utentiBl = BLManager.GetInstance().GetBusinessManager<UtentiBL>();
            _utentiBl.SetDatabase(database);
            // The user's enabled warehouses restrict all three sources below.
            List<string> _magAbilitati = _utentiBl.GetMagazziniAbilitati(users);

            //per rendere la tabella unica per ogni utenze
            long _tick = DateTime.Now.Ticks;
            // _tick scopes this call's temporary rows in the same way as in the overload without
            // users.
            DataTable _dt = new DataTable();
            //Recupera tutte le giacenze utili ed inseriscile nella tabella PELBEVO_TMPGIACERP
            GetGiacenzaArticoloOrizzontale4S(itemCodes, _magAbilitati, _tick);

            // Both imports receive the enabled-warehouse list. If that list is empty they apply no
            // warehouse filter and read every warehouse.
            GetGiacenzaArticoloOrizzontale4SMov(itemCodes, _magAbilitati, _tick);

            // Same INSERT shape as the two imports, used here for the till rows of the enabled
            // warehouses.
            string query = @" INSERT INTO [PELBEVO_TMPGIACERP]
                                           ([Tick],[Cd_MagCap],[Id_BarCode],[Tg1],[Tg2],[Tg3],[Tg4],[Tg5],[Tg6],[Tg7]
                                           ,[Tg8],[Tg9],[Tg10],[Tg11],[Tg12],[Tg13],[Tg14],[Tg15],[Tg16],[Tg17]
                                           ,[Tg18],[Tg19],[Tg20],[Tg21],[Tg22],[Tg23],[Tg24],[Tg25],[Tg26],[Tg27]
                                           ,[Tg28],[Tg29],[Tg30],[TotaliCapi])
                                     VALUES
                                           (@Tick,@Cd_MagCap, @Id_BarCode
                                           ,@Tg1,@Tg2,  @Tg3,@Tg4,@Tg5, @Tg6,  @Tg7,  @Tg8, @Tg9, @Tg10, @Tg11, @Tg12, @Tg13
                                           ,@Tg14, @Tg15, @Tg16, @Tg17, @Tg18, @Tg19, @Tg20, @Tg21, @Tg22, @Tg23, @Tg24
                                           ,@Tg25, @Tg26, @Tg27, @Tg28, @Tg29, @Tg30, @TotaliCapi) ";

            string taglie = @" SELECT INDTAG, MISURA  
                                    FROM 
                                    OITM AS C   WITH (NOLOCK) 
                                    Join PELBEVO_OITM_S1 AS B  WITH (NOLOCK) ON C.ItemCode=B.ItemCode 
                                    join PELBEVO_TAGLIE f  WITH (NOLOCK) on f.codtagope = B.CODTAGOPE                                                   
                                    WHERE B.ITEMCODE = @ItemCode ";

            // The size grid is loaded before the till loop because the loop below copies only the
            // sizes listed in it.
            DataTable dt = new DataTable();

            using (DbCommand cmd = database.GetSqlStringCommand(taglie))
            {
                database.AddInParameter(cmd, "ItemCode", DbType.String, itemCodes[0]);
                using (IDataReader dr1 = database.ExecuteReader(cmd))
                {
                    dt.Load(dr1);
                }
            }

            // Passing false makes the till query always filter on the enabled warehouses. With an
            // empty list the filter becomes Magazzino in ( ''), so only rows with an empty
            // warehouse code can match.
            string _select = GetQueryGiacenzaArticoloOrizzontale(itemCodes, _magAbilitati, false);
            using (DbCommand cmd = database.GetSqlStringCommand(query))
            {
                cmd.CommandText = query;
                cmd.CommandTimeout = 0;
                // Tick is bound once, and every other parameter receives a fresh value for each
                // till row.
                database.AddInParameter(cmd, "Tick", DbType.Int64, _tick);
                database.AddInParameter(cmd, "Cd_MagCap", DbType.String);
                database.AddInParameter(cmd, "Id_BarCode", DbType.Int32);
                for (int indtag = 1; indtag <= 30; indtag++)
                {
                    database.AddInParameter(cmd, "Tg" + indtag.ToString(), DbType.Int32);
                }
                database.AddInParameter(cmd, "TotaliCapi", DbType.Int32);

                //inserice le giacenze generali nella tabella PELBEVO_TMPGIACERP attraverso la funzione
                using (IDataReader dr = database.ExecuteReader(CommandType.Text, _select))
                {
                    // Each pivot row is one item and warehouse of till data, already restricted to
                    // the user's warehouses.
                    while (dr.Read())
                    {
                        database.SetParameterValue(cmd, "Cd_MagCap", DataUtils.ReadString(dr["Magazzino"], true));
                        // ItemCode from the till tables must parse as an int to fit the integer
                        // Id_BarCode parameter.
                        database.SetParameterValue(cmd, "Id_BarCode", int.Parse(DataUtils.ReadString(dr["ItemCode"], true)));
                        for (int indtag = 1; indtag <= 30; indtag++)
                        {
                            // A size column is copied only when its index is in the first item's
                            // size grid and is otherwise set to 0. TotaliCapi still carries the
                            // full Totale, so the total can exceed the sum of the visible sizes.
                            database.SetParameterValue(cmd, "Tg" + indtag.ToString(), 0);
                            // The grid is searched linearly for each of the 30 indexes, so a grid
                            // of n sizes costs up to 30 × n comparisons per row.
                            for (int i = 0; i < dt.Rows.Count; i++)
                            {
                                // The cast requires INDTAG to be read back as an int.
                                if ((int)dt.Rows[i]["INDTAG"] == indtag)
                                {
                                    // Only grid sizes are read from the reader. This matches the
                                    // pivot query, which creates a Tg column just for each INDTAG
                                    // in the same grid.
                                    database.SetParameterValue(cmd, "Tg" + indtag.ToString(), (int)DataUtils.ReadDecimal(dr["Tg" + indtag.ToString()]));
                                    break;
                                }
                            }
                        }
                        database.SetParameterValue(cmd, "TotaliCapi", (int)DataUtils.ReadDecimal(dr["Totale"]));
                        database.ExecuteNonQuery(cmd);
                    }
                }
            }

            // This overload labels its output in English and adds Color and Descr. Color from
            // PELBEVO_OITM_S1. Missing values show as empty strings.
            _select = "select Cd_MagCap as Warehouse, isnull(WhsName, '') as WarehouseName, Id_BarCode as ItemCode, isnull(Colore,'') as Color, isnull(c.Col_forn ,'') as [Descr. Color] ";

            for (int i = 0; i < dt.Rows.Count; i++)
            {
                _select += ", SUM([Tg" + dt.Rows[i]["INDTAG"] + "]) as [" + dt.Rows[i]["MISURA"] + "] ";
            }
            // Id_BarCode is cast to nvarchar(20) so it can be compared with the text ItemCode of
            // PELBEVO_OITM_S1. Colore and Col_Forn join the GROUP BY because they are selected
            // without aggregation.
            _select += @", SUM(TotaliCapi) as 'Total'
                from PELBEVO_TMPGIACERP a with (nolock)  left join OWHS b  WITH (NOLOCK) on a.Cd_MagCap = b.whsCode
                     Left Join PELBEVO_oitm_S1 c  WITH (NOLOCK) on cast(a.Id_BarCode as nvarchar(20)) = c.ItemCode
                where tick = " + _tick + @"
                group by Cd_MagCap, Id_BarCode, Tick, WhsName, Colore, c.Col_Forn
                Order by Warehouse ";

            using (IDataReader dr = database.ExecuteReader(CommandType.Text, _select))
            {
                _dt.Load(dr);
            }
            query = "DELETE FROM PELBEVO_TMPGIACERP Where tick = " + _tick;
            // Removes this request's rows once the result is loaded.
            database.ExecuteNonQuery(CommandType.Text, query);

            return _dt;
        }

        /// <summary>
        /// This method creates all data to display as a matrix of items
        /// </summary>
        /// <param name="ItemCodes"></param>
        /// <param name="WhsCodes"></param>
        /// <param name="tick"></param>
        /// <returns></returns>
        public bool GetGiacenzaArticoloOrizzontale4S(string[] ItemCodes, List<string> WhsCodes, long tick)
        {
            // _result becomes true only after the last insert. Every exception is rethrown, so
            // callers see true or an exception.
            bool _result = false;
            string _item = ItemCodes[0];
            // Item codes are escaped and placed inside single quotes to build the IN list. Only
            // the warehouse and till queries compare them as text.
            string _items = "'" + EscapeSql(ItemCodes[0]) + "'";
            // Example: codes 10 and 11 give the list '10', '11'. The first code is read
            // unconditionally, so an empty array throws IndexOutOfRangeException here.
            for (int i = 1; i < ItemCodes.Length; i++)
            {
                _items += ", '" + EscapeSql(ItemCodes[i]) + "'";
            }
            try
            {
                SqlConnectionStringBuilder connectionStringbuilder = new SqlConnectionStringBuilder(database.ConnectionString);
                string SAPDatabaseName = connectionStringbuilder.InitialCatalog;
                // There is no PELBEVO_Config fallback in this method. A missing MINEZO plus
                // catalog entry throws NullReferenceException, which the catch rethrows.
                string _ConnectionStringmineZo = ConfigurationManager.ConnectionStrings["MINEZO" + SAPDatabaseName].ConnectionString;

                Database databasemineZo = new SqlDatabase(_ConnectionStringmineZo);

                // The SELECT lists Cd_MagCap, Id_BarCode, Tg1 to Tg30 and TotaleCapi, which are
                // exactly the columns the copy loop below reads by name.
                string query = @"Select Cd_MagCap, Id_BarCode ";
                for (int indtag = 1; indtag <= 30; indtag++)
                {
                    query += ", Tg" + indtag.ToString() + " ";
                }
                query += ", TotaleCapi from VS_MagCapB1 WITH (NOLOCK) where Id_BarCode in (" + _items + ") ";
                // An empty warehouse list means no warehouse filter, so all warehouses are read.
                if (WhsCodes.Count > 0)
                {
                    string whscodes = EscapeSql(WhsCodes[0]);
                    for (int i = 1; i <= WhsCodes.Count - 1; i++)
                    {
                        // The items are joined with "', '" and then wrapped in quotes, so
                        // ["A","B"] becomes 'A', 'B'. EscapeSql doubles any embedded quote first.
                        whscodes += "', '" + EscapeSql(WhsCodes[i]);
                    }
                    query += " and Cd_MagCap in( '" + whscodes + "') ";
                }
                string queryExe = @" INSERT INTO [PELBEVO_TMPGIACERP]
                                           ([Tick],[Cd_MagCap],[Id_BarCode],[Tg1],[Tg2],[Tg3],[Tg4],[Tg5],[Tg6],[Tg7]
                                           ,[Tg8],[Tg9],[Tg10],[Tg11],[Tg12],[Tg13],[Tg14],[Tg15],[Tg16],[Tg17]
                                           ,[Tg18],[Tg19],[Tg20],[Tg21],[Tg22],[Tg23],[Tg24],[Tg25],[Tg26],[Tg27]
                                           ,[Tg28],[Tg29],[Tg30],[TotaliCapi])
                                     VALUES
                                           (@Tick,@Cd_MagCap,@Id_BarCode
                                           ,@Tg1,@Tg2,  @Tg3,@Tg4,@Tg5, @Tg6,  @Tg7,  @Tg8, @Tg9, @Tg10, @Tg11, @Tg12, @Tg13
                                           ,@Tg14, @Tg15, @Tg16, @Tg17, @Tg18, @Tg19, @Tg20, @Tg21, @Tg22, @Tg23, @Tg24
                                           ,@Tg25, @Tg26, @Tg27, @Tg28, @Tg29, @Tg30,@TotaliCapi) ";

                // The reader streams from the mineZo database while each row is inserted into
                // the main database through a separate command.
                using (DbCommand cmdExe = database.GetSqlStringCommand(queryExe), cmd = databasemineZo.GetSqlStringCommand(query))
                {
                    // Both commands get CommandTimeout 0, so neither the stock read nor the
                    // row-by-row inserts are cut off, however many rows the item list produces.
                    cmd.CommandText = query;
                    cmd.CommandTimeout = 0;
                    cmdExe.CommandText = queryExe;
                    cmdExe.CommandTimeout = 0;
                    //popolamento tabella dati temporanei con i valori per la ricerca delle giacenze mineZo
                    database.AddInParameter(cmdExe, "Tick", DbType.Int64, tick);
                    // Tick carries the caller's value for every inserted row. The other parameters
                    // are placeholders that are filled per row.
                    database.AddInParameter(cmdExe, "Cd_MagCap", DbType.String);
                    database.AddInParameter(cmdExe, "Id_BarCode", DbType.Int32);
                    for (int indtag = 1; indtag <= 30; indtag++)
                    {
                        database.AddInParameter(cmdExe, "Tg" + indtag.ToString(), DbType.Int32);
                    }
                    database.AddInParameter(cmdExe, "TotaliCapi", DbType.Int32);

                    //inserice le giacenze generali nella tabella PELBEVO_TMPGIACERP attraverso la funzione
                    using (IDataReader dr = databasemineZo.ExecuteReader(cmd))
                    {
                        // Each stock row is copied one to one, with no grouping. Two view rows for
                        // the same item and warehouse become two temporary rows, which the
                        // caller's final SELECT adds together.
                        while (dr.Read())
                        {
                            database.SetParameterValue(cmdExe, "Cd_MagCap", DataUtils.ReadString(dr["Cd_MagCap"], true));
                            // Id_BarCode is read as an int, matching the Int32 parameter of the
                            // temporary table.
                            database.SetParameterValue(cmdExe, "Id_BarCode", DataUtils.ReadInt(dr["Id_BarCode"]));
                            for (int indtag = 1; indtag <= 30; indtag++)
                            {
                                database.SetParameterValue(cmdExe, "Tg" + indtag.ToString(), DataUtils.ReadInt(dr["Tg" + indtag.ToString()]));
                            }
                            // The total is copied from the source view's TotaleCapi and is not
                            // recomputed from the 30 sizes.
                            database.SetParameterValue(cmdExe, "TotaliCapi", DataUtils.ReadInt(dr["TotaleCapi"]));
                            database.ExecuteNonQuery(cmdExe);
                        }
                    }
                }
                _result = true;
            }
            catch (Exception ex)
            {
                _result = false;
                throw;
            }

            return _result;
        }

        /// <summary>
        /// This method creates all data to display as a matrix of items
        /// </summary>
        /// <param name="ItemCodes"></param>
        /// <param name="WhsCodes"></param>
        /// <param name="tick"></param>
        /// <returns></returns>
        public bool GetGiacenzaArticoloOrizzontale4SMov(string[] ItemCodes, List<string> WhsCodes, long tick)
        {
            bool _result = false;
            string _item = ItemCodes[0];
            try
            {
                SqlConnectionStringBuilder connectionStringbuilder = new SqlConnectionStringBuilder(database.ConnectionString);
                string SAPDatabaseName = connectionStringbuilder.InitialCatalog;

                // The movements key is MINEZOMOV plus the catalog name, and here it is read only
                // from the configuration file.
                string _ConnectionStringmineZoMov = ConfigurationManager.ConnectionStrings["MINEZOMOV" + SAPDatabaseName].ConnectionString;
                Database databasemineZoMov = new SqlDatabase(_ConnectionStringmineZoMov);

                // The quoted item list is built the same way as in the stock import.
                string _items = "'" + EscapeSql(ItemCodes[0]) + "'";
                for (int i = 1; i < ItemCodes.Length; i++)
                {
                    _items += ", '" + EscapeSql(ItemCodes[i]) + "'";
                }

                // Three UNION ALL branches feed one reader. The first handles ObjType 15, 16, 59
                // and 60, with a sign chosen per type. The other two split each 67 or CV movement
                // into an outgoing row and an incoming row.
                string select = @"Select Cd_MagNEG as Cd_MagCap, Id_BarCode ";
                for (int indtag = 1; indtag <= 30; indtag++)
                {
                    // Example: a row with ObjType 15 and Tg4 = 2 yields Tg4 = -2, while ObjType 16
                    // with Tg4 = 2 yields 2. The WHERE clause restricts rows to the four listed
                    // types, so the CASE always matches one of them.
                    select += @", isnull(  case ObjType when '15' then - Tg" + indtag.ToString() + @" when '16' then Tg" + indtag.ToString() + @" when '59' then Tg" + indtag.ToString() + @" when '60' then - Tg" + indtag.ToString() + @" end ,0) as Tg" + indtag.ToString() + @" ";
                }
                select = select + @" from MovimentiRetail WITH (NOLOCK) where Id_BarCode in (" + _items + ") and ObjType in ('16', '15', '59', '60') ";
                // The warehouse filter in this branch applies to Cd_MagNEG, the column that is
                // returned as Cd_MagCap.
                if (WhsCodes.Count > 0)
                {
                    string whscodes = EscapeSql(WhsCodes[0]);
                    for (int i = 1; i <= WhsCodes.Count - 1; i++)
                    {
                        whscodes += "', '" + EscapeSql(WhsCodes[i]);
                    }
                    select += " and Cd_MagNEG in( '" + whscodes + "') ";
                }
                select += @"union all
                                 Select Cd_MagNEG as Cd_MagCap, Id_BarCode ";
                for (int indtag = 1; indtag <= 30; indtag++)
                {
                    // Movements of ObjType 67 and CV produce two rows each. This branch takes them
                    // out of the source warehouse (Cd_MagNEG), and the next branch puts them into
                    // the destination (Cd_MagDest). Each branch applies the warehouse filter to
                    // its own column, so a transfer between two listed warehouses nets to zero.
                    select += @", isnull( -Tg" + indtag.ToString() + ",0)  as Tg" + indtag.ToString() + @" ";
                }
                // This branch reports each transfer under its source warehouse with every size
                // negated.
                select = select + @" from MovimentiRetail WITH (NOLOCK) where Id_BarCode in (" + _items + ") and ObjType in ('67', 'CV') ";
                if (WhsCodes.Count > 0)
                {
                    string whscodes = EscapeSql(WhsCodes[0]);
                    for (int i = 1; i <= WhsCodes.Count - 1; i++)
                    {
                        whscodes += "', '" + EscapeSql(WhsCodes[i]);
                    }
                    select = select + " and Cd_MagNEG in( '" + whscodes + "') ";
                }
                select += @"union all
                                 Select Cd_MagDest as Cd_MagCap, Id_BarCode ";
                for (int indtag = 1; indtag <= 30; indtag++)
                {
                    // The third branch reports the same transfers under Cd_MagDest with positive
                    // sizes. Example: moving 3 pieces of size 1 from W1 to W2 gives W1 Tg1 = -3
                    // and W2 Tg1 = 3, which add to 0 when both warehouses are listed.
                    select += @", isnull( Tg" + indtag.ToString() + @" ,0)  as Tg" + indtag.ToString() + @" ";
                }
                select = select + @" from MovimentiRetail WITH (NOLOCK) where Id_BarCode in (" + _items + ") and ObjType in ('67', 'CV') ";
                if (WhsCodes.Count > 0)
                {
                    string whscodes = EscapeSql(WhsCodes[0]);
                    for (int i = 1; i <= WhsCodes.Count - 1; i++)
                    {
                        whscodes += "', '" + EscapeSql(WhsCodes[i]);
                    }
                    select = select + " and Cd_MagDest in( '" + whscodes + "') ";
                }
                string insert = @" INSERT INTO [PELBEVO_TMPGIACERP]
                                           ([Tick],[Cd_MagCap],[Id_BarCode],[Tg1],[Tg2],[Tg3],[Tg4],[Tg5],[Tg6],[Tg7]
                                           ,[Tg8],[Tg9],[Tg10],[Tg11],[Tg12],[Tg13],[Tg14],[Tg15],[Tg16],[Tg17]
                                           ,[Tg18],[Tg19],[Tg20],[Tg21],[Tg22],[Tg23],[Tg24],[Tg25],[Tg26],[Tg27]
                                           ,[Tg28],[Tg29],[Tg30],[TotaliCapi])
                                     VALUES
                                           (@Tick,@Cd_MagCap,@Id_BarCode
                                           ,@Tg1,@Tg2,  @Tg3,@Tg4,@Tg5, @Tg6,  @Tg7,  @Tg8, @Tg9, @Tg10, @Tg11, @Tg12, @Tg13
                                           ,@Tg14, @Tg15, @Tg16, @Tg17, @Tg18, @Tg19, @Tg20, @Tg21, @Tg22, @Tg23, @Tg24
                                           ,@Tg25, @Tg26, @Tg27, @Tg28, @Tg29, @Tg30, @TotaliCapi) ";

                // The reader runs on the movements database, while each row is inserted through
                // the main database.
                using (DbCommand cmdInsert = database.GetSqlStringCommand(insert), cmd = databasemineZoMov.GetSqlStringCommand(select))
                {
                    cmd.CommandText = select;
                    cmd.CommandTimeout = 0;
                    cmdInsert.CommandText = insert;
                    cmdInsert.CommandTimeout = 0;
                    //popolamento tabella dati temporanei con i valori per la ricerca delle giacenze mineZo
                    database.AddInParameter(cmdInsert, "Tick", DbType.Int64, tick);
                    database.AddInParameter(cmdInsert, "Cd_MagCap", DbType.String);
                    database.AddInParameter(cmdInsert, "Id_BarCode", DbType.Int32);
                    for (int indtag = 1; indtag <= 30; indtag++)
                    {
                        database.AddInParameter(cmdInsert, "Tg" + indtag.ToString(), DbType.Int32);
                    }
                    database.AddInParameter(cmdInsert, "TotaliCapi", DbType.Int32);

                    // The total for each movement row is recomputed as the sum of its 30 sizes,
                    // because the union does not select a total column. The warehouse-stock import
                    // instead copies TotaleCapi from its source.
                    int totaliCapi = 0;
                    //inserice le giacenze dei movimenti nella tabella PELBEVO_TMPGIACERP attraverso la funzione
                    using (IDataReader dr = databasemineZoMov.ExecuteReader(cmd))
                    {
                        while (dr.Read())
                        {
                            // The running total is reset for every row, so each movement row's
                            // TotaliCapi is only its own 30 sizes. Example: Tg1 = -2 and Tg3 = -1
                            // give TotaliCapi = -3.
                            totaliCapi = 0;
                            database.SetParameterValue(cmdInsert, "Cd_MagCap", DataUtils.ReadString(dr["Cd_MagCap"], true));
                            database.SetParameterValue(cmdInsert, "Id_BarCode", DataUtils.ReadInt(dr["Id_BarCode"]));
                            for (int indtag = 1; indtag <= 30; indtag++)
                            {
                                database.SetParameterValue(cmdInsert, "Tg" + indtag.ToString(), DataUtils.ReadInt(dr["Tg" + indtag.ToString()]));
                                totaliCapi += DataUtils.ReadInt(dr["Tg" + indtag.ToString()]);
                            }
                            database.SetParameterValue(cmdInsert, "TotaliCapi", totaliCapi);
                            database.ExecuteNonQuery(cmdInsert);
                        }
                    }
                }
                _result = true;
            }
            catch (Exception ex)
            {
                _result = false;
                throw;
            }

            return _result;
        }

        /// <summary>
        /// Builds the till pivot SQL without running it: one row per item and warehouse, with a
        /// column per size in the first item's grid plus a Totale. The callers execute the text and
        /// read Magazzino, ItemCode, TgN and Totale by name. Only the size grid is read from the
        /// database here. The item and warehouse lists are spliced into the text after EscapeSql.
        /// </summary>
        public override string GetQueryGiacenzaArticoloOrizzontale(string[] ItemCodes, List<string> WhsCodes, bool NoMagOK = false)
        {
            string _Item;

            // Only the first item decides which Tg columns the pivot contains, whatever the other
            // items' grids are.
            _Item = ItemCodes[0];
            // This is the same grid query the callers run, so the Tg columns produced here line up
            // with the labels they apply.
            string taglie = @" SELECT INDTAG, MISURA  
                        FROM 
                        OITM AS C   WITH (NOLOCK) 
                        Join PELBEVO_OITM_S1 AS B  WITH (NOLOCK) ON C.ItemCode=B.ItemCode 
                        join PELBEVO_TAGLIE f  WITH (NOLOCK) on f.codtagope = B.CODTAGOPE                                                   
                        WHERE B.ITEMCODE = @ItemCode ";

            DataTable dt = new DataTable();

            using (DbCommand cmd = database.GetSqlStringCommand(taglie))
            {
                database.AddInParameter(cmd, "ItemCode", DbType.String, _Item);
                using (IDataReader dr = database.ExecuteReader(cmd))
                {
                    dt.Load(dr);
                }
            }

            string _items = "'" + EscapeSql(ItemCodes[0]) + "'";
            for (int i = 1; i < ItemCodes.Length; i++)
            {
                _items += ", '" + EscapeSql(ItemCodes[i]) + "'";
            }

            // _whscodes lacks its outer quotes, which the IN clauses below add, so an empty list
            // still produces ( '').
            string _whscodes = "";
            if (WhsCodes.Count > 0)
            {
                _whscodes = EscapeSql(WhsCodes[0]);
                for (int i = 1; i <= WhsCodes.Count - 1; i++)
                {
                    _whscodes += "', '" + EscapeSql(WhsCodes[i]);
                }
            }

            string query = "";

            // Till sales (V) count as exits, returns (R) as entries, and PELBEVO_CVIS_R rows in state
            // A as exits. All of them count only when AGGMAG = -1.
            query = @" with temp as (
                        select * from (                                   
                                    select
                                    r.ItemCode                                   
                                    ,t.CodMag as Magazzino                                                       
                                    , 0 as Entrate
                                    ,Qta as Uscite                                  
                                    , r.INDTAG as Indtag                                 
                                    from pelbevo_ven_r r with (nolock) 
                                    left outer join pelbevo_ven_t t  WITH (NOLOCK) on t.ID=r.ID_TESTATA                                       
                                    left outer join PELBEVO_OITM_S1 S1  WITH (NOLOCK) ON S1.ItemCode=r.ItemCode                               
                                    where TipRiga='V' AND r.AGGMAG = -1 

                                    union all

                                    select
                                    r.ItemCode                                  
                                    ,t.CodMag as Magazzino                                              
                                    , Qta as Entrate
                                    ,0 as Uscite                                 
                                    , r.INDTAG as Indtag                                 
                                    from pelbevo_ven_r r with (nolock) 
                                    left outer join pelbevo_ven_t t  WITH (NOLOCK) on t.ID=r.ID_TESTATA                                    
                                    left outer join PELBEVO_OITM_S1 S1  WITH (NOLOCK) ON S1.ItemCode=r.ItemCode                                
                                    where TipRiga='R' AND r.AGGMAG = -1 

                                     union all 

                                    select
                                    r.ItemCode 
                                    ,t.CodMag as Magazzino                                             
                                    , 0 as Entrate
                                    ,Qta as Uscite                                  
                                    , r.INDTAG as Indtag                                
                                    from pelbevo_Cvis_r r with (nolock) 
                                    left outer join pelbevo_Cvis_t t  WITH (NOLOCK) on t.Id_locale=r.Id_Locale                                  
                                    left outer join PELBEVO_OITM_S1 S1  WITH (NOLOCK) ON S1.ItemCode=r.ItemCode                                
                                    where r.AGGMAG = -1 AND  r.stato = 'A'                                 
						           
                            ) A                                     
                             where itemcode in (" + _items + ") ";

            // With NoMagOK true and no warehouses the filter is skipped and all warehouses are
            // returned. With NoMagOK false the IN filter is always appended, even when the list is
            // empty.
            if (NoMagOK)
            {
                if (WhsCodes.Count > 0)
                {
                    query = query + "  and Magazzino in ( '" + _whscodes + "') ";
                }
            }
            else
            {
                query = query + "  and Magazzino in ( '" + _whscodes + "') ";
            }
            // Closes the CTE and starts the outer SELECT, which folds the per-size inner rows of
            // each item and warehouse into one row.
            query += " ) \r\n                select \r\n                 Magazzino, ItemCode ";
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                // Outer columns are named TgN by size index rather than by MISURA, so the callers
                // can read them under the same names they use for inserting.
                query += ", SUM([Tg" + dt.Rows[i]["INDTAG"] + "]) as [Tg" + dt.Rows[i]["INDTAG"] + "] ";
            }
            query += ", SUM(Totale) as 'Totale'\r\n                from \r\n                (\r\n                Select ItemCode, Magazzino ";
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                // The inner query groups by ItemCode, Magazzino and indtag, so each inner row
                // belongs to one size. The CASE puts that row's net in its own Tg column and NULL
                // in the others, and the outer SUM folds them into one row per item and warehouse.
                // For example, size 2 with entries 1 and exits 3 gives Tg2 = -2.
                query += ", CASE WHEN INDTAG=" + dt.Rows[i]["INDTAG"] + " THEN SUM(Entrate-Uscite) END AS [Tg" + dt.Rows[i]["INDTAG"] + "] ";
            }
            // The inner Totale sums every till row of its size group, grid size or not. The outer
            // SUM then adds all groups of the item and warehouse.
            query += @" , SUM(Entrate-Uscite) as [Totale]
                from temp as b
                group by ItemCode,  Magazzino , indtag             
                ) as x
                group by  ItemCode, Magazzino Order by Magazzino ";
            return query;
        }

        /// <summary>
        /// Lists the movements of one item in one warehouse after a per-size opening balance.
        /// Stock-database movements are copied first through GetGiacenzaDettaglio4S, and till rows
        /// are copied next from GetQueryGiacenzaDettaglio. A final query folds everything dated
        /// before DataDa into one balance row per size and lists the remaining rows up to the end
        /// of DataA.
        /// </summary>
        public override DataTable GetDTSituazioneStock(string itemcode, string whscode, bool ListeAttivate, bool Totali, DateTime DataDa, DateTime DataA)
        {
            // _tick tags this call's detail rows. Both the balance query and the closing DELETE
            // filter on it.
            long _tick = DateTime.Now.Ticks;
            SqlConnectionStringBuilder connectionStringbuilder = new SqlConnectionStringBuilder(database.ConnectionString);
            string SAPDatabaseName = connectionStringbuilder.InitialCatalog;
            // There is no PELBEVO_Config fallback here, so a missing "MINEZO" + catalog entry
            // throws.
            string _ConnectionStringmineZo = ConfigurationManager.ConnectionStrings["MINEZO" + SAPDatabaseName].ConnectionString;

            Database databasemineZo = new SqlDatabase(_ConnectionStringmineZo);

            DataTable _dt = new DataTable();


            // The 4S movements are inserted before the till rows, and both must be present before
            // the balance query at 779 reads the tick.
            GetGiacenzaDettaglio4S(itemcode, whscode, DataDa, DataA, _tick);

            // The till detail rows come from the main database, so the reader and the insert both
            // run through database.
            string query = GetQueryGiacenzaDettaglio();

            string _insert = @" INSERT INTO [PELBEVO_TMPGIACDETERP]
                                       ([Tick],[ItemCode],[TipoDoc],[ObjType],[Causale],[Num_Doc],[CodiceBP],[DescrizioneBP]
                                       ,[Data_reg],[Magazzino],[Indtag],[Qta],[Segno],[PrezzoUni],[Docentry])
                                    VALUES
                                       (@Tick, @ItemCode, @TipoDoc, @ObjType, @Causale, @Num_Doc, @CodiceBP,@DescrizioneBP
                                       ,@Data_reg, @Magazzino, @Indtag, @Qta, @Segno, @PrezzoUni, @Docentry) ";

            //inserice i movimenti di dettaglio nella tabella PELBEVO_TMPGIACDETERP
            using (DbCommand cmdInsert = database.GetSqlStringCommand(_insert), cmd = database.GetSqlStringCommand(query))
            {
                cmd.CommandText = query;
                cmd.CommandTimeout = 0;
                // The parameter names Item and WhsCode match the placeholders in the till detail
                // query's outer filter.
                database.AddInParameter(cmd, "Item", DbType.String, itemcode);
                database.AddInParameter(cmd, "WhsCode", DbType.String, whscode);

                cmdInsert.CommandText = _insert;
                cmdInsert.CommandTimeout = 0;
                // Tick is fixed for the whole loop, and every other insert parameter is set for
                // each till row.
                database.AddInParameter(cmdInsert, "Tick", DbType.Int64, _tick);
                database.AddInParameter(cmdInsert, "ItemCode", DbType.Int32);
                database.AddInParameter(cmdInsert, "TipoDoc", DbType.String);
                database.AddInParameter(cmdInsert, "ObjType", DbType.String);
                database.AddInParameter(cmdInsert, "Causale", DbType.String);
                database.AddInParameter(cmdInsert, "Num_Doc", DbType.String);
                database.AddInParameter(cmdInsert, "CodiceBP", DbType.String);
                database.AddInParameter(cmdInsert, "DescrizioneBP", DbType.String);
                database.AddInParameter(cmdInsert, "Data_reg", DbType.DateTime);
                database.AddInParameter(cmdInsert, "Magazzino", DbType.String);
                database.AddInParameter(cmdInsert, "Indtag", DbType.Int32);
                database.AddInParameter(cmdInsert, "Qta", DbType.Int32);
                database.AddInParameter(cmdInsert, "Segno", DbType.String);
                database.AddInParameter(cmdInsert, "PrezzoUni", DbType.Decimal);
                database.AddInParameter(cmdInsert, "Docentry", DbType.Int32);

                using (IDataReader dr = database.ExecuteReader(cmd))
                {
                    while (dr.Read())
                    {
                        // ItemCode from the till tables is text and must parse as an int for the
                        // integer column, or int.Parse throws.
                        database.SetParameterValue(cmdInsert, "ItemCode", int.Parse(DataUtils.ReadString(dr["ItemCode"], true)));
                        database.SetParameterValue(cmdInsert, "TipoDoc", DataUtils.ReadString(dr["TipoDoc"], true));
                        database.SetParameterValue(cmdInsert, "ObjType", DataUtils.ReadString(dr["ObjType"], true));
                        database.SetParameterValue(cmdInsert, "Causale", DataUtils.ReadString(dr["Causale"], true));
                        // Num_Doc is read as an int and stored as text, so a non-numeric document
                        // number becomes whatever ReadInt returns.
                        database.SetParameterValue(cmdInsert, "Num_Doc", DataUtils.ReadInt(dr["Num_Doc"]).ToString());
                        database.SetParameterValue(cmdInsert, "CodiceBP", DataUtils.ReadString(dr["CodiceBP"], true));
                        database.SetParameterValue(cmdInsert, "DescrizioneBP", DataUtils.ReadString(dr["DescrizioneBP"], true));
                        database.SetParameterValue(cmdInsert, "Data_reg", DataUtils.ReadDateTime(dr["Data_reg"]));
                        database.SetParameterValue(cmdInsert, "Magazzino", DataUtils.ReadString(dr["Magazzino"], true));
                        database.SetParameterValue(cmdInsert, "Indtag", DataUtils.ReadInt(dr["Indtag"]));
                        // Qta arrives as a decimal and is truncated toward zero, so 1.9 is stored
                        // as 1.
                        database.SetParameterValue(cmdInsert, "Qta", (int)DataUtils.ReadDecimal(dr["Qta"]));
                        // Segno is '+' for returns and '-' for sales and PELBEVO_CVIS_R rows, as
                        // set by the till detail query. The balance query turns it into Entrate or
                        // Uscite.
                        database.SetParameterValue(cmdInsert, "Segno", DataUtils.ReadString(dr["Segno"], true));
                        database.SetParameterValue(cmdInsert, "PrezzoUni", DataUtils.ReadDecimal(dr["PrezzoUni"]));
                        database.SetParameterValue(cmdInsert, "Docentry", DataUtils.ReadInt32(dr["Docentry"]));
                        database.ExecuteNonQuery(cmdInsert);
                    }
                }
            }

            // The first branch folds every movement before DataDa into one opening row per item,
            // warehouse and size, dated DataDa. A positive net goes to Entrate and a negative net
            // goes to Uscite as a positive number. For example, entries 5 and exits 8 give Uscite
            // 3, and a net of zero gives 0 in both.
            query = @" with tempr as (
                        select ItemCode, 'Saldo per misura' as Tipo_Doc, '' as ObjType, '' as Causale, '0' as Num_Doc, '' as CodiceBP, '' as DescrizioneBP, @DataDa as Data_reg, Magazzino, Misura,
	                        CASE WHEN SUM(entrate) - SUM(uscite) >= 0 THEN SUM(entrate) - SUM(uscite) ELSE 0 END as Entrate, 
                            CASE WHEN SUM(entrate) - SUM(uscite) <= 0 THEN SUM(uscite) - SUM(entrate) ELSE 0 END as Uscite,
                              0 as PrezzoUni, IndTag, 0 as DocEntry
                        from (
                         select a.ItemCode, Magazzino, Misura,
		                        case when Segno = '+' then Qta else 0 end as Entrate, 
		                        case when Segno = '-' then Qta else 0 end as Uscite, 
		                        a.IndTag
                         from PELBEVO_TMPGIACDETERP a  WITH (NOLOCK) 
	                        join Pelbevo_oitm_s1 b  WITH (NOLOCK) on cast(a.ItemCode as nvarchar(20)) = b.ItemCode 
	                        join Pelbevo_Taglie c  WITH (NOLOCK) on b.codtagope = c.codtagope and a.indtag = c.indtag
                         where Data_reg < @DataDa  and tick = @tick
                        ) as f
                        group by ItemCode, Magazzino, Misura, IndTag    
                          
                        union all

                        select a.ItemCode, TipoDoc as Tipo_Doc,  ObjType, Causale, Num_Doc, CodiceBP, DescrizioneBP, Data_reg, Magazzino, Misura,
	                        case when Segno = '+' then Qta else 0 end as Entrate, 
	                        case when Segno = '-' then Qta else 0 end as Uscite, 
	                        PrezzoUni, a.IndTag, DocEntry
                        from PELBEVO_TMPGIACDETERP a with (nolock) 
	                        join Pelbevo_oitm_s1 b  WITH (NOLOCK) on cast(a.ItemCode as nvarchar(20)) = b.ItemCode 
	                        join Pelbevo_Taglie c  WITH (NOLOCK) on b.codtagope = c.codtagope and a.indtag = c.indtag
                        where data_reg >= @DataDa and Data_reg < dateadd(day, 1, @DataA) and tick = @tick
                        )
                        select * from tempr
                        Order by Data_reg, objtype, Num_doc, IndTag ";

            // Both branches inner-join PELBEVO_TAGLIE on the item's CODTAGOPE and INDTAG. Rows
            // whose size is not in the item's grid are therefore left out of both the opening
            // balance and the listing.
            using (DbCommand cmd = database.GetSqlStringCommand(query))
            {
                database.AddInParameter(cmd, "tick", DbType.Int64, _tick);
                // DbType.Date drops the time part of DataDa and DataA.
                database.AddInParameter(cmd, "DataDa", DbType.Date, DataDa);
                // Rows up to the end of DataA are kept by comparing with the day after it. For
                // DataA on day D, a row at 18:00 on D is listed and one at 00:00 on D+1 is not.
                database.AddInParameter(cmd, "DataA", DbType.Date, DataA);
                cmd.CommandTimeout = 0;
                using (IDataReader dr = database.ExecuteReader(cmd))
                {
                    _dt.Load(dr);
                }
            }
            // Removes this request's detail rows once the result is loaded.
            database.ExecuteNonQuery(CommandType.Text, "DELETE FROM PELBEVO_TMPGIACDETERP Where tick = " + _tick);

            return _dt;
        }

        /// <summary>
        /// This method creates all detail data to display as a matrix of items
        /// </summary>
        /// <param name="ItemCodes"></param>
        /// <param name="WhsCodes"></param>
        /// <param name="tick"></param>
        /// <returns></returns>
        public bool GetGiacenzaDettaglio4S(string ItemCodes, string WhsCodes, DateTime DataDa, DateTime DataA, long tick)
        {
            // _result becomes true only after the copy loop. Exceptions are rethrown, so callers
            // see true or an exception.
            bool _result = false;
            try
            {
                SqlConnectionStringBuilder connectionStringbuilder = new SqlConnectionStringBuilder(database.ConnectionString);
                string SAPDatabaseName = connectionStringbuilder.InitialCatalog;

                // The key is MINEZO plus the catalog name, read only from the configuration file.
                string _ConnectionStringmineZo = ConfigurationManager.ConnectionStrings["MINEZO" + SAPDatabaseName].ConnectionString;

                // The movement query built next cross-joins master..spt_values numbers 1 to 30,
                // turning each movement into 30 candidate rows, one per size. The outer filter
                // keeps nonzero sizes. Example: Tg2 = 3 and Tg5 = 1 become two rows, Indtag 2 with
                // Qta 3 and Indtag 5 with Qta 1.
                Database databasemineZo = new SqlDatabase(_ConnectionStringmineZo);

                // ObjType is fixed at '0' and CodiceBP and DescrizioneBP are empty for these rows.
                string querymineZo = @"select * from ( Select Id_BarCode as ItemCode,Cd_TipDoc as TipoDoc, '0' as ObjType,DesCau as Causale, NUmDoc as Num_Doc,
                                    '' as CodiceBP, '' as DescrizioneBP, DataDoc as Data_reg, Cd_MagCap as Magazzino,   tgidx.idx as Indtag,
                                     Qta = case idx when 1 then d.Tg1 when 2 then d.Tg2 when 3 then d.Tg3 when 4 then Tg4 when 5 then Tg5 when 6 then Tg6 when 7 then Tg7 when 8 then Tg8 when 9 then Tg9 when 10 then tg10
                                       when 11 then d.Tg11 when 12 then d.Tg12 when 13 then d.Tg13 when 14 then Tg14 when 15 then Tg15 when 16 then Tg16 when 17 then Tg17 when 18 then Tg18 when 19 then Tg19 when 20 then tg20
                                       when 21 then d.Tg21 when 22 then d.Tg22 when 23 then d.Tg23 when 24 then Tg24 when 25 then Tg25 when 26 then Tg26 when 27 then Tg27 when 28 then Tg28 when 29 then Tg29 when 30 then tg30
                                      end , segno
                                    from VS_MagCapMovB1 d WITH (NOLOCK) 
	                                    cross join ( SELECT idx=number FROM master..spt_values WHERE type='P' AND number BETWEEN 1 AND 30
                                    ) tgidx
                                    where Id_BarCode = @ItemCode and Cd_MagCap = @magazzino ) as a where Qta <> 0 ";

                // The rows are written with the same columns the till detail rows use, so the
                // caller's balance query treats both sources alike.
                string query = @" INSERT INTO [PELBEVO_TMPGIACDETERP]
                                       ([Tick],[ItemCode],[TipoDoc],[ObjType],[Causale],[Num_Doc],[CodiceBP],[DescrizioneBP]
                                       ,[Data_reg],[Magazzino],[Indtag],[Qta],[Segno],[PrezzoUni],[Docentry])
                                 VALUES
                                       (@Tick, @ItemCode, @TipoDoc, @ObjType, @Causale, @Num_Doc, @CodiceBP,@DescrizioneBP
                                       ,@Data_reg, @Magazzino, @Indtag, @Qta, @Segno,@PrezzoUni,@Docentry) ";

                //inserice i movimenti di dettaglio nella tabella PELBEVO_TMPGIACDETERP
                using (DbCommand cmdInsert = database.GetSqlStringCommand(query), cmd = databasemineZo.GetSqlStringCommand(querymineZo))
                {
                    cmd.CommandText = querymineZo;
                    cmd.CommandTimeout = 0;
                    // The single item code is parsed for the integer Id_BarCode parameter. A
                    // non-numeric value throws FormatException before anything is read.
                    databasemineZo.AddInParameter(cmd, "ItemCode", DbType.Int32, int.Parse(ItemCodes));
                    // All movements of the item in this warehouse are copied whatever their date.
                    // GetDTSituazioneStock applies the date range when it reads the rows back by
                    // tick.
                    databasemineZo.AddInParameter(cmd, "magazzino", DbType.String, WhsCodes);

                    cmdInsert.CommandText = query;
                    cmdInsert.CommandTimeout = 0;
                    database.AddInParameter(cmdInsert, "Tick", DbType.Int64, tick);
                    database.AddInParameter(cmdInsert, "ItemCode", DbType.Int32);
                    database.AddInParameter(cmdInsert, "TipoDoc", DbType.String);
                    database.AddInParameter(cmdInsert, "ObjType", DbType.String);
                    database.AddInParameter(cmdInsert, "Causale", DbType.String);
                    database.AddInParameter(cmdInsert, "Num_Doc", DbType.String);
                    database.AddInParameter(cmdInsert, "CodiceBP", DbType.String);
                    database.AddInParameter(cmdInsert, "DescrizioneBP", DbType.String);
                    database.AddInParameter(cmdInsert, "Data_reg", DbType.DateTime);
                    database.AddInParameter(cmdInsert, "Magazzino", DbType.String);
                    database.AddInParameter(cmdInsert, "Indtag", DbType.Int32);
                    database.AddInParameter(cmdInsert, "Qta", DbType.Int32);
                    database.AddInParameter(cmdInsert, "Segno", DbType.String);
                    // Rows from the 4S movement view have no price or document entry, so these
                    // parameters stay fixed at 0 for every insert.
                    database.AddInParameter(cmdInsert, "PrezzoUni", DbType.Decimal, 0);
                    database.AddInParameter(cmdInsert, "Docentry", DbType.Int32, 0);

                    using (IDataReader dr = databasemineZo.ExecuteReader(cmd))
                    {
                        while (dr.Read())
                        {
                            // Each expanded row becomes one detail row. Segno is copied unchanged
                            // from the view, and the balance query uses it as the direction.
                            database.SetParameterValue(cmdInsert, "ItemCode", DataUtils.ReadInt32(dr["ItemCode"]));
                            database.SetParameterValue(cmdInsert, "TipoDoc", DataUtils.ReadString(dr["TipoDoc"], true));
                            database.SetParameterValue(cmdInsert, "ObjType", DataUtils.ReadString(dr["ObjType"], true));
                            database.SetParameterValue(cmdInsert, "Causale", DataUtils.ReadString(dr["Causale"], true));
                            database.SetParameterValue(cmdInsert, "Num_Doc", DataUtils.ReadString(dr["Num_Doc"], true));
                            database.SetParameterValue(cmdInsert, "CodiceBP", DataUtils.ReadString(dr["CodiceBP"], true));
                            database.SetParameterValue(cmdInsert, "DescrizioneBP", DataUtils.ReadString(dr["DescrizioneBP"], true));
                            database.SetParameterValue(cmdInsert, "Data_reg", DataUtils.ReadDateTime(dr["Data_reg"]));
                            database.SetParameterValue(cmdInsert, "Magazzino", DataUtils.ReadString(dr["Magazzino"], true));
                            database.SetParameterValue(cmdInsert, "Indtag", DataUtils.ReadInt(dr["Indtag"]));
                            // Qta here is the raw per-size quantity, taken without sign handling.
                            // Whether it is an entry or an exit comes only from Segno.
                            database.SetParameterValue(cmdInsert, "Qta", DataUtils.ReadInt(dr["Qta"]));
                            database.SetParameterValue(cmdInsert, "Segno", DataUtils.ReadString(dr["Segno"], true));
                            database.ExecuteNonQuery(cmdInsert);
                        }
                    }
                }
                _result = true;
            }
            catch (Exception ex)
            {
                _result = false;
                throw;
            }

            return _result;
        }

        /// <summary>
        /// This method creates all detail data to display as a matrix of items
        /// </summary>
        /// <param name="ItemCodes"></param>
        /// <param name="WhsCodes"></param>
        /// <param name="tick"></param>
        /// <returns></returns>
        public bool GetGiacenzaDettaglio4SMov(string ItemCodes, string WhsCodes, DateTime DataDa, DateTime DataA, long tick)
        {
            bool _result = false;
            string _item = ItemCodes;
            string _items = "'" + ItemCodes[0].ToString() + "'";
            try
            {
                // This key has no catalog suffix, unlike the other lookups.
                string _ConnectionStringmineZoMov = ConfigurationManager.ConnectionStrings["MINEZOMOV"].ConnectionString;
                Database databasemineZoMov = new SqlDatabase(_ConnectionStringmineZoMov);

                // Two UNION ALL branches read VS_MagCapMovB1 for one item. The first returns
                // movements recorded on Cd_MagCap for the warehouse. The second returns movements
                // whose Cd_MagNeg is the warehouse.
                string select = @"Select Cd_MagCap, Id_BarCode ";
                for (int indtag = 1; indtag <= 30; indtag++)
                {
                    // Rows where the item sits in Cd_MagCap are negated. The second branch adds
                    // rows where the warehouse is Cd_MagNeg.
                    select = select + @",  -1 * Tg" + indtag.ToString() + @" as Tg" + indtag.ToString() + @" ";
                }
                // Causal, customer and their descriptions come back as empty strings. Only
                // DataDoc, Cd_TipDoc and NumDoc carry document data into the insert.
                select = select + @", TotaleCapi, '' as Cd_CauMag, '' as DesCau, DataDoc, Cd_TipDoc, NumDoc, '' as Cliente, '' as  DesCliente
                                    from VS_MagCapMovB1 WITH (NOLOCK) 
                                    where Id_BarCode = @ItemCode and Cd_MagCap = @magazzino 
                                UNION ALL
                                Select Cd_MagNeg, Id_BarCode ";
                // Example: a view row with Tg1 = 4 comes back as -4 through the Cd_MagCap branch
                // and as 4 through the Cd_MagNeg branch.
                for (int indtag = 1; indtag <= 30; indtag++)
                {
                    select += @", Tg" + indtag.ToString() + @" as Tg" + indtag.ToString() + @" ";
                }
                select += @", TotaleCapi, '' as Cd_CauMag, '' as DesCau, DataDoc, Cd_TipDoc, NumDoc, '' as Cliente, '' as  DesCliente
                                    from VS_MagCapMovB1 WITH (NOLOCK) 
                                    where Id_BarCode = @ItemCode and Cd_MagNeg = @magazzino ";
                // The insert writes the 30 size columns, TotaliCapi and the document columns under
                // the caller's tick.
                string insert = @" INSERT INTO [PELBEVO_TMPGIACDETERP]
                                           ([Tick],[Cd_MagCap],[Id_BarCode],[Tg1],[Tg2],[Tg3],[Tg4],[Tg5],[Tg6],[Tg7]
                                           ,[Tg8],[Tg9],[Tg10],[Tg11],[Tg12],[Tg13],[Tg14],[Tg15],[Tg16],[Tg17]
                                           ,[Tg18],[Tg19],[Tg20],[Tg21],[Tg22],[Tg23],[Tg24],[Tg25],[Tg26],[Tg27]
                                           ,[Tg28],[Tg29],[Tg30],[TotaliCapi],[Cd_CauMag],[DesCau],[DataDoc], [Cd_TipDoc],[NumDoc],[Cliente], [DesCliente])
                                     VALUES
                                           (@Tick,@Cd_MagCap, @Id_BarCode
                                           ,@Tg1, @Tg2,  @Tg3,@Tg4,@Tg5, @Tg6,  @Tg7,  @Tg8, @Tg9, @Tg10, @Tg11, @Tg12, @Tg13
                                           ,@Tg14, @Tg15, @Tg16, @Tg17, @Tg18, @Tg19, @Tg20, @Tg21, @Tg22, @Tg23, @Tg24
                                           ,@Tg25, @Tg26, @Tg27, @Tg28, @Tg29, @Tg30, @TotaliCapi, @Cd_CauMag, @DesCau, @DataDoc, @Cd_TipDoc, @NumDoc, @Cliente, @DesCliente) ";

                //inserice le giacenze dei movimenti nella tabella PELBEVO_TMPGIACDETERP
                using (DbCommand cmdInsert = database.GetSqlStringCommand(insert), cmd = databasemineZoMov.GetSqlStringCommand(select))
                {
                    cmd.CommandText = select;
                    cmd.CommandTimeout = 0;
                    databasemineZoMov.AddInParameter(cmd, "ItemCode", DbType.Int32, ItemCodes);
                    databasemineZoMov.AddInParameter(cmd, "magazzino", DbType.String, WhsCodes);

                    cmdInsert.CommandText = insert;
                    cmdInsert.CommandTimeout = 0;
                    // Tick is bound once, and the remaining insert parameters are filled for each
                    // movement row read below.
                    database.AddInParameter(cmdInsert, "Tick", DbType.Int64, tick);
                    database.AddInParameter(cmdInsert, "Cd_MagCap", DbType.String);
                    database.AddInParameter(cmdInsert, "Id_BarCode", DbType.Int32);
                    for (int indtag = 1; indtag <= 30; indtag++)
                    {
                        database.AddInParameter(cmdInsert, "Tg" + indtag.ToString(), DbType.Int32);
                    }
                    database.AddInParameter(cmdInsert, "TotaliCapi", DbType.Int32);
                    database.AddInParameter(cmdInsert, "Cd_CauMag", DbType.String);
                    database.AddInParameter(cmdInsert, "DesCau", DbType.String);
                    database.AddInParameter(cmdInsert, "DataDoc", DbType.DateTime);
                    database.AddInParameter(cmdInsert, "Cd_TipDoc", DbType.String);
                    database.AddInParameter(cmdInsert, "NumDoc", DbType.String);
                    database.AddInParameter(cmdInsert, "Cliente", DbType.String);
                    database.AddInParameter(cmdInsert, "DesCliente", DbType.String);

                    using (IDataReader dr = databasemineZoMov.ExecuteReader(cmd))
                    {
                        while (dr.Read())
                        {
                            database.SetParameterValue(cmdInsert, "Cd_MagCap", DataUtils.ReadString(dr["Cd_MagCap"], true));
                            database.SetParameterValue(cmdInsert, "Id_BarCode", DataUtils.ReadString(dr["Id_BarCode"], true));
                            for (int indtag = 1; indtag <= 30; indtag++)
                            {
                                database.SetParameterValue(cmdInsert, "Tg" + indtag.ToString(), DataUtils.ReadInt(dr["Tg" + indtag.ToString()]));
                            }
                            database.SetParameterValue(cmdInsert, "TotaliCapi", DataUtils.ReadInt(dr["TotaleCapi"]));
                            database.SetParameterValue(cmdInsert, "Cd_CauMag", DataUtils.ReadString(dr["Cd_CauMag"], true));
                            database.SetParameterValue(cmdInsert, "DesCau", DataUtils.ReadString(dr["DesCau"], true));
                            database.SetParameterValue(cmdInsert, "DataDoc", DataUtils.ReadDateTime(dr["DataDoc"]));
                            database.SetParameterValue(cmdInsert, "Cd_TipDoc", DataUtils.ReadString(dr["Cd_TipDoc"], true));
                            database.SetParameterValue(cmdInsert, "NumDoc", DataUtils.ReadString(dr["NumDoc"], true));
                            database.SetParameterValue(cmdInsert, "Cliente", DataUtils.ReadString(dr["Cliente"], true));
                            database.SetParameterValue(cmdInsert, "DesCliente", DataUtils.ReadString(dr["DesCliente"], true));
                            database.ExecuteNonQuery(cmdInsert); //eseguie l'inserimento nella tabella PELBEVO_TMPGIACDETERP
                        }
                    }
                }
                _result = true;
            }
            catch (Exception ex)
            {
                _result = false;
                throw;
            }

            return _result;
        }

        public override string GetQueryGiacenzaDettaglio()
        {
            string _query = "";
            // Sales and PELBEVO_CVIS_R rows get sign '-' and returns get '+'. The caller converts
            // these into Entrate and Uscite, and PrezzoUni is taken as an absolute value.
            _query = @" select * from (                                   
                                    select
                                    r.ItemCode 
                                       ,'Scontrini' as TipoDoc, 
                                    '0' as objtype
                                    , '' as Causale
                                    , NUMSCO  as Num_Doc
                                    , isnull(Cast(t.NumCard as nvarchar(15)),'') as CodiceBP
                                    , isnull(t.Nome+t.Cognome, '') as DescrizioneBP
                                    ,t.DatSco as Data_reg
                                    ,t.CodMag as Magazzino
                                    , tg.Misura as Misura
                                    , '-' as Segno
                                    , Qta as Qta
                                    ,abs(r.UNITPRICE) as PrezzoUni
                                    , r.INDTAG as Indtag
                                    ,t.ID_LOCALE as Docentry
                                    from pelbevo_ven_r r with (nolock) 
                                    left outer join pelbevo_ven_t t  WITH (NOLOCK) on t.ID=r.ID_TESTATA 
                                    left outer join PELBEVO_OITM_S1 S1  WITH (NOLOCK) ON S1.ItemCode=r.ItemCode
                                    left outer join PELBEVO_TAGLIE tg WITH (NOLOCK)  on tg.CodTagOpe=s1.CodTagOpe and tg.IndTag=r.IndTag
                                    where TipRiga='V' AND r.AGGMAG = -1 

                                    union all

                                    select
                                    r.ItemCode 
                                    ,'Reso Cliente' as TipoDoc, '0' as objtype
                                    , '' as Causale
                                    , NUMSCO  as Num_Doc
                                    , isnull(Cast(t.NumCard as nvarchar(15)),'') as CodiceBP
                                    , isnull(t.Nome+t.Cognome,'') as DescrizioneBP
                                    ,t.DatSco as Data_reg
                                    ,t.CodMag as Magazzino
                                    , tg.Misura as Misura
                                    , '+' as Segno
                                    ,Qta as Qta
                                    ,abs(r.UNITPRICE) as PrezzoUni
                                    , r.INDTAG as Indtag
                                    ,t.ID_LOCALE as Docentry
                                    from pelbevo_ven_r r with (nolock) 
                                    left outer join pelbevo_ven_t t with (nolock)  on t.ID=r.ID_TESTATA 
                                    left outer join PELBEVO_OITM_S1 S1  WITH (NOLOCK) ON S1.ItemCode=r.ItemCode
                                    left outer join PELBEVO_TAGLIE tg  WITH (NOLOCK) on tg.CodTagOpe=s1.CodTagOpe and tg.IndTag=r.IndTag
                                    where TipRiga='R' AND r.AGGMAG = -1 

                                     union all 

                                    select
                                    r.ItemCode 
                                    ,'Conto. Vis.' as TipoDoc, '0' as objtype
                                    , '' as Causale
                                    , NUMSCO  as Num_Doc
                                    , isnull(Cast(t.NumCard as nvarchar(15)),'') as CodiceBP
                                    , isnull(t.Nome+t.Cognome,'') as DescrizioneBP
                                    ,t.DatSco as Data_reg
                                    ,t.CodMag as Magazzino
                                    , tg.Misura as Misura
                                    ,'-' as Segno
                                    ,Qta as Qta
                                    ,abs(r.UNITPRICE) as PrezzoUni
                                    , r.INDTAG as Indtag
                                    ,t.ID_LOCALE as Docentry
                                    from pelbevo_Cvis_r r with (nolock) 
                                    left outer join pelbevo_Cvis_t t  WITH (NOLOCK) on t.Id_locale=r.Id_Locale
                                    left outer join PELBEVO_OITM_S1 S1  WITH (NOLOCK) ON S1.ItemCode=r.ItemCode
                                    left outer join PELBEVO_TAGLIE tg WITH (NOLOCK)  on tg.CodTagOpe=s1.CodTagOpe and tg.IndTag=r.IndTag
                                    where r.AGGMAG = -1 AND  r.stato = 'A'                                    

                                    ) A                                     
                                    where itemcode = @Item and Magazzino = @WhsCode ";
            return _query;
        }

        /// <summary>
        /// Used wherever item or warehouse codes are placed between single quotes in SQL text, as
        /// in the IN lists of the grid queries.
        /// </summary>
        private static string EscapeSql(string value)
        {
            // Doubles single quotes for use inside a quoted SQL literal, so O'K becomes O''K. Null
            // is returned unchanged.
            return value == null ? null : value.Replace("'", "''");
        }
    }
}
