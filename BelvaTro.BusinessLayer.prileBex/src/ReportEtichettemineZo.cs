/*
 * Collects per-item, per-warehouse, per-size stock quantities from three sources into the work
 * table PELBEVO_TMPGIACDETERP, tagging every row with one tick value. It then runs a single SQL
 * batch that joins those rows with item attributes and writes totals into PELBEVO_Tmp_Rep_VENDETT.
 * CreaReport drives the whole flow: it resolves item codes from the request filter, calls the
 * three loaders in order, runs the report batch, deletes its work rows and passes the tick on to
 * label preparation. The three loaders share one pattern. Each builds quoted IN lists, reads rows
 * from a source query and inserts them one at a time through a reused parameterized command. The
 * tick is the only thing that separates one run's work rows from another's, so every step must use
 * the same value.
 */
using System;
using System.Collections.Generic;

using BelvaTro.BusinessObjects;
using BelvaTro.BusinessLayer;

namespace BelvaTro.BusinessLayer._prileBex
{
    /// <summary>
    /// Overrides CreaReport of the ReportEtichette base and uses the inherited `database` member as
    /// the main connection for the item filter, the work table and the report table.
    /// </summary>
    public class ReportEtichettemineZo:BelvaTro.BusinessLayer.BusinessIntelligence.ReportEtichette
    {
        /// <summary>
        /// Reads quantities from VS_MagCapB1 in a second database, whose connection string is keyed
        /// by "MINEZO" plus the main catalog name. Each non-zero row is inserted into
        /// PELBEVO_TMPGIACDETERP under `tick`. Returns true on success; any failure is rethrown
        /// rather than returned as false.
        /// </summary>
        public bool GetGiacenzaDettaglio4S(string[] ItemCodes, List<string> WhsCodes, long tick)
        {
            bool ret = false;
            // The early return is needed as well as convenient, because the list below starts from
            // ItemCodes[0] and would throw on an empty array.
            if (ItemCodes.Length == 0)
                return true;

            //recupero dati dal 4S
            string itemsCode = "'" + (ItemCodes[0] ?? "").Replace("'", "''") + "'";
            for (int i = 1; i < ItemCodes.Length; i++)
            {
                itemsCode += ", '" + (ItemCodes[i] ?? "").Replace("'", "''") + "'";
            }

            //filtro per filiali
            string filtro = "(";
            // With no warehouses, filtro stays "(" and is never used, because the warehouse
            // condition is added under the same Count check. For ["01", "02"] the loop yields "(
            // '01'  ,'02' )".
            if (WhsCodes.Count != 0)
            {
                for (int cm = 0; cm <= WhsCodes.Count - 1; cm++)
                {
                    if (cm != 0)
                    {
                        filtro += " ,'" + (WhsCodes[cm] ?? "").Replace("'", "''") + "' ";
                    }
                    else
                    {
                        filtro += " '" + (WhsCodes[cm] ?? "").Replace("'", "''") + "' ";
                    }
                }
                filtro += ")";
            }

            try
            {
                // Only the catalog name is taken from the main connection string, so each main
                // database looks up its own source key.
                System.Data.SqlClient.SqlConnectionStringBuilder sqlconn = new System.Data.SqlClient.SqlConnectionStringBuilder(this.database.ConnectionString);

                string dbName = sqlconn.InitialCatalog;

                // The connection string is read from application configuration first, under the
                // same key in both places.
                string connectionstring = null;
                try
                {
                    // A missing entry makes the indexer return null, so .ConnectionString throws
                    // and control falls to the catch below.
                    connectionstring = System.Configuration.ConfigurationManager.ConnectionStrings["MINEZO" + dbName].ConnectionString;
                }

                catch (Exception)
                {
                    // Fallback: the same key is read through PELBEVO_Config against the main
                    // database.
                    BelvaTro.Common.SAP.PELBEVO_Config config = BelvaTro.Common.SAP.PELBEVO_Config.GetInstance();
                    connectionstring = config.getValue(this.database, "MINEZO" + dbName);
                }

                // A separate SqlDatabase on the resolved string. The reader below stays open on it
                // while inserts go through this.database, so two databases are used at once.
                Microsoft.Practices.EnterpriseLibrary.Data.Database databasedstar = new Microsoft.Practices.EnterpriseLibrary.Data.Sql.SqlDatabase(connectionstring);


                // The cross join with the numbers 1 to 30 from master..spt_values (type 'P') turns
                // the Tg1..Tg30 columns into one row per size index. For example, a source row
                // with Tg3 = 2 yields a row with Indtag 3 and Qta 2.
                string query = "select * from ( "+
                                    "Select Id_BarCode as ItemCode, Cd_MagCap as Magazzino, tgidx.idx as Indtag, " + 
                                     "Qta = case idx when 1 then d.Tg1 when 2 then d.Tg2 when 3 then d.Tg3 when 4 then Tg4 when 5 then Tg5 when 6 then Tg6 when 7 then Tg7 when 8 then Tg8 when 9 then Tg9 when 10 then tg10\n" +
                                       "when 11 then d.Tg11 when 12 then d.Tg12 when 13 then d.Tg13 when 14 then Tg14 when 15 then Tg15 when 16 then Tg16 when 17 then Tg17 when 18 then Tg18 when 19 then Tg19 when 20 then tg20\n" +
                                       "when 21 then d.Tg21 when 22 then d.Tg22 when 23 then d.Tg23 when 24 then Tg24 when 25 then Tg25 when 26 then Tg26 when 27 then Tg27 when 28 then Tg28 when 29 then Tg29 when 30 then tg30\n" +
                                      "end\n" +
                                    "from VS_MagCapB1 d with (nolock) \r\n\t" + 
                                    "cross join ( SELECT idx=number FROM master..spt_values WHERE type='P' AND number BETWEEN 1 AND 30\n" +
                                    ") tgidx\n"+
                                    "where Id_BarCode in (" + itemsCode + ") ";
                // The warehouse condition must go inside the derived table, where Cd_MagCap is
                // still visible under its own name.
                if (WhsCodes.Count != 0)
                {
                    query += " and Cd_MagCap in " + filtro + " ";
                }
                 // Sizes with zero or NULL quantity are dropped here, so only real stock reaches
                 // the work table.
                 query += " ) as a where Qta <> 0 ";

                // The same insert text is used by all three loaders. Their rows therefore mix in
                // one table and are told apart only by Tick.
                string querytemplocal = " INSERT INTO [PELBEVO_TMPGIACDETERP]\n" +
                                       "([Tick],[ItemCode], [Magazzino],[Indtag],[Qta])\n" +
                                  "VALUES\n" +
                                       "(@Tick, @ItemCode, @Magazzino, @Indtag, @Qta ) ";

                using (System.Data.Common.DbCommand tempCommand = this.database.GetSqlStringCommand(querytemplocal))
                using (System.Data.Common.DbCommand dstarCommand = databasedstar.GetSqlStringCommand(query))
                {
                    // CommandTimeout 0 means no time limit for either the long source read or the
                    // inserts.
                    dstarCommand.CommandText = query;
                    dstarCommand.CommandTimeout = 0;
                    tempCommand.CommandText = querytemplocal;
                    tempCommand.CommandTimeout = 0;

                    // Tick is bound once with its value. The other parameters are declared empty
                    // and set for each row. ItemCode is Int32, so source item codes must be
                    // numeric.
                    this.database.AddInParameter(tempCommand, "Tick", System.Data.DbType.Int64, tick);
                    this.database.AddInParameter(tempCommand, "ItemCode", System.Data.DbType.Int32);
                    this.database.AddInParameter(tempCommand, "Magazzino", System.Data.DbType.String);
                    this.database.AddInParameter(tempCommand, "Indtag", System.Data.DbType.Int32);
                    this.database.AddInParameter(tempCommand, "Qta", System.Data.DbType.Int32);

                    // Rows are streamed and inserted one by one, with no transaction opened here.
                    // Rows inserted before an exception stay in the work table.
                    using (System.Data.IDataReader rd = databasedstar.ExecuteReader(dstarCommand))
                    {
                        while (rd.Read())
                        {
                            // ItemCode and the quantities are converted to int to match the
                            // parameter types declared above.
                            this.database.SetParameterValue(tempCommand, "ItemCode", BelvaTro.Common.Data.DataUtils.ReadInt32(rd["ItemCode"]));
                            this.database.SetParameterValue(tempCommand, "Magazzino", BelvaTro.Common.Data.DataUtils.ReadString(rd["Magazzino"], true));
                            this.database.SetParameterValue(tempCommand, "Indtag", BelvaTro.Common.Data.DataUtils.ReadInt(rd["Indtag"]));
                            this.database.SetParameterValue(tempCommand, "Qta", BelvaTro.Common.Data.DataUtils.ReadInt(rd["Qta"]));

                            this.database.ExecuteNonQuery(tempCommand);
                        }
                    }
                }

                ret = true;
            }
            catch (Exception)
            {
                // The exception is rethrown, so callers see the failure and never receive this
                // false.
                ret = false;
                throw;
            }

            return ret;
        }
        /// <summary>
        /// Same flow as GetGiacenzaDettaglio4S, but the key is "MINEZOMOV" plus the catalog name
        /// and the source is VS_RiassortimentiRetail. That view already has one row per item,
        /// warehouse and size index, so no unpivot is needed. Rows go to the same work table under
        /// the same tick, and CreaReport later adds them to the others.
        /// </summary>
        public bool GetGiacenzaDettaglio4SMov(string[] ItemCodes, List<string> WhsCodes, long tick)
        {
            bool ret = false;
            // The early return also guards the ItemCodes[0] access below.
            if (ItemCodes.Length == 0)
                return true;

            //recupero dati dal 4S
            string itemsCode = "'" + (ItemCodes[0] ?? "").Replace("'", "''") + "'";
            for (int i = 1; i < ItemCodes.Length; i++)
            {
                itemsCode += ", '" + (ItemCodes[i] ?? "").Replace("'", "''") + "'";
            }

            //filtro per filiali
            string filtro = "(";
            // Same warehouse list construction as in GetGiacenzaDettaglio4S; filtro is only used
            // when the list is non-empty.
            if (WhsCodes.Count != 0)
            {
                for (int cm = 0; cm <= WhsCodes.Count - 1; cm++)
                {
                    if (cm != 0)
                    {
                        filtro += " ,'" + (WhsCodes[cm] ?? "").Replace("'", "''") + "' ";
                    }
                    else
                    {
                        filtro += " '" + (WhsCodes[cm] ?? "").Replace("'", "''") + "' ";
                    }
                }

                filtro += ")";
            }

            try
            {
                System.Data.SqlClient.SqlConnectionStringBuilder sqlconn = new System.Data.SqlClient.SqlConnectionStringBuilder(this.database.ConnectionString);

                string dbName = sqlconn.InitialCatalog;
                string connectionstring = null;

                try
                {
                    // A missing configuration entry throws here and triggers the PELBEVO_Config
                    // fallback.
                    connectionstring = System.Configuration.ConfigurationManager.ConnectionStrings["MINEZOMOV" + dbName].ConnectionString;
                }
                catch (Exception)
                {
                    BelvaTro.Common.SAP.PELBEVO_Config config = BelvaTro.Common.SAP.PELBEVO_Config.GetInstance();
                    connectionstring = config.getValue(this.database, "MINEZOMOV" + dbName);
                }

                // Second database; its reader stays open while the inserts run on this.database.
                Microsoft.Practices.EnterpriseLibrary.Data.Database databasedstar = new Microsoft.Practices.EnterpriseLibrary.Data.Sql.SqlDatabase(connectionstring);


                
                // Zero rows are filtered before summing, but there is no HAVING clause. A group
                // whose values cancel to 0 is still inserted, and isnull turns a NULL sum into 0.
                string query =  "select isnull(sum(qta), 0) as Qta, ItemCode, Magazzino, Indtag\n" +
                                "from VS_RiassortimentiRetail with (nolock)\n" +
                                "where qta <> 0 and ItemCode in (" + itemsCode + ") ";
                if (WhsCodes.Count != 0)
                {
                    // The warehouse column in this view is Magazzino, so the condition uses that
                    // name.
                    query += " and Magazzino in " + filtro + " ";
                }
                // Grouping gives one output row per item, warehouse and size index, matching the
                // work table key.
                query += " group by ItemCode, Magazzino, indtag ";
                


                string querytemplocal = " INSERT INTO [PELBEVO_TMPGIACDETERP]\n" +
                                           "([Tick],[ItemCode], [Magazzino],[Indtag],[Qta])\n" +
                                      "VALUES\n" +
                                            "(@Tick, @ItemCode, @Magazzino, @Indtag, @Qta ) ";

                // Both commands are disposed at the end of the block; the insert command is reused
                // for every row read.
                using (System.Data.Common.DbCommand tempCommand = this.database.GetSqlStringCommand(querytemplocal))
                using (System.Data.Common.DbCommand dstarCommand = databasedstar.GetSqlStringCommand(query))
                {
                    dstarCommand.CommandText = query;
                    dstarCommand.CommandTimeout = 0;
                    tempCommand.CommandText = querytemplocal;
                    tempCommand.CommandTimeout = 0;

                    // Same parameter layout as the other loaders, with Tick fixed and the rest set
                    // per row.
                    this.database.AddInParameter(tempCommand, "Tick", System.Data.DbType.Int64, tick);
                    this.database.AddInParameter(tempCommand, "ItemCode", System.Data.DbType.Int32);
                    this.database.AddInParameter(tempCommand, "Magazzino", System.Data.DbType.String);
                    this.database.AddInParameter(tempCommand, "Indtag", System.Data.DbType.Int32);
                    this.database.AddInParameter(tempCommand, "Qta", System.Data.DbType.Int32);

                    using (System.Data.IDataReader rd = databasedstar.ExecuteReader(dstarCommand))
                    {
                        while (rd.Read())
                        {
                            // ItemCode is read as Int32, so a non-numeric code in the view fails
                            // the conversion and aborts the load.
                            this.database.SetParameterValue(tempCommand, "ItemCode", BelvaTro.Common.Data.DataUtils.ReadInt32(rd["ItemCode"]));
                            this.database.SetParameterValue(tempCommand, "Magazzino", BelvaTro.Common.Data.DataUtils.ReadString(rd["Magazzino"], true));
                            this.database.SetParameterValue(tempCommand, "Indtag", BelvaTro.Common.Data.DataUtils.ReadInt(rd["Indtag"]));
                            this.database.SetParameterValue(tempCommand, "Qta", BelvaTro.Common.Data.DataUtils.ReadInt(rd["Qta"]));

                            this.database.ExecuteNonQuery(tempCommand);
                        }
                    }
                }
                // Reached only after every source row has been inserted.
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
        /// Unlike the other two loaders, this one reads from the main database itself, from
        /// PELBEVO_VEN_R and PELBEVO_CVIS_R. Its net quantities go into the same work table under
        /// the same tick.
        /// </summary>
        public bool GetGiacenzaDettaglioSAP(string[] ItemCodes, List<string> WhsCodes, long tick)
        {
            bool ret = false;
            // Returning early also avoids indexing ItemCodes[0] on an empty array.
            if (ItemCodes.Length == 0)
                return true;

            //recupero dati dal sap
            string itemsCode = $"'{(ItemCodes[0] ?? "").Replace("'", "''")}'";
            for (int i = 1; i < ItemCodes.Length; i++)
            {
                itemsCode += $", '{(ItemCodes[i] ?? "").Replace("'", "''")}'";
            }

            //filtro per filiali
            string filtro = "(";
            // Builds the same parenthesized, quote-doubled warehouse list as the other loaders.
            if (WhsCodes.Count != 0)
            {
                for (int cm = 0; cm <= WhsCodes.Count - 1; cm++)
                {
                    if (cm != 0)
                    {
                        filtro += " ,'" + (WhsCodes[cm] ?? "").Replace("'", "''") + "' ";
                    }
                    else
                    {
                        filtro += " '" + (WhsCodes[cm] ?? "").Replace("'", "''") + "' ";
                    }
                }

                filtro += ")";
            }

            try
            {
                // In PELBEVO_VEN_R, TIPRIGA 'V' subtracts and 'R' adds; any other value gives
                // NULL, which SUM ignores. Only rows with AGGMAG = -1 count. For example, V 3 and
                // R 1 give -2.
                string query = "Select isnull(Sum(Qta),0) as Qta, ItemCode, CODMAG as Magazzino, Indtag\n" +
                              "FROM (\n" +
                                      "SELECT isnull(SUM(CASE WHEN TIPRIGA='V' THEN -QTA WHEN TIPRIGA='R' THEN QTA END),0) as Qta, ItemCode, CODMAG, IndTag\n" +
                                      "FROM PELBEVO_VEN_R with (nolock)  \n" +
                                      "WHERE AGGMAG = -1 and ItemCode in (" + itemsCode + ") ";
                // Each UNION branch has its own WHERE, so the warehouse condition is appended to
                // both branches separately.
                if (WhsCodes.Count != 0)
                {
                    query += " and CODMAG in " + filtro + " ";
                }
                // The second branch subtracts PELBEVO_CVIS_R rows with AGGMAG = -1 and STATO 'A'.
                // Continuing the example, a quantity of 2 there makes the outer sum -2 - 2 = -4.
                query += " group by  ItemCode, CODMAG, IndTag\n" +
                                "UNION ALL\n" +
                                "SELECT isnull(SUM(-QTA),0) as Qta, ItemCode, CODMAG, IndTag \n" +
                                "FROM PELBEVO_CVIS_R with (nolock)                              \n" +
                                "WHERE AGGMAG = -1 AND STATO = 'A' and ItemCode in (" + itemsCode + ") ";
                if (WhsCodes.Count != 0)
                {
                    query += " and CODMAG in " + filtro + " ";
                }
                // The outer grouping merges the two branches into one row per item, warehouse and
                // size index. Zero totals are not removed here.
                query += " group by  ItemCode, CODMAG, IndTag\n" +
                              ") as A \n" +
                              "group by  ItemCode, CODMAG, IndTag ";


                string querytemplocal = " INSERT INTO [PELBEVO_TMPGIACDETERP]\n" +
                                           "([Tick],[ItemCode], [Magazzino],[Indtag],[Qta])\n" +
                                      "VALUES\n" +
                                            "(@Tick, @ItemCode, @Magazzino, @Indtag, @Qta ) ";

                // Both commands come from this.database; the reader and the inserts share the same
                // database object.
                using (System.Data.Common.DbCommand tempCommand = this.database.GetSqlStringCommand(querytemplocal))
                using (System.Data.Common.DbCommand sapCommand = this.database.GetSqlStringCommand(query))
                {
                    sapCommand.CommandText = query;
                    sapCommand.CommandTimeout = 0;
                    tempCommand.CommandText = querytemplocal;
                    tempCommand.CommandTimeout = 0;

                    this.database.AddInParameter(tempCommand, "Tick", System.Data.DbType.Int64, tick);
                    this.database.AddInParameter(tempCommand, "ItemCode", System.Data.DbType.Int32);
                    this.database.AddInParameter(tempCommand, "Magazzino", System.Data.DbType.String);
                    this.database.AddInParameter(tempCommand, "Indtag", System.Data.DbType.Int32);
                    this.database.AddInParameter(tempCommand, "Qta", System.Data.DbType.Int32);

                    // Rows are inserted one at a time as they are read, with no transaction opened
                    // here.
                    using (System.Data.IDataReader rd = this.database.ExecuteReader(sapCommand))
                    {
                        while (rd.Read())
                        {
                            // ItemCode is read as text and parsed, so a non-numeric code throws
                            // FormatException partway through the load.
                            this.database.SetParameterValue(tempCommand, "ItemCode", int.Parse(BelvaTro.Common.Data.DataUtils.ReadString(rd["ItemCode"],true)));
                            this.database.SetParameterValue(tempCommand, "Magazzino", BelvaTro.Common.Data.DataUtils.ReadString(rd["Magazzino"], true));
                            this.database.SetParameterValue(tempCommand, "Indtag", BelvaTro.Common.Data.DataUtils.ReadInt(rd["Indtag"]));
                            // Qta comes back as decimal and the cast truncates toward zero, so
                            // -2.7 is stored as -2.
                            this.database.SetParameterValue(tempCommand, "Qta", (int)BelvaTro.Common.Data.DataUtils.ReadDecimal(rd["Qta"]));

                            this.database.ExecuteNonQuery(tempCommand);
                        }
                    }
                }

                ret = true;
            }
            catch (Exception)
            {
                // The exception is rethrown after setting ret, so false never reaches the caller.
                ret = false;
                throw;
            }

            return ret;
        }
        
        /// <summary>
        /// Builds the report for the request and sets orich.ticks. It then prepares labels from the
        /// rows written under that tick and returns true, or throws on any failure.
        /// </summary>
        public override bool CreaReport(RichiestaStampaEtichette orich)
        {
            bool result = false;

            BelvaTro.Common.Business.BLManager man = BelvaTro.Common.Business.BLManager.GetInstance();
            ArticoliBL artbl = man.GetBusinessManager<ArticoliBL>();
            // ArticoliBL must use this report's database so that its filter SQL runs against the
            // same data.
            artbl.SetDatabase(this.database);

            // DateTime.Now.Ticks is the run identifier. The same value goes to all three loaders,
            // the report batch, the cleanup DELETE and orich.ticks.
            long myTicks = DateTime.Now.Ticks;

            // The filter SQL must return an ItemCode column and accept an appended "and"
            // condition, as the lines below rely on both.
            string querycommand = artbl.GetQueryFiltro(orich.Filtro);

            // If Referenza is set but GetItemCodes yields nothing, "and 1=0" makes the filter
            // return no items rather than ignoring Referenza.
            if (!string.IsNullOrEmpty(orich.Referenza))
            {
                string filtroaggiuntivo = GetItemCodes(orich.Referenza);
                if(!string.IsNullOrEmpty(filtroaggiuntivo))
                    querycommand += " and art.ItemCode in (" + filtroaggiuntivo + ")";
                else
                    querycommand += " and 1=0";
            }

            string queryuniqueItemcode = " ###QUERYFILTRO### ";

            // The pattern has a leading space and no trailing one, so " ###QUERYFILTRO### "
            // becomes the filter SQL followed by a single space.
            queryuniqueItemcode = queryuniqueItemcode.Replace(" ###QUERYFILTRO###", querycommand);
            System.Collections.Generic.List<string> itemsCode = new System.Collections.Generic.List<string>();

            // Collects every ItemCode the filter returns. Duplicates are kept and only repeat
            // values in the IN lists.
            using (System.Data.Common.DbCommand unicommand = this.database.GetSqlStringCommand(queryuniqueItemcode))
            {               
                using (System.Data.IDataReader rd = this.database.ExecuteReader(unicommand))
                {
                    while (rd.Read())
                    {
                        itemsCode.Add(BelvaTro.Common.Data.DataUtils.ReadString(rd["ItemCode"],true));

                    }
                }
            }

            // With no matching items, all three loaders return immediately. The report batch still
            // runs and finds no work rows for this tick. An exception from any loader leaves this
            // method before the cleanup DELETE.
            string[] itemscode = itemsCode.ToArray();


            //Inserimento dell'articolo giacenza tunitaria ed indtag in tabella temporanea per evitare uscita giacenze superiori o inferiori
            GetGiacenzaDettaglio4S(itemscode, orich.Filtro.Magazzini, myTicks);
            GetGiacenzaDettaglio4SMov(itemscode, orich.Filtro.Magazzini, myTicks);
            GetGiacenzaDettaglioSAP(itemscode, orich.Filtro.Magazzini, myTicks);

            // A single batch in four steps. It materializes the filter into #TempFiltro, then
            // builds #TempArt with one row per item carrying descriptive columns and the 16 CARA
            // lookup names. The TempGiac CTE sums the work rows for @tick per item, warehouse and
            // size, adding the warehouse name from OWHS and Misura from PELBEVO_TAGLIE. Finally
            // the totals are inserted with fixed placeholder columns, and HAVING drops zero
            // totals. The three sources combine here: 5, -1 and -2 for one key give 2. The ";"
            // before WITH is required because a CTE must follow a terminated statement.
            string mysql = "Select * into #TempFiltro from (###QUERYFILTRO###) AS tmp_FILTRO " +
                " " +
                " " +                
                "select * into #TempArt from (SELECT s1.codtagope,\n"+
"S1.REFERENZA,S1.COLORE,S1.VARIANTE,S1.CAMPACQU,\n" +
"M.FirmName,\n" +
"FR.CardCode, FR.CardName,\n" +
"s1.Ref_forn, s1.Col_Forn,\n" +
"s1.ItemCode,c.ItemName,\n" +
"GR.ItmsGrpCod,\n" +
"GR.ItmsGrpNam,\n" +
"[CARA01],isnull(c01.name,'') c01,[CARA02],isnull(c02.name,'') c02,\n" +
"[CARA03],isnull(c03.name,'') c03,\n" +
"[CARA04],isnull(c04.name,'') c04,[CARA05],isnull(c05.name,'') c05,[CARA06],\n" +
"isnull(c06.name,'') c06,\n" +
"[CARA07],isnull(c07.name,'') c07,[CARA08],isnull(c08.name,'') c08,[CARA09],\n" +
"isnull(c09.name,'') c09,\n" +
"[CARA10],isnull(c10.name,'') c10,[CARA11],isnull(c11.name,'') c11,[CARA12],\n" +
"isnull(c12.name,'') c12,\n" +
"[CARA13],isnull(c13.name,'') c13,[CARA14],isnull(c14.name,'') c14,[CARA15],\n" +
"isnull(c15.name,'') c15, [CARA16],isnull(c16.name,'') c16\n" +
"FROM\n" +
"OITM AS C  with (nolock) \n" +
"JOIN\n" +
"PELBEVO_OITM_S1 AS S1  with (nolock) ON C.ItemCode=S1.ItemCode \n" +
"JOIN\n" +
"OMRC AS M with (nolock) ON C.FirmCode=M.FirmCode\n" +
"LEFT OUTER JOIN\n" +
"OCRD As FR  with (nolock) ON C.CardCode=FR.CardCode\n" +
"LEFT OUTER JOIN\n" +
"OITB As GR  with (nolock) ON C.ItmsGrpCod=GR.ItmsGrpCod\n" +
"left join pelbevo_cara01 c01  with (nolock) on s1.cara01=c01.code \n" +
"left join pelbevo_cara02 c02  with (nolock) on s1.cara02=c02.code \n" +
"left join pelbevo_cara03 c03  with (nolock) on s1.cara03=c03.code \n" +
"left join pelbevo_cara04 c04  with (nolock) on s1.cara04=c04.code \n" +
"left join pelbevo_cara05 c05  with (nolock) on s1.cara05=c05.code \n" +
"left join pelbevo_cara06 c06  with (nolock) on s1.cara06=c06.code \n" +
"left join pelbevo_cara07 c07  with (nolock) on s1.cara07=c07.code \n" +
"left join pelbevo_cara08 c08  with (nolock) on s1.cara08=c08.code \n" +
"left join pelbevo_cara09 c09  with (nolock) on s1.cara09=c09.code \n" +
"left join pelbevo_cara10 c10  with (nolock) on s1.cara10=c10.code \n" +
"left join pelbevo_cara11 c11  with (nolock) on s1.cara11=c11.code \n" +
"left join pelbevo_cara12 c12  with (nolock) on s1.cara12=c12.code \n" +
"left join pelbevo_cara13 c13  with (nolock) on s1.cara13=c13.code \n" +
"left join pelbevo_cara14 c14  with (nolock) on s1.cara14=c14.code \n" +
"left join pelbevo_cara15 c15  with (nolock) on s1.cara15=c15.code \n" +
"left join pelbevo_cara16 c16  with (nolock) on s1.cara16=c16.code \n" +
"where c.itemcode in (Select distinct Itemcode from #TempFiltro)\n" +
"Group By  S1.REFERENZA, S1.COLORE, S1.VARIANTE, S1.CAMPACQU, M.FirmName, \n" +
"FR.CardCode, FR.CardName, \n" +
"s1.Ref_forn, s1.Col_Forn,\n" +
"S1.ItemCode,C.ItemName, GR.ItmsGrpCod, \n" +
"GR.ItmsGrpNam,  S1.CODTAGOPE,\n" +
"[CARA01],c01.name,[CARA02],c02.name,[CARA03],c03.name,[CARA04],c04.name,\n" +
"[CARA05],c05.name,[CARA06],c06.name,[CARA07],c07.name,[CARA08],c08.name,\n" +
"[CARA09],c09.name,[CARA10],c10.name,[CARA11],c11.name,[CARA12],c12.name,\n" +
"[CARA13],c13.name,[CARA14],c14.name,[CARA15],c15.name,[CARA16],c16.name ) as tmp; \n" +
" " +
                "with TempGiac as (" +
                " " +
                "select A.Magazzino, A.DesMagazzino, A.Misura, A.IndTag, SUM(Qta) as Giacenza,\n" +
                "C.REFERENZA,C.COLORE,C.VARIANTE,C.CAMPACQU,C.FirmName as Brand,\n" +
                "C.Cardcode as CodFornitore,c.Ref_Forn as RefFornitore,\n" +
                "C.Col_Forn as DescColore,\n" +
                "C.CardName as Fornitore,\n" +
                "C.ItemCode, C.ItemName,\n" +
                "C.ItmsGrpNam as GrpArticolo,\n" +
                "c.CODTAGOPE,\n" +
                "[C01],[C02],[C03],[C04],[C05],[C06],[C07],[C08],[C09],[C10],[C11],[C12],[C13],[C14],[C15],[C16]\n" +
                ",@tick as ticks\n" +
                "from (" +
                "					SELECT t.[ItemCode], t.[Magazzino], h.WhsName as DesMagazzino, tg.Misura as Misura, t.[Qta], t.[Indtag] \n" +
                "					FROM [PELBEVO_TMPGIACDETERP] as t with (nolock) "+
                "						Left outer join OWHS as h  with (nolock) on h.WhsCode = t.Magazzino   \n" +
                "						left outer join PELBEVO_OITM_S1 as S1  with (nolock) ON S1.ItemCode=cast(t.ItemCode as nvarchar(20)) \n" +
                "                       left outer join PELBEVO_TAGLIE as tg with (nolock)  on tg.CodTagOpe=s1.CodTagOpe and tg.IndTag=t.IndTag \n" +
                "					where tick = @tick \n" +                
                " " +
                ") AS A\n" +
                "JOIN #tempart AS C on A.ItemCode = C.ItemCode\n" +
                "where 1=1 ##filtro##\n" +
                "Group By REFERENZA, COLORE, VARIANTE, CAMPACQU, \n" +
                "FirmName, C.CardCode,Ref_Forn,Col_Forn,\n" +
                "C.CardName,C.ItemCode,C.ItemName, ItmsGrpNam, A.Magazzino, A.DesMagazzino, A.IndTag, A.Misura,C.CODTAGOPE,\n" +
                "[C01] ,[C02],[C03],[C04],[C05],[C06],[C07],[C08],[C09],[C10],[C11],[C12],[C13],[C14],[C15],[C16] \n" +
                " )\n" +
                "\n" +
                "INSERT INTO PELBEVO_Tmp_Rep_VENDETT (ID, ID_Riga, Nome, Cognome, CodMagazzino, Magazzino, \n" +
                "	MagViaggiante, CodCollocaz, Collocazione, AddettoVendite, Misura, Qta, CostoUni, IndTag, codtagope,\n" +
                "	QtaGiacenza, Referenza, Colore, Variante, CampAcqu, Brand, ItemCode, ItemName, ItmsGrpNam, \n" +
                "	[CARA01],[CARA02],[CARA03],[CARA04],[CARA05],[CARA06],[CARA07],[CARA08],[CARA09],[CARA10],[CARA11],\n" +
                "	[CARA12],[CARA13],[CARA14],[CARA15],[CARA16],TICK) \n" +
                "select 1 as ID, 1 as ID_Riga, '' as Nome, '' as Cognome, Magazzino, DesMagazzino, \n" +
					"'' as MagViaggiante, 0 as CodCollocaz, '' as Collocazione, '' As AddettoVendite,\n" +
					"Misura, 0 as Qta, 0 as CostoUni, IndTag, CodTagOpe, Sum(Giacenza), referenza,colore,\n" +
					"variante,campacqu,brand,itemcode, Itemname, grparticolo,\n" +
					"[C01] ,[C02],[C03],[C04],[C05],[C06],[C07],[C08],[C09],[C10],[C11],[C12],[C13],[C14],[C15],[C16]\n" +
					",@tick\n" +
                "from TempGiac  with (nolock) LEFT OUTER JOIN OWHS  with (nolock) ON TempGiac.magazzino = OWHS.WhsCode\n" +
                "group by referenza,colore,\n" +
	                "variante,campacqu,brand,fornitore,TempGiac.itemcode,grparticolo,Magazzino, DesMagazzino,\n" +
	                "ItemName, WhsName, IndTag, CODTAGOPE, Misura,\n" +
					"[C01],[C02],[C03],[C04],[C05],[C06],[C07],[C08],[C09],[C10],[C11],[C12],[C13],[C14],[C15],[C16] \n" +
                "Having SUM(Giacenza) <> 0\n" +
                "order by referenza, colore, ItemName, TempGiac.Magazzino, DesMagazzino";

            // Without warehouses the "##filtro##" placeholder is replaced by an empty string,
            // leaving just "where 1=1".
            string appendfilter = "";

            // Fills the #TempFiltro step with the same filter SQL used above to collect item
            // codes.
            mysql = mysql.Replace("###QUERYFILTRO###", querycommand);

            if (orich.Filtro.Magazzini.Count != 0)
            {
                // GetListaMagazzini must return a complete parenthesized list, because only "in "
                // is written before it.
                appendfilter += " and Magazzino in " + artbl.GetListaMagazzini(orich.Filtro) + " ";
            }

            // This warehouse condition applies inside TempGiac, after the work rows have been
            // joined to #TempArt.
            mysql = mysql.Replace("##filtro##", appendfilter);

            using (System.Data.Common.DbCommand cm = this.database.GetSqlStringCommand(mysql))
            {
                // One @tick parameter serves all three uses in the batch: the work-row filter, the
                // ticks column and the TICK value inserted.
                this.database.AddInParameter(cm, "tick", System.Data.DbType.Int64, myTicks);
                this.database.ExecuteNonQuery(cm);

                // The caller and the label step find this run's report rows through orich.ticks.
                orich.ticks = myTicks;
                result = true;
            }

            // Removes only this run's work rows; the report rows written under the same tick stay.
            // The tick is a long, so it is written as a plain number literal.
            this.database.ExecuteNonQuery(System.Data.CommandType.Text, "DELETE FROM PELBEVO_TMPGIACDETERP Where tick = " + myTicks.ToString());


            // result is true whenever execution gets here, because a failing ExecuteNonQuery
            // throws instead of returning.
            if (result)
            {
                EtichetteBL etBL = new EtichetteBL();
                etBL.SetDatabase(this.database);
                // Receives the same tick and the request after the report rows exist, since it is
                // only called once the batch has run.
                etBL.PrepareLabelsFromSTPETI(myTicks, orich);
            }


            // Every failure path throws, so a normal return always carries true.
            return result;
        }
    
    }
}
