/*
 * Builds a detailed stock report per article, warehouse and size by merging quantities from three
 * sources. CreaReport turns the article filter into a list of item codes and takes the current
 * time in ticks as a batch key. It then calls the three loaders in turn, and each inserts item,
 * warehouse, size and quantity rows into PELBEVO_TMPGIACDETERP under that key. Two loaders read
 * databases whose connection strings are looked up by the report catalog's name; the third reads
 * the report's own database. One final SQL batch sums the staged rows, adds article attributes,
 * writes PELBEVO_Tmp_Rep_VENDETT rows under the same key, and the staging rows are then deleted.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Configuration;
using BelvaTro.Common.Business;
using BelvaTro.BusinessObjects;
using Microsoft.Practices.EnterpriseLibrary.Data;
using Microsoft.Practices.EnterpriseLibrary.Data.Sql;
using System.Data.Common;
using System.Data;
using BelvaTro.Common.Data;
using BelvaTro.Common.SAP;
using System.Data.SqlClient;

namespace BelvaTro.BusinessLayer._prileBex
{
    /// <summary>
    /// Reuses the inherited database connection for filters, staging and the report, and replaces
    /// the base CreaReport with a version that merges three stock sources.
    /// </summary>
    public class ReportGiacenzamineZo : BelvaTro.BusinessLayer.BusinessIntelligence.ReportGiacenza
    {
        /// <summary>
        /// Doubles single quotes so that a value can sit inside a quoted SQL literal: O'K becomes
        /// O''K and is then wrapped as 'O''K'. Null stays null, and concatenation turns it into
        /// empty text, so the literal becomes ''.
        /// </summary>
        private static string EscapeSql(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Stages per-size stock from the MINEZO database. ItemCodes must hold at least one code,
        /// because element 0 is read unconditionally. WhsCodes must not be null; an empty list
        /// means every warehouse. The method returns true or throws.
        /// </summary>
        public bool GetGiacenzaDettaglio4S(string[] ItemCodes, List<string> WhsCodes, long tick)
        {
            bool ret = false;

            // Builds the IN list, for example { "10", "20" } becomes '10', '20'.
            String parItemCodes = "'" + EscapeSql(ItemCodes[0]) + "'";

            for (int i = 1; i < ItemCodes.Length; i++)
            {
                parItemCodes = parItemCodes + ", '" + EscapeSql(ItemCodes[i]) + "'";
            }


            // For { "01", "02" } the loop yields ( '01'  ,'02' ). When the list is empty the text
            // stays "(" and is never used, because the warehouse condition is only added when
            // Count != 0.
            String parWhsCodes = "(";

            if (WhsCodes.Count != 0)
            {
                for (int i = 0; i <= WhsCodes.Count - 1; i++)
                {
                    if (i != 0)
                    {
                        parWhsCodes = parWhsCodes + " ,'" + EscapeSql(WhsCodes[i]) + "' ";
                    }
                    else
                    {
                        parWhsCodes = parWhsCodes + " '" + EscapeSql(WhsCodes[i]) + "' ";
                    }
                }
                parWhsCodes = parWhsCodes + ")";
            }


            try
            {
                // The initial catalog of the report database picks the external connection key; a
                // catalog named Shop gives the key MINEZOShop.
                SqlConnectionStringBuilder b = new SqlConnectionStringBuilder(database.ConnectionString);

                string Azienda = b.InitialCatalog;

                string constring;

                // ConfigurationManager returns null for an unknown name, so reading
                // ConnectionString throws. The catch then falls back to the PELBEVO_Config value
                // stored under the same key.
                try
                {
                    constring = ConfigurationManager.ConnectionStrings["MINEZO" + Azienda].ConnectionString;
                }
                catch (Exception)
                {
                    /////////Non trovato nell'App.Config: prendo dal PELBEVO_CONFIG          
                    constring = PELBEVO_Config.GetInstance().getValue(database, "MINEZO" + Azienda);
                }

                // Reads run on this separate database, while the inserts go to the inherited one,
                // so the open reader and the inserts use different connections.
                Database db = new SqlDatabase(constring);

                // The cross join with spt_values numbers 1 to 30 turns the columns Tg1 to Tg30
                // into one row per size index, and CASE picks the matching column. A row with Tg3
                // = 5 and every other size at 0 ends up as a single row with Indtag 3 and Qta 5.
                string query = "select * from ( Select Id_BarCode as ItemCode, Cd_MagCap as Magazzino, tgidx.idx as Indtag, \r\n" +
                                        "     Qta = case idx when 1 then d.Tg1 when 2 then d.Tg2 when 3 then d.Tg3 when 4 then Tg4 when 5 then Tg5 when 6 then Tg6 when 7 then Tg7 when 8 then Tg8 when 9 then Tg9 when 10 then tg10\r\n" +
                                        "       when 11 then d.Tg11 when 12 then d.Tg12 when 13 then d.Tg13 when 14 then Tg14 when 15 then Tg15 when 16 then Tg16 when 17 then Tg17 when 18 then Tg18 when 19 then Tg19 when 20 then tg20\r\n" +
                                        "       when 21 then d.Tg21 when 22 then d.Tg22 when 23 then d.Tg23 when 24 then Tg24 when 25 then Tg25 when 26 then Tg26 when 27 then Tg27 when 28 then Tg28 when 29 then Tg29 when 30 then tg30\r\n" +
                                        "      end\r\n" +
                                        "    from VS_MagCapB1 d with (nolock) \r\n\t" +
                                        "    cross join ( SELECT idx=number FROM master..spt_values WHERE type='P' AND number BETWEEN 1 AND 30\r\n" +
                                        "    ) tgidx\r\n" +
                                        "    where Id_BarCode in (" + parItemCodes + ") ";
                // The warehouse condition goes inside the derived table, before its closing
                // parenthesis is appended below.
                if (WhsCodes.Count != 0)
                {
                    query = query + " and Cd_MagCap in " + parWhsCodes + " ";
                }
                // The outer filter drops zero sizes; a NULL size column gives a NULL Qta, and NULL
                // <> 0 is not true, so those rows are dropped too.
                query = query + " ) as a where Qta <> 0 ";

                // All three loaders use the same staging insert, so rows from every source share
                // one shape and one Tick column.
                string insert = " INSERT INTO [PELBEVO_TMPGIACDETERP]\r\n" +
                                       "([Tick],[ItemCode], [Magazzino],[Indtag],[Qta])\r\n" +
                                  " VALUES\r\n" +
                                       "(@Tick, @ItemCode, @Magazzino, @Indtag, @Qta ) ";

                using (DbCommand insCommand = database.GetSqlStringCommand(insert))
                {
                    using (DbCommand searchCommand = db.GetSqlStringCommand(query))
                    {
                        searchCommand.CommandText = query;
                        // A timeout of 0 removes the ADO.NET command time limit, so long reads and
                        // inserts are not cut off.
                        searchCommand.CommandTimeout = 0;

                        insCommand.CommandText = insert;
                        insCommand.CommandTimeout = 0;

                        // Tick is given its value once; the other four parameters are declared
                        // empty and filled for each source row.
                        database.AddInParameter(insCommand, "Tick", DbType.Int64, tick);
                        database.AddInParameter(insCommand, "ItemCode", DbType.Int32);
                        database.AddInParameter(insCommand, "Magazzino", DbType.String);
                        database.AddInParameter(insCommand, "Indtag", DbType.Int32);
                        database.AddInParameter(insCommand, "Qta", DbType.Int32);

                        // Each source row costs one INSERT round trip, and every row carries the
                        // same tick, so CreaReport can later pick out exactly this batch.
                        using (IDataReader rd = db.ExecuteReader(searchCommand))
                        {
                            while (rd.Read())
                            {
                                // ItemCode is read as an integer, so this source must hold numeric
                                // codes; the report later casts it to nvarchar(20) to join article
                                // tables.
                                database.SetParameterValue(insCommand, "ItemCode", DataUtils.ReadInt32(rd["ItemCode"]));
                                database.SetParameterValue(insCommand, "Magazzino", DataUtils.ReadString(rd["Magazzino"], true));
                                database.SetParameterValue(insCommand, "Indtag", DataUtils.ReadInt(rd["Indtag"]));
                                database.SetParameterValue(insCommand, "Qta", DataUtils.ReadInt(rd["Qta"]));
                                database.ExecuteNonQuery(insCommand);
                            }
                        }
                    }
                }

                ret = true;
            }
            catch (Exception)
            {
                // throw rethrows the original exception, so a caller gets either true or an
                // exception, never false.
                ret = false;
                throw;
            }

            return ret;
        }

        /// <summary>
        /// Stages movement quantities from the MINEZOMOV database. It has the same preconditions,
        /// parameter lists, connection fallback and staging insert as GetGiacenzaDettaglio4S, but
        /// the source rows are already per size.
        /// </summary>
        public bool GetGiacenzaDettaglio4SMov(string[] ItemCodes, List<string> WhsCodes, long tick)
        {
            bool ret = false;


            String parItemCodes = "'" + EscapeSql(ItemCodes[0]) + "'";

            for (int i = 1; i < ItemCodes.Length; i++)
            {
                parItemCodes = parItemCodes + ", '" + EscapeSql(ItemCodes[i]) + "'";
            }


            String parWhsCodes = "(";

            if (WhsCodes.Count != 0)
            {
                for (int i = 0; i <= WhsCodes.Count - 1; i++)
                {
                    if (i != 0)
                    {
                        parWhsCodes = parWhsCodes + " ,'" + EscapeSql(WhsCodes[i]) + "' ";
                    }
                    else
                    {
                        parWhsCodes = parWhsCodes + " '" + EscapeSql(WhsCodes[i]) + "' ";
                    }
                }
                parWhsCodes = parWhsCodes + ")";
            }


            try
            {
                SqlConnectionStringBuilder b = new SqlConnectionStringBuilder(database.ConnectionString);

                string Azienda = b.InitialCatalog;

                string constring;

                try
                {
                    // The key prefix is MINEZOMOV, so a catalog named Shop looks up MINEZOMOVShop
                    // in config and then in PELBEVO_Config.
                    constring = ConfigurationManager.ConnectionStrings["MINEZOMOV" + Azienda].ConnectionString;
                }
                catch (Exception)
                {
                    /////////Non trovato nell'App.Config: prendo dal PELBEVO_CONFIG          
                    constring = PELBEVO_Config.GetInstance().getValue(database, "MINEZOMOV" + Azienda);
                }

                Database db = new SqlDatabase(constring);

                // Rows with qta 0 are excluded before summing. Two rows for the same item,
                // warehouse and size with 3 and -1 collapse into one staged row with Qta 2.
                string query = "select isnull(sum(qta), 0) as Qta, ItemCode, Magazzino, Indtag\r\n" +
                                    "from VS_RiassortimentiRetail with (nolock)\r\n" +
                                    "where qta <> 0 and ItemCode in (" + parItemCodes + ") ";
                if (WhsCodes.Count != 0)
                {
                    query = query + " and Magazzino in " + parWhsCodes + " ";
                }
                // GROUP BY is appended after the optional warehouse condition because the WHERE
                // clause must come before it.
                query = query + " group by ItemCode, Magazzino, indtag ";


                string insert = " INSERT INTO [PELBEVO_TMPGIACDETERP]\r\n" +
                                       "([Tick],[ItemCode], [Magazzino],[Indtag],[Qta])\r\n" +
                                  " VALUES\r\n" +
                                       "(@Tick, @ItemCode, @Magazzino, @Indtag, @Qta ) ";
                
                using (DbCommand insCommand = database.GetSqlStringCommand(insert))
                {
                    using (DbCommand searchCommand = db.GetSqlStringCommand(query))
                    {
                        searchCommand.CommandText = query;
                        searchCommand.CommandTimeout = 0;

                        insCommand.CommandText = insert;
                        insCommand.CommandTimeout = 0;

                        database.AddInParameter(insCommand, "Tick", DbType.Int64, tick);
                        database.AddInParameter(insCommand, "ItemCode", DbType.Int32);
                        database.AddInParameter(insCommand, "Magazzino", DbType.String);
                        database.AddInParameter(insCommand, "Indtag", DbType.Int32);
                        database.AddInParameter(insCommand, "Qta", DbType.Int32);

                        using (IDataReader rd = db.ExecuteReader(searchCommand))
                        {
                            while (rd.Read())
                            {
                                database.SetParameterValue(insCommand, "ItemCode", DataUtils.ReadInt32(rd["ItemCode"]));
                                database.SetParameterValue(insCommand, "Magazzino", DataUtils.ReadString(rd["Magazzino"], true));
                                database.SetParameterValue(insCommand, "Indtag", DataUtils.ReadInt(rd["Indtag"]));
                                database.SetParameterValue(insCommand, "Qta", DataUtils.ReadInt(rd["Qta"]));
                                database.ExecuteNonQuery(insCommand);
                            }
                        }
                    }
                }

                ret = true;
            }
            catch (Exception)
            {
                ret = false;
                throw;
            }


            return ret;
        }

        /// <summary>
        /// Stages quantities from the sales and PELBEVO_CVIS_R tables of the report's own database.
        /// No external connection string is needed; the preconditions and the staging insert match
        /// the other loaders.
        /// </summary>
        public bool GetGiacenzaDettaglioSAP(string[] ItemCodes, List<string> WhsCodes, long tick)
        {
            bool ret = false;
            String parItemCodes = "'" + EscapeSql(ItemCodes[0]) + "'";

            for (int i = 1; i < ItemCodes.Length; i++)
            {
                parItemCodes = parItemCodes + ", '" + EscapeSql(ItemCodes[i]) + "'";
            }


            String parWhsCodes = "(";

            if (WhsCodes.Count != 0)
            {
                for (int i = 0; i <= WhsCodes.Count - 1; i++)
                {
                    if (i != 0)
                    {
                        parWhsCodes = parWhsCodes + " ,'" + EscapeSql(WhsCodes[i]) + "' ";
                    }
                    else
                    {
                        parWhsCodes = parWhsCodes + " '" + EscapeSql(WhsCodes[i]) + "' ";
                    }
                }
                parWhsCodes = parWhsCodes + ")";
            }

            try
            {


                // In the sales branch, TIPRIGA 'V' subtracts and 'R' adds. Any other TIPRIGA makes
                // the CASE yield NULL, which SUM ignores. Only rows with AGGMAG = -1 count.
                string query = "Select isnull(Sum(Qta),0) as Qta, ItemCode, CODMAG as Magazzino, Indtag\r\n" +
                                      "FROM (\r\n" +
                                        "SELECT isnull(SUM(CASE WHEN TIPRIGA='V' THEN -QTA WHEN TIPRIGA='R' THEN QTA END),0) as Qta, ItemCode, CODMAG, IndTag\r\n" +
                                        "FROM PELBEVO_VEN_R  with (nolock) \r\n" +
                                        "WHERE AGGMAG = -1 and ItemCode in (" + parItemCodes + ") ";
                if (WhsCodes.Count != 0)
                {
                    query = query + " and CODMAG in " + parWhsCodes + " ";
                }
                // UNION ALL keeps both branches' rows, even identical ones, so the outer GROUP BY
                // can add them. For one item, warehouse and size, V 3, R 1 and an open CVIS row of
                // 2 give -3 + 1 - 2 = -4.
                query = query + " group by  ItemCode, CODMAG, IndTag\r\n" +
                                "UNION ALL\r\n" +
                                "SELECT isnull(SUM(-QTA),0) as Qta, ItemCode, CODMAG, IndTag \r\n" +
                                "FROM PELBEVO_CVIS_R   with (nolock) " +
                                "WHERE AGGMAG = -1 AND STATO = 'A' and ItemCode in (" + parItemCodes + ") ";
                // Each UNION branch has its own WHERE clause, so the warehouse condition has to be
                // repeated here.
                if (WhsCodes.Count != 0)
                {
                    query = query + " and CODMAG in " + parWhsCodes + " ";
                }
                // The outer grouping merges the two branch totals into one row per item, warehouse
                // and size.
                query = query +
                                " group by  ItemCode, CODMAG, IndTag\r\n" +
                              ") as A \r\n" +
                              "group by  ItemCode, CODMAG, IndTag ";

                string insert = " INSERT INTO [PELBEVO_TMPGIACDETERP]\r\n" +
                                       "([Tick],[ItemCode], [Magazzino],[Indtag],[Qta])\r\n" +
                                  " VALUES\r\n" +
                                       "(@Tick, @ItemCode, @Magazzino, @Indtag, @Qta ) ";

                using (DbCommand insCommand = database.GetSqlStringCommand(insert))
                {
                    // Both the read and the inserts run against the inherited database.
                    using (DbCommand searchCommand = database.GetSqlStringCommand(query))
                    {
                        searchCommand.CommandText = query;
                        searchCommand.CommandTimeout = 0;

                        insCommand.CommandText = insert;
                        insCommand.CommandTimeout = 0;

                        database.AddInParameter(insCommand, "Tick", DbType.Int64, tick);
                        database.AddInParameter(insCommand, "ItemCode", DbType.Int32);
                        database.AddInParameter(insCommand, "Magazzino", DbType.String);
                        database.AddInParameter(insCommand, "Indtag", DbType.Int32);
                        database.AddInParameter(insCommand, "Qta", DbType.Int32);

                        using (IDataReader rd = database.ExecuteReader(searchCommand))
                        {
                            while (rd.Read())
                            {
                                // ItemCode is a string column here and is parsed to an integer; a
                                // non-numeric code throws FormatException, which ends this load
                                // and reaches the caller.
                                database.SetParameterValue(insCommand, "ItemCode", int.Parse(DataUtils.ReadString(rd["ItemCode"], true)));
                                database.SetParameterValue(insCommand, "Magazzino", DataUtils.ReadString(rd["Magazzino"], true));
                                database.SetParameterValue(insCommand, "Indtag", DataUtils.ReadInt(rd["Indtag"]));
                                // The decimal total is cast to int, which truncates toward zero:
                                // 2.7 becomes 2 and -1.5 becomes -1.
                                database.SetParameterValue(insCommand, "Qta", (int)DataUtils.ReadDecimal(rd["Qta"]));
                                database.ExecuteNonQuery(insCommand);
                            }
                        }
                    }
                }

                ret = true;
            }
            catch (Exception)
            {
                ret = false;
                throw;
            }

            return ret;
        }


        /// <summary>
        /// Returns false, writing nothing, when the filter matches no article. Otherwise it stages,
        /// builds the report rows, sets orich.ticks to the batch key and returns true; exceptions
        /// from any step propagate.
        /// </summary>
        public override bool CreaReport(RichiestaStampaGiacenza orich)
        {
            bool ret = false;

            BLManager manager = BLManager.GetInstance();
            ArticoliBL baseArticoli = manager.GetBusinessManager<ArticoliBL>();

            // Binds the article manager to this report's database, so the filter SQL it produces
            // runs on the same connection.
            baseArticoli.SetDatabase(this.database);

            // The tick is the batch key; staging rows and report rows are stamped with it, and the
            // caller reads the report through orich.ticks.
            long tick = DateTime.Now.Ticks;

            // FiltroTmp is SQL query text: it runs on its own below and is embedded as a subquery
            // in the report batch, so it must return an ItemCode column.
            string FiltroTmp = baseArticoli.GetQueryFiltro(orich.Filtro);

            //Filtro su Referenza
            if (!string.IsNullOrEmpty(orich.Referenza))
            {
                // The codes are pasted into an IN list on the art alias, so the filter query must
                // expose that alias with the text ending in a where clause.
                string RefItemCodes = GetItemCodes(orich.Referenza);
                if (!string.IsNullOrEmpty(RefItemCodes))
                {
                    FiltroTmp = FiltroTmp + " and art.ItemCode in (" + RefItemCodes + ")";
                }
                else
                {
                    // When no codes match the reference, 1=0 makes the filter return nothing, so
                    // the early return below ends the report.
                    FiltroTmp = FiltroTmp + " and 1=0";
                }
            }



            #region "Get ItemCodes"
            string query2 = " ###QUERYFILTRO### ";
            // The replace consumes the leading space: " ###QUERYFILTRO### " with filter F becomes
            // "F ".
            query2 = query2.Replace(" ###QUERYFILTRO###", FiltroTmp);

            List<string> lstItemCode = new List<string>();

            using (DbCommand command2 = database.GetSqlStringCommand(query2))
            {
                using (IDataReader rd2 = database.ExecuteReader(command2))
                {
                    while (rd2.Read())
                    {
                        // Codes are kept as strings; each loader quotes and escapes them for its
                        // IN list.
                        lstItemCode.Add(DataUtils.ReadString(rd2["ItemCode"], true));
                    }
                }
            }

            string[] ItemCodes = lstItemCode.ToArray();
            #endregion

            // No article selected: no report, as when the base report writes no rows.
            if (ItemCodes.Length == 0)
                return false;

            // All three loaders append rows under the same tick. The report sums them, so their
            // order does not change the totals.
            GetGiacenzaDettaglio4S(ItemCodes, orich.Filtro.Magazzini, tick);
            GetGiacenzaDettaglio4SMov(ItemCodes, orich.Filtro.Magazzini, tick);
            GetGiacenzaDettaglioSAP(ItemCodes, orich.Filtro.Magazzini, tick);


            // The batch copies the filtered articles into #TempFiltro and their attributes into
            // #TempArt. The ; after #TempArt is needed because a WITH clause must follow a
            // terminated statement. TempGiac joins this tick's staged rows to warehouse names and
            // size labels (PELBEVO_TAGLIE by CodTagOpe and IndTag) and groups them. The INSERT
            // then sums the sources per size with fixed placeholder columns. Sources of 5, -2 and
            // -4 give -1, which is kept in both modes; a total of 0 is always dropped;
            // SoloNegative keeps only totals below zero.
            string query = "Select * into #TempFiltro from (###QUERYFILTRO###) AS tmp_FILTRO \r\n" +
                //Creazione tabella temporanea partendo dalla stringa del filtro

                 "\r\n" +
                //Creazione tabella temporanea partendo da oitm, pelbevo_oitm_s1....

                "select * into #TempArt from (\r\n" +
                "SELECT s1.codtagope,\r\n" +
                "S1.REFERENZA,S1.COLORE,S1.VARIANTE,S1.CAMPACQU,\r\n" +
                "M.FirmName,\r\n" +
                "FR.CardCode, FR.CardName,\r\n" +
                "s1.Ref_forn, s1.Col_Forn,\r\n" +
                "s1.ItemCode,c.ItemName,\r\n" +
                "GR.ItmsGrpCod,\r\n" +
                "GR.ItmsGrpNam,\r\n" +
                "[CARA01],isnull(c01.name,'') c01,[CARA02],isnull(c02.name,'') c02,\r\n" +
                "[CARA03],isnull(c03.name,'') c03,\r\n" +
                "[CARA04],isnull(c04.name,'') c04,[CARA05],isnull(c05.name,'') c05,[CARA06],\r\n" +
                "isnull(c06.name,'') c06,\r\n" +
                "[CARA07],isnull(c07.name,'') c07,[CARA08],isnull(c08.name,'') c08,[CARA09],\r\n" +
                "isnull(c09.name,'') c09,\r\n" +
                "[CARA10],isnull(c10.name,'') c10,[CARA11],isnull(c11.name,'') c11,[CARA12],\r\n" +
                "isnull(c12.name,'') c12,\r\n" +
                "[CARA13],isnull(c13.name,'') c13,[CARA14],isnull(c14.name,'') c14,[CARA15],\r\n" +
                "isnull(c15.name,'') c15, [CARA16],isnull(c16.name,'') c16\r\n" +
                "FROM\r\n" +
                "OITM AS C  with (nolock) \r\n" +
                "JOIN\r\n" +
                "PELBEVO_OITM_S1 AS S1  with (nolock) ON C.ItemCode=S1.ItemCode\r\n" +
                "JOIN\r\n" +
                "OMRC AS M  with (nolock) ON C.FirmCode=M.FirmCode\r\n" +
                "LEFT OUTER JOIN\r\n" +
                "OCRD As FR  with (nolock) ON C.CardCode=FR.CardCode\r\n" +
                "LEFT OUTER JOIN\r\n" +
                "OITB As GR  with (nolock) ON C.ItmsGrpCod=GR.ItmsGrpCod\r\n" +
                "left join pelbevo_cara01 c01  with (nolock) on s1.cara01=c01.code \r\n" +
                "left join pelbevo_cara02 c02  with (nolock) on s1.cara02=c02.code \r\n" +
                "left join pelbevo_cara03 c03  with (nolock) on s1.cara03=c03.code \r\n" +
                "left join pelbevo_cara04 c04  with (nolock) on s1.cara04=c04.code \r\n" +
                " left join pelbevo_cara05 c05  with (nolock) on s1.cara05=c05.code \r\n" +
                " left join pelbevo_cara06 c06  with (nolock) on s1.cara06=c06.code \r\n" +
                " left join pelbevo_cara07 c07  with (nolock) on s1.cara07=c07.code \r\n" +
                " left join pelbevo_cara08 c08  with (nolock) on s1.cara08=c08.code \r\n" +
                " left join pelbevo_cara09 c09  with (nolock) on s1.cara09=c09.code \r\n" +
                " left join pelbevo_cara10 c10  with (nolock) on s1.cara10=c10.code \r\n" +
                " left join pelbevo_cara11 c11  with (nolock) on s1.cara11=c11.code \r\n" +
                " left join pelbevo_cara12 c12  with (nolock) on s1.cara12=c12.code \r\n" +
                " left join pelbevo_cara13 c13  with (nolock) on s1.cara13=c13.code \r\n" +
                " left join pelbevo_cara14 c14  with (nolock) on s1.cara14=c14.code \r\n" +
                " left join pelbevo_cara15 c15  with (nolock) on s1.cara15=c15.code \r\n" +
                " left join pelbevo_cara16 c16  with (nolock) on s1.cara16=c16.code \r\n" +
                " where c.itemcode in (Select distinct Itemcode from #TempFiltro)\r\n" +
                 "Group By  S1.REFERENZA, S1.COLORE, S1.VARIANTE, S1.CAMPACQU, M.FirmName, \r\n" +
                "FR.CardCode, FR.CardName, \r\n" +
                "s1.Ref_forn, s1.Col_Forn,\r\n" +
                "S1.ItemCode,C.ItemName, GR.ItmsGrpCod, \r\n" +
                "GR.ItmsGrpNam,  S1.CODTAGOPE,\r\n" +
                "[CARA01],c01.name,[CARA02],c02.name,[CARA03],c03.name,[CARA04],c04.name,\r\n" +
                "[CARA05],c05.name,[CARA06],c06.name,[CARA07],c07.name,[CARA08],c08.name,\r\n" +
                "[CARA09],c09.name,[CARA10],c10.name,[CARA11],c11.name,[CARA12],c12.name,\r\n" +
                "[CARA13],c13.name,[CARA14],c14.name,[CARA15],c15.name,[CARA16],c16.name ) as tmp;\r\n" +

                " \r\n" +
                "with TempGiac as (\r\n " +
                //Creazione tabella temporanea Giacenza per report dettaglio

                //Giacenza
                "select A.Magazzino, A.DesMagazzino, A.Misura, A.IndTag, SUM(Qta) as Giacenza,\r\n" +
                "C.REFERENZA,C.COLORE,C.VARIANTE,C.CAMPACQU,C.FirmName as Brand,\r\n" +
                "C.Cardcode as CodFornitore,c.Ref_Forn as RefFornitore,\r\n" +
                "C.Col_Forn as DescColore,\r\n" +
                "C.CardName as Fornitore,\r\n" +
                "C.ItemCode, C.ItemName,\r\n" +
                "C.ItmsGrpNam as GrpArticolo,\r\n" +
                "c.CODTAGOPE,\r\n" +
                "[C01],[C02],[C03],[C04],[C05],[C06],[C07],[C08],[C09],[C10],[C11],[C12],[C13],[C14],[C15],[C16]\r\n" +
                ",@tick as ticks\r\n" +
                "from (\r\n" +
                //Magazzino + IndTag + Qta per famiglia articoli (SAP e mineZo )
                "         SELECT t.[ItemCode], t.[Magazzino], h.WhsName as DesMagazzino, tg.Misura as Misura, t.[Qta], t.[Indtag] \r\n" +
                "		 FROM [PELBEVO_TMPGIACDETERP] as t with (nolock) " +
                "			Left outer join OWHS as h  with (nolock) on h.WhsCode = t.Magazzino " +
                "			left outer join PELBEVO_OITM_S1 as S1  with (nolock) ON S1.ItemCode=cast(t.ItemCode as nvarchar(20)) " +
                "			left outer join PELBEVO_TAGLIE as tg with (nolock)  on tg.CodTagOpe=s1.CodTagOpe and tg.IndTag=t.IndTag " +
                "        where tick = @tick \r\n" +
                " " +
                ") AS A\r\n" +
                "JOIN #tempart AS C on A.ItemCode = C.ItemCode\r\n" +
                " where 1=1 ##filtro##\r\n " +
                "Group By REFERENZA, COLORE, VARIANTE, CAMPACQU, \r\n" +
                "FirmName, C.CardCode,Ref_Forn,Col_Forn,\r\n" +
                "C.CardName,C.ItemCode,C.ItemName, ItmsGrpNam, A.Magazzino, A.DesMagazzino, A.IndTag, A.Misura,C.CODTAGOPE,\r\n" +
                "[C01] ,[C02],[C03],[C04],[C05],[C06],[C07],[C08],[C09],[C10],[C11],[C12],[C13],[C14],[C15],[C16] \r\n )" +

                "\r\n" +

                "INSERT INTO PELBEVO_Tmp_Rep_VENDETT (ID, ID_Riga, Nome, Cognome, CodMagazzino, Magazzino, \r\n" +
                "	MagViaggiante, CodCollocaz, Collocazione, AddettoVendite, Misura, Qta, CostoUni, IndTag, codtagope,\r\n" +
                "	QtaGiacenza, Referenza, Colore, Variante, CampAcqu, Brand, ItemCode, ItemName, ItmsGrpNam, \r\n" +
                " [CARA01],[CARA02],[CARA03],[CARA04],[CARA05],[CARA06],[CARA07],[CARA08],[CARA09],[CARA10],[CARA11],[CARA12],\r\n" +
                "[CARA13],[CARA14],[CARA15],[CARA16],TICK)" +

                " \r\n" +
                "select 1 as ID, 1 as ID_Riga, '' as Nome, '' as Cognome, Magazzino, DesMagazzino, \r\n" +
                "'' as MagViaggiante, 0 as CodCollocaz, '' as Collocazione, '' As AddettoVendite,\r\n" +
                "Misura, 0 as Qta, 0 as CostoUni, IndTag, CodTagOpe, Sum(Giacenza), referenza,colore,\r\n" +
                "variante,campacqu,brand,itemcode, Itemname, grparticolo,\r\n" +
                "[C01] ,[C02],[C03],[C04],[C05],[C06],[C07],[C08],[C09],[C10],[C11],[C12],[C13],[C14],[C15],[C16]\r\n" +
                ",@tick \r\n" +

                "from TempGiac  with (nolock) LEFT OUTER JOIN OWHS  with (nolock) ON TempGiac.magazzino = OWHS.WhsCode\r\n" +
                "group by referenza,colore,\r\n" +
                "	variante,campacqu,brand,fornitore,TempGiac.itemcode,grparticolo,Magazzino, DesMagazzino,\r\n" +
                "	ItemName, WhsName, IndTag, CODTAGOPE, Misura,\r\n" +
                "[C01],[C02],[C03],[C04],[C05],[C06],[C07],[C08],[C09],[C10],[C11],[C12],[C13],[C14],[C15],[C16] \r\n" +
                (orich.SoloNegative ? "Having SUM(Giacenza) < 0\r\n" : "Having SUM(Giacenza) <> 0\r\n") +
                "order by referenza, colore, ItemName, TempGiac.Magazzino, DesMagazzino";

            string filtro = "";

            // Filling the placeholder with the same filter keeps #TempFiltro to the articles the
            // loaders staged.
            query = query.Replace("###QUERYFILTRO###", FiltroTmp);

            // Filtro su Magazzini
            if (orich.Filtro.Magazzini.Count != 0)
            {
                // Warehouses are filtered again on the aliased Magazzino column, since staged rows
                // are matched only by tick.
                filtro = filtro + " and Magazzino in " + baseArticoli.GetListaMagazzini(orich.Filtro) + " ";
            }
            // With no warehouses the placeholder becomes empty, leaving just where 1=1.
            query = query.Replace("##filtro##", filtro);

            using (DbCommand command = database.GetSqlStringCommand(query))
            {
                // The single @tick parameter both selects this batch's staged rows and stamps the
                // report rows.
                database.AddInParameter(command, "tick", DbType.Int64, tick);

                database.ExecuteNonQuery(command);
                // ticks is set only after the report insert has finished.
                orich.ticks = tick;
                ret = true;
            }

            //Pulizia tabella temporanea
            database.ExecuteNonQuery(CommandType.Text, "DELETE FROM PELBEVO_TMPGIACDETERP Where tick = " + tick.ToString());

            // The staging rows for this tick have been deleted by this point; the report rows stay
            // in PELBEVO_Tmp_Rep_VENDETT under the same tick.
            return ret;
        }

        

    }
}
