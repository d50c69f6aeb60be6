/*
 * Rebuilds the check lines of one document in [4S_DARISCONTRARE_R] and returns them, enriched with
 * item and size data, as a DataTable named "RIGHE". Both methods run the same fixed order: read
 * the header row by ID, delete the document's existing lines, run a source query, insert one line
 * per source row, fill the descriptive columns with a joined UPDATE, then select the result
 * ordered by LineNum. For the DA add-on the source query reads the transfer lines (wtr1/OWTR) from
 * the company database. Otherwise it expands per-size quantity columns from the database named by
 * the "MINEZO"-plus-catalog connection string. The two methods differ only in how the whscode
 * value for the DA query is chosen.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;

using Microsoft.Practices.EnterpriseLibrary.Data;
using Microsoft.Practices.EnterpriseLibrary.Data.Sql;
using BelvaTro.Common.Business;
using BelvaTro.Common.Data;
using BelvaTro.BusinessObjects;
using System.Linq;
using BelvaTro.BusinessLayer.Server;
using ICSharpCode.SharpZipLib.Zip;
using System.Configuration;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace BelvaTro.BusinessLayer._prileBex
{
    public partial class WharehouseBLmineZo : WarehousesBL
    {
        /// <summary>
        /// Metodo per estrarre dettaglio riscontro vecchia versione
        /// </summary>
        public override DataTable GetDettaglioDocDaRiscontrareWithObjType(int SOAID, int docEntry, AddOnType addonType, string ObjType)
        {
            // per il recupero della connectionString dei minezo
            SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder(this.database.ConnectionString);
            // The catalog comes from this.database, so the company database this business object
            // points at decides which second database is used.
            string dbName = builder.InitialCatalog;
            // The key is "MINEZO" followed by the catalog name of the current database, so every
            // company database needs its own matching entry in the config file. If the entry is
            // absent, ConnectionStrings returns null and reading ConnectionString throws before
            // anything is deleted.
            string connectionString = ConfigurationManager.ConnectionStrings["MINEZO" + dbName].ConnectionString;
            // This database runs the source query only in the non-DA case; the DA branch below
            // replaces it with one on the company connection string.
            var db = new SqlDatabase(connectionString);

            // The extension manager is pointed at this.database so the warehouse lookup reads the
            // same company database as the rest of the method.
            BelvaTro.BusinessLayer.WareHouseExtBL warehouseExt =
               BelvaTro.Common.Business.BLManager.GetInstance().GetBusinessManager<WareHouseExtBL>();
            warehouseExt.SetDatabase(this.database);

            // GetMagazzino maps SOAID to a warehouse code, and the lookup returns its destination
            // record. Only wh.WhsCode is used, as the @whscode value, but it is read for every
            // add-on type, so wh must be non-null here even when the DA query is not run.
            WarehouseExt wh = warehouseExt.GetWarehouseExtDestinazione(GetMagazzino(SOAID));

            // The table stays empty until the final select loads it; its columns come from that
            // select, not from anything declared here.
            DataTable auxTable = new DataTable();
            auxTable.TableName = "RIGHE";

            string query = "";     // per tirare fuori i documenti dall'AS400
            // Header row whose key fields (store, document type, number, parcel, date,
            // destination) identify the packing document; its ID is the same value as docEntry.
            string loadRDaRiscontrare = @"select cd_magcap, cd_tipdoc, numdoc, collo, datadoc, cd_magDes
                                from [4S_DA_RISCONTRARE] with (nolock) 
                                where ID = @docentry";

            // Only keys, quantity and size index are written here; the descriptive columns are
            // left for sqlUpdate to fill in one pass.
            string sqlInsert = @"INSERT INTO [4S_DARISCONTRARE_R]
                                       ([FromWhsCode],[whscode],[DocEntry],[LineNum],[ItemCode],[Qta], [INDTAG])
                                 VALUES
                                       (@FromWhsCode, @whscode, @DocEntry, @LineNum, @ItemCode, @Qta, @INDTAG) ";

            // Left joins keep every line even when the item, size or firm is missing; those
            // columns then become NULL. The size description is matched on the item's size scale
            // (CodTagOpe) plus the line's IndTag, so IndTag must be the same index used in
            // Pelbevo_Taglie.
            string sqlUpdate = @"UPDATE [4S_DARISCONTRARE_R]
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

            // The DA query takes the lines of transfer docEntry whose ObjType is the
            // warehouse-transfer object type and whose whscode equals @whscode. docEntry is an
            // int, so concatenating it yields plain digits.
            if (addonType == AddOnType.DA)
            {
                // ItemCode is cast to int to match the Int32 insert parameter; a non-numeric
                // ItemCode makes the query fail on the server. Casting a decimal Quantity to int
                // truncates, for example 2.5 becomes 2. ItemName and CAMPACQU are selected but
                // never read by the insert loop.
                query = @"select ow.filler as FromWhsCode, r.whscode, r.docentry, r.LineNum, cast(r.ItemCode as int) as ItemCode, o.ItemName, cast(r.Quantity as int) as Qta, o1.CAMPACQU, r.U_INDTAG as INDTAG 
                        from wtr1 r  with (nolock) 
                        JOIN OWTR ow  with (nolock) on ow.docentry = r.docentry 
                        JOIN OITM o  with (nolock) on o.ItemCode = r.ItemCode 
                        JOIN PELBEVO_OITM_S1 o1  with (nolock) on o1.ItemCode = r.ItemCode 
                        where r.docentry = " + docEntry.ToString() + @" and r.ObjType = " +
                PrinterAddOnBL.GetObjectTypeDocument(DocumentoRiferimentoType.TrasferimentoDiMagazzino).ToString() +
                                           " and r.whscode=@whscode";
                // le righe del trasferimento SAP sono nel database dell'azienda, non in quello dei minezo
                db = new SqlDatabase(this.database.ConnectionString);
            }
            else
            {
                // Turns each packing row into one row per size: the cross join with numbers 1 to
                // 30 from master..spt_values (type 'P') repeats the row 30 times, and the CASE
                // picks column Tg{idx}. Example: a row with Tg2 = 3, Tg5 = 1 and other sizes at 0
                // gives two rows, (Indtag 2, Qta 3) and (Indtag 5, Qta 1), both with LineNum = ID.
                // The outer Qta > 0 drops zero and NULL sizes. A NULL NoteRetail counts as 'P'
                // both in FromWhsCode and when matching @cd_magDes, and a NULL Collo matches
                // @Collo = 0.
                query = @"SELECT  FromWhsCode, whscode, LineNum, ItemCode, Qta, Indtag 
                        FROM (    
                        SELECT isnull(NoteRetail, 'P') AS FromWhsCode, Cd_MagCap AS whscode, ID as LineNum, Id_Barcode as ItemCode,  
                        Qta = case idx when 1 then d.Tg1 when 2 then d.Tg2 when 3 then d.Tg3 when 4 then Tg4 when 5 then Tg5 when 6 then Tg6 when 7 then Tg7 when 8 then Tg8 when 9 then Tg9 when 10 then tg10
                           when 11 then d.Tg11 when 12 then d.Tg12 when 13 then d.Tg13 when 14 then Tg14 when 15 then Tg15 when 16 then Tg16 when 17 then Tg17 when 18 then Tg18 when 19 then Tg19 when 20 then tg20
                           when 21 then d.Tg21 when 22 then d.Tg22 when 23 then d.Tg23 when 24 then Tg24 when 25 then Tg25 when 26 then Tg26 when 27 then Tg27 when 28 then Tg28 when 29 then Tg29 when 30 then tg30
                         end ,tgidx.idx AS Indtag
                        FROM VS_MagCapMovB1Collo d with (nolock) 
                        cross join ( SELECT idx=number FROM master..spt_values WHERE type='P' AND number BETWEEN 1 AND 30
                             ) tgidx
                        where cd_magcap = @cd_magcap and cd_tipdoc = @cd_tipdoc and numDoc = @numDoc and isnull(Collo,0) = @Collo and datadoc = @datadoc and segno = '+' and abTrasfNeg = 1 and isnull(NoteRetail, 'P') = @cd_magDes
                         
                        ) as a
                        where Qta > 0";
            }

            // Clearing the document's lines first lets the method be called again without
            // duplicating rows. The delete runs even if the header is later not found, which
            // leaves the document with no lines.
            using (DbCommand cmDelete = this.database.GetSqlStringCommand("DELETE FROM [4S_DARISCONTRARE_R] where docentry = @docentry "))
            {
                this.database.AddInParameter(cmDelete, "docentry", DbType.Int32, docEntry);
                this.database.ExecuteNonQuery(cmDelete);
            }

            // The source query runs against the second database (the company database for the DA
            // add-on), while the delete, insert, update and final select use this.database.
            using (DbCommand dbCommand = db.GetSqlStringCommand(query))
            {
                // These values stay unset until the header row is read. The DA query references
                // only @whscode, so the rest go unused on that path.
                db.AddInParameter(dbCommand, "cd_magcap", DbType.String);    // "DAN"
                db.AddInParameter(dbCommand, "cd_tipdoc", DbType.String);    // "CB"
                db.AddInParameter(dbCommand, "numDoc", DbType.String);       // 376514
                db.AddInParameter(dbCommand, "Collo", DbType.Int32);         // 0
                db.AddInParameter(dbCommand, "datadoc", DbType.DateTime);    // 13/09/2017
                db.AddInParameter(dbCommand, "cd_magDes", DbType.String);    // "8P0"
                db.AddInParameter(dbCommand, "whscode", DbType.String, wh.WhsCode);

                // The header is read from this.database even when db points to the second
                // database.
                using (DbCommand dbCommand2 = this.database.GetSqlStringCommand(loadRDaRiscontrare))
                {
                    this.database.AddInParameter(dbCommand2, "docentry", DbType.Int32, docEntry);

                    // One insert command is prepared once and reused; each source row only resets
                    // its parameter values.
                    using (DbCommand dbCommand3 = this.database.GetSqlStringCommand(sqlInsert))
                    {
                        this.database.AddInParameter(dbCommand3, "FromWhsCode", DbType.String);
                        this.database.AddInParameter(dbCommand3, "whscode", DbType.String);
                        this.database.AddInParameter(dbCommand3, "DocEntry", DbType.Int32);
                        this.database.AddInParameter(dbCommand3, "LineNum", DbType.Int32);
                        this.database.AddInParameter(dbCommand3, "ItemCode", DbType.Int32);
                        this.database.AddInParameter(dbCommand3, "Qta", DbType.Int32);
                        this.database.AddInParameter(dbCommand3, "INDTAG", DbType.Int32);

                        using (IDataReader drRDaRiscontrare = this.database.ExecuteReader(dbCommand2))
                        {
                            // Only the first header row is used. With no header row the source
                            // query never runs, nothing is inserted, and the method returns a
                            // table with columns but no rows.
                            if (drRDaRiscontrare.Read())
                            {
                                // Imposto la query per estrarre i documenti dall'AS400
                                db.SetParameterValue(dbCommand, "cd_magcap", DataUtils.ReadString(drRDaRiscontrare["cd_magcap"], true));
                                // Every source-query filter comes from this header row, so the
                                // lines copied depend entirely on its values.
                                db.SetParameterValue(dbCommand, "cd_tipdoc", DataUtils.ReadString(drRDaRiscontrare["cd_tipdoc"], true));
                                db.SetParameterValue(dbCommand, "numDoc", DataUtils.ReadString(drRDaRiscontrare["numdoc"], true));
                                db.SetParameterValue(dbCommand, "Collo", DataUtils.ReadInt(drRDaRiscontrare["collo"]));
                                db.SetParameterValue(dbCommand, "datadoc", DataUtils.ReadDateTime(drRDaRiscontrare["datadoc"]));
                                db.SetParameterValue(dbCommand, "cd_magDes", DataUtils.ReadString(drRDaRiscontrare["cd_magDes"], true));

                                // Eseguo la query che estrae il riscontro dall'AS400
                                using (IDataReader dr = db.ExecuteReader(dbCommand))
                                {
                                    // Riporto le righe estratte dall'AS400 sul db 3SUITONE
                                    while (dr.Read())
                                    {
                                        // DocEntry is always docEntry, not the source row's
                                        // document number. In the non-DA case, rows for different
                                        // sizes share LineNum and are told apart only by INDTAG.
                                        this.database.SetParameterValue(dbCommand3, "FromWhsCode", DataUtils.ReadString(dr["FromWhsCode"], true));
                                        this.database.SetParameterValue(dbCommand3, "whscode", DataUtils.ReadString(dr["whscode"], true));
                                        this.database.SetParameterValue(dbCommand3, "DocEntry", docEntry);
                                        this.database.SetParameterValue(dbCommand3, "LineNum", DataUtils.ReadInt(dr["LineNum"]));
                                        this.database.SetParameterValue(dbCommand3, "ItemCode", DataUtils.ReadInt(dr["ItemCode"]));
                                        this.database.SetParameterValue(dbCommand3, "Qta", DataUtils.ReadInt(dr["Qta"]));
                                        this.database.SetParameterValue(dbCommand3, "INDTAG", DataUtils.ReadInt(dr["INDTAG"]));

                                        // Each source row is a separate insert round trip, made
                                        // while the source reader is still open on the other
                                        // connection.
                                        this.database.ExecuteNonQuery(dbCommand3);
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // Runs only after every insert is done, so all lines of this docEntry get their
            // descriptive columns in a single statement.
            using (DbCommand dbCommand4 = this.database.GetSqlStringCommand(sqlUpdate))
            {
                this.database.AddInParameter(dbCommand4, "docentry", DbType.Int32, docEntry);

                this.database.ExecuteNonQuery(dbCommand4);
            }

            // Inner joins to OITM, PELBEVO_OITM_S1 and OMRC drop lines whose item or firm has no
            // match; those lines stay in [4S_DARISCONTRARE_R] but are missing from the returned
            // table. The query adds the CARA01 to CARA16 attributes and the firm code and name.
            query = @"select r.FromWhsCode, r.whscode, r.docentry, r.LineNum, r.ItemCode, r.ItemName, r.Qta, r.Misura, r.INDTAG, r.CODTAG,
                     r.REFERENZA, r.COLORE, r.VARIANTE, r.CAMPACQU, r.Flash, r.ClienteModello ,r.Articolo, r.VarianteArticolo, r.CartellaColore
                     ,r.VarianteCapo,r.Lavaggio,r.DropCapo,r.Statura,r.Collezione,r.Linea, r.Col_Forn, r.Des_Var,
                     o1.CARA01,o1.CARA02,o1.CARA03,o1.CARA04, o1.CARA05,o1.CARA06,o1.CARA07,o1.CARA08,o1.CARA09,o1.CARA10,o1.CARA11,o1.CARA12,o1.CARA13,o1.CARA14,o1.CARA15,o1.CARA16,
                     T1.FirmCode, T1.FirmName 
                    FROM [4S_DARISCONTRARE_R] r with (nolock) 
                     JOIN OITM o  with (nolock) on o.ItemCode = r.ItemCode 
                     JOIN PELBEVO_OITM_S1 o1  with (nolock) on o1.ItemCode = o.ItemCode 
                     JOIN OMRC AS T1 ON o.FirmCode = T1.FirmCode
                    Where r.DocEntry = @docentry Order by r.LineNum  ";

            using (var cmd = this.database.GetSqlStringCommand(query))
            {
                // docEntry is passed with a string DbType, so SQL Server converts it when
                // comparing it with DocEntry.
                this.database.AddInParameter(cmd, "docentry", DbType.String, docEntry);

                using (var dr = this.database.ExecuteReader(cmd))
                {
                    // Load reads the whole result and closes the reader. Rows come in LineNum
                    // order, and the order of size rows within one LineNum is not fixed by the
                    // query.
                    auxTable.Load(dr);
                }
            }
            // The caller receives whatever the final select found, including an empty table when
            // the header was missing or no source rows matched.
            return auxTable;
        }

        /// <summary>
        /// Same steps as GetDettaglioDocDaRiscontrareWithObjType: clear the lines, copy the packed
        /// quantities per size, fill the item details, and return the lines as "RIGHE". It does not
        /// look up the destination warehouse; the DA add-on takes the consignment travelling one.
        /// </summary>
        public override DataTable GetDettaglioDocDaRiscontrareCVWithObjType(int SOAID, int docEntry, AddOnType addonType, string ObjType)
        {
            // per il recupero della connectionString dei minezo
            SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder(this.database.ConnectionString);
            // As in the other method, the company database's catalog name picks the second
            // database's connection string.
            string dbName = builder.InitialCatalog;
            // Same rule as in the other method: the config entry is "MINEZO" plus the current
            // catalog name, and a missing entry throws before any delete.
            string connectionString = ConfigurationManager.ConnectionStrings["MINEZO" + dbName].ConnectionString;
            // Used for the non-DA source query; the DA branch below swaps it for the company
            // database.
            var db = new SqlDatabase(connectionString);

            // Filled only by the final select. No warehouse lookup happens here, so this method
            // has no precondition on GetMagazzino.
            DataTable auxTable = new DataTable();
            auxTable.TableName = "RIGHE";

            string query = "";     // per tirare fuori i documenti dall'AS400
            // Same header lookup: one row keyed by ID equal to docEntry supplies every
            // source-query filter.
            string loadRDaRiscontrare = @"select cd_magcap, cd_tipdoc, numdoc, collo, datadoc, cd_magDes
                                from [4S_DA_RISCONTRARE] with (nolock) 
                                where ID = @docentry";

            // Same insert of keys, quantity and size index only; the descriptive columns come from
            // sqlUpdate.
            string sqlInsert = @"INSERT INTO [4S_DARISCONTRARE_R]
                                       ([FromWhsCode],[whscode],[DocEntry],[LineNum],[ItemCode],[Qta], [INDTAG])
                                 VALUES
                                       (@FromWhsCode, @whscode, @DocEntry, @LineNum, @ItemCode, @Qta, @INDTAG) ";

            // Same enrichment UPDATE: its left joins keep unmatched lines with NULL columns, and
            // the size row is matched on CodTagOpe plus IndTag.
            string sqlUpdate = @"UPDATE [4S_DARISCONTRARE_R]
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

            // Same DA source query over wtr1/OWTR in the company database; here @whscode is the
            // consignment travelling warehouse rather than the destination warehouse.
            if (addonType == AddOnType.DA)
            {
                // Same casts as in the other method: a non-numeric ItemCode fails the query, and a
                // fractional Quantity is truncated toward zero.
                query = @"select ow.filler as FromWhsCode, r.whscode, r.docentry, r.LineNum, cast(r.ItemCode as int) as ItemCode, o.ItemName, cast(r.Quantity as int) as Qta, o1.CAMPACQU, r.U_INDTAG as INDTAG 
                        from wtr1 r  with (nolock) 
                        JOIN OWTR ow  with (nolock) on ow.docentry = r.docentry 
                        JOIN OITM o  with (nolock) on o.ItemCode = r.ItemCode 
                        JOIN PELBEVO_OITM_S1 o1  with (nolock) on o1.ItemCode = r.ItemCode 
                        where r.docentry = " + docEntry.ToString() + @" and r.ObjType = " +
                PrinterAddOnBL.GetObjectTypeDocument(DocumentoRiferimentoType.TrasferimentoDiMagazzino).ToString() +
                                           " and r.whscode=@whscode";
                // le righe del trasferimento SAP sono nel database dell'azienda, non in quello dei minezo
                db = new SqlDatabase(this.database.ConnectionString);
            }
            else
            {
                // Same per-size expansion into up to 30 rows per packing row, keeping only sizes
                // with Qta > 0 and giving each the size number as Indtag.
                query = @"SELECT  FromWhsCode, whscode, LineNum, ItemCode, Qta, Indtag 
                        FROM (    
                        SELECT isnull(NoteRetail, 'P') AS FromWhsCode, Cd_MagCap AS whscode, ID as LineNum, Id_Barcode as ItemCode,  
                        Qta = case idx when 1 then d.Tg1 when 2 then d.Tg2 when 3 then d.Tg3 when 4 then Tg4 when 5 then Tg5 when 6 then Tg6 when 7 then Tg7 when 8 then Tg8 when 9 then Tg9 when 10 then tg10
                           when 11 then d.Tg11 when 12 then d.Tg12 when 13 then d.Tg13 when 14 then Tg14 when 15 then Tg15 when 16 then Tg16 when 17 then Tg17 when 18 then Tg18 when 19 then Tg19 when 20 then tg20
                           when 21 then d.Tg21 when 22 then d.Tg22 when 23 then d.Tg23 when 24 then Tg24 when 25 then Tg25 when 26 then Tg26 when 27 then Tg27 when 28 then Tg28 when 29 then Tg29 when 30 then tg30
                         end ,tgidx.idx AS Indtag
                        FROM VS_MagCapMovB1Collo d with (nolock) 
                        cross join ( SELECT idx=number FROM master..spt_values WHERE type='P' AND number BETWEEN 1 AND 30
                             ) tgidx
                        where cd_magcap = @cd_magcap and cd_tipdoc = @cd_tipdoc and numDoc = @numDoc and isnull(Collo,0) = @Collo and datadoc = @datadoc and segno = '+' and abTrasfNeg = 1 and isnull(NoteRetail, 'P') = @cd_magDes
                         
                        ) as a
                        where Qta > 0";
            }

            // The delete comes first, so a repeated call rebuilds the lines from scratch instead
            // of adding to them.
            using (DbCommand cmDelete = this.database.GetSqlStringCommand("DELETE FROM [4S_DARISCONTRARE_R] where docentry = @docentry "))
            {
                this.database.AddInParameter(cmDelete, "docentry", DbType.Int32, docEntry);
                this.database.ExecuteNonQuery(cmDelete);
            }

            // The command is built on db, so it runs on whichever database the add-on branch
            // chose.
            using (DbCommand dbCommand = db.GetSqlStringCommand(query))
            {
                // MagazzinoArrivo(SOAID, true) is called only when addonType is DA. Otherwise
                // whscode gets an empty string, which the non-DA query never references.
                db.AddInParameter(dbCommand, "cd_magcap", DbType.String);    // "DAN"
                db.AddInParameter(dbCommand, "cd_tipdoc", DbType.String);    // "CB"
                db.AddInParameter(dbCommand, "numDoc", DbType.String);       // 376514
                db.AddInParameter(dbCommand, "Collo", DbType.Int32);         // 0
                db.AddInParameter(dbCommand, "datadoc", DbType.DateTime);    // 13/09/2017
                db.AddInParameter(dbCommand, "cd_magDes", DbType.String);    // "8P0"
                // the DA query takes the lines that reach the store's consignment travelling warehouse
                db.AddInParameter(dbCommand, "whscode", DbType.String, addonType == AddOnType.DA ? MagazzinoArrivo(SOAID, true) : "");

                // The header query always runs on this.database, not on db.
                using (DbCommand dbCommand2 = this.database.GetSqlStringCommand(loadRDaRiscontrare))
                {
                    this.database.AddInParameter(dbCommand2, "docentry", DbType.Int32, docEntry);

                    // One insert command is reused for every copied row.
                    using (DbCommand dbCommand3 = this.database.GetSqlStringCommand(sqlInsert))
                    {
                        this.database.AddInParameter(dbCommand3, "FromWhsCode", DbType.String);
                        this.database.AddInParameter(dbCommand3, "whscode", DbType.String);
                        this.database.AddInParameter(dbCommand3, "DocEntry", DbType.Int32);
                        this.database.AddInParameter(dbCommand3, "LineNum", DbType.Int32);
                        this.database.AddInParameter(dbCommand3, "ItemCode", DbType.Int32);
                        this.database.AddInParameter(dbCommand3, "Qta", DbType.Int32);
                        this.database.AddInParameter(dbCommand3, "INDTAG", DbType.Int32);

                        using (IDataReader drRDaRiscontrare = this.database.ExecuteReader(dbCommand2))
                        {
                            // With no header row nothing is copied, and the result holds no rows.
                            if (drRDaRiscontrare.Read())
                            {
                                // Imposto la query per estrarre i documenti dall'AS400
                                db.SetParameterValue(dbCommand, "cd_magcap", DataUtils.ReadString(drRDaRiscontrare["cd_magcap"], true));
                                // These values are copied from the header into the source query
                                // before it runs; on the DA path they are bound but unused.
                                db.SetParameterValue(dbCommand, "cd_tipdoc", DataUtils.ReadString(drRDaRiscontrare["cd_tipdoc"], true));
                                db.SetParameterValue(dbCommand, "numDoc", DataUtils.ReadString(drRDaRiscontrare["numdoc"], true));
                                db.SetParameterValue(dbCommand, "Collo", DataUtils.ReadInt(drRDaRiscontrare["collo"]));
                                db.SetParameterValue(dbCommand, "datadoc", DataUtils.ReadDateTime(drRDaRiscontrare["datadoc"]));
                                db.SetParameterValue(dbCommand, "cd_magDes", DataUtils.ReadString(drRDaRiscontrare["cd_magDes"], true));

                                // Eseguo la query che estrae il riscontro dall'AS400
                                using (IDataReader dr = db.ExecuteReader(dbCommand))
                                {
                                    // Riporto le righe estratte dall'AS400 sul db 3SUITONE
                                    while (dr.Read())
                                    {
                                        // As above, DocEntry is forced to docEntry, and INDTAG
                                        // keeps size rows with the same LineNum distinct.
                                        this.database.SetParameterValue(dbCommand3, "FromWhsCode", DataUtils.ReadString(dr["FromWhsCode"], true));
                                        this.database.SetParameterValue(dbCommand3, "whscode", DataUtils.ReadString(dr["whscode"], true));
                                        this.database.SetParameterValue(dbCommand3, "DocEntry", docEntry);
                                        this.database.SetParameterValue(dbCommand3, "LineNum", DataUtils.ReadInt(dr["LineNum"]));
                                        this.database.SetParameterValue(dbCommand3, "ItemCode", DataUtils.ReadInt(dr["ItemCode"]));
                                        this.database.SetParameterValue(dbCommand3, "Qta", DataUtils.ReadInt(dr["Qta"]));
                                        this.database.SetParameterValue(dbCommand3, "INDTAG", DataUtils.ReadInt(dr["INDTAG"]));

                                        // One insert per source row, run while the source reader
                                        // on db is still open.
                                        this.database.ExecuteNonQuery(dbCommand3);
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // Fills ItemName, size, item attributes and Linea for all lines of docEntry at once,
            // after the insert loop.
            using (DbCommand dbCommand4 = this.database.GetSqlStringCommand(sqlUpdate))
            {
                this.database.AddInParameter(dbCommand4, "docentry", DbType.Int32, docEntry);

                this.database.ExecuteNonQuery(dbCommand4);
            }

            // Inner joins drop lines without matching OITM, PELBEVO_OITM_S1 or OMRC rows from the
            // result, even though they remain stored.
            query = @"select r.FromWhsCode, r.whscode, r.docentry, r.LineNum, r.ItemCode, r.ItemName, r.Qta, r.Misura, r.INDTAG, r.CODTAG,
                     r.REFERENZA, r.COLORE, r.VARIANTE, r.CAMPACQU, r.Flash, r.ClienteModello ,r.Articolo, r.VarianteArticolo, r.CartellaColore
                     ,r.VarianteCapo,r.Lavaggio,r.DropCapo,r.Statura,r.Collezione,r.Linea, r.Col_Forn, r.Des_Var,
                     o1.CARA01,o1.CARA02,o1.CARA03,o1.CARA04, o1.CARA05,o1.CARA06,o1.CARA07,o1.CARA08,o1.CARA09,o1.CARA10,o1.CARA11,o1.CARA12,o1.CARA13,o1.CARA14,o1.CARA15,o1.CARA16,
                     T1.FirmCode, T1.FirmName 
                    FROM [4S_DARISCONTRARE_R] r with (nolock) 
                     JOIN OITM o  with (nolock) on o.ItemCode = r.ItemCode 
                     JOIN PELBEVO_OITM_S1 o1  with (nolock) on o1.ItemCode = o.ItemCode 
                     JOIN OMRC AS T1 ON o.FirmCode = T1.FirmCode
                    Where r.DocEntry = @docentry Order by r.LineNum  ";

            using (var cmd = this.database.GetSqlStringCommand(query))
            {
                // The int docEntry is sent as a string-typed parameter and converted by the server
                // for the DocEntry comparison.
                this.database.AddInParameter(cmd, "docentry", DbType.String, docEntry);

                using (var dr = this.database.ExecuteReader(cmd))
                {
                    // Columns and rows come from the select, in LineNum order.
                    auxTable.Load(dr);
                }
            }
            // The table is named "RIGHE" and may have no rows when nothing was found.
            return auxTable;
        }
    }
}
