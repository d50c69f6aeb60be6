/*
 * Rebuilds and returns the lines of one transfer to be checked, keyed by docEntry, using the
 * staging table [4S_DARISCONTRARE_R] in this.database as shared state. The steps run in a fixed
 * order. First any staging rows for the docEntry are deleted. Then the header row in
 * [4S_DA_RISCONTRARE] supplies the filter values for a line query, and each line it returns is
 * inserted into the staging table. Next one UPDATE fills the descriptive item and size columns
 * through joins. Finally the staging rows are read back, ordered by LineNum, into a DataTable
 * named RIGHE. Each call replaces the staging rows of that docEntry, so repeated calls do not pile
 * up duplicates.
 */
using Microsoft.Practices.EnterpriseLibrary.Data;
using Microsoft.Practices.EnterpriseLibrary.Data.Sql;
using System;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Configuration;
using BelvaTro.BusinessLayer.Server;
using BelvaTro.BusinessObjects;
using BelvaTro.Common.Data;

namespace BelvaTro.BusinessLayer._prileBex
{
    public partial class WharehouseBLmineZo : WarehousesBL
    {
        /// <summary>
        /// Funzionalità di agganciare i dati in SBO per eseguire i trasferimenti di magazzino
        /// </summary>
        public override System.Data.DataTable GetDettaglioDocDaRiscontrareCV(int SOAID, int docEntry, AddOnType addonType)
        {
            // The external database is found by naming convention: the catalog of this.database's
            // connection string, prefixed with "MINEZO", is the key in the config
            // connectionStrings section. For example, catalog "SHOP01" is looked up as
            // "MINEZOSHOP01". If there is no entry with that key, the indexer returns null and
            // reading ConnectionString throws a NullReferenceException before any data is touched.
            SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder(this.database.ConnectionString);
            // InitialCatalog is the Database (or Initial Catalog) keyword of the current
            // connection string, so the external configuration key depends on which catalog
            // this.database points to.
            string dbName = builder.InitialCatalog;
            string ConnectionString = ConfigurationManager.ConnectionStrings["MINEZO" + dbName].ConnectionString;
            // The external database object is built on every call, even when CaricoVeloce reads
            // its lines from this.database. The configuration entry is therefore needed for every
            // add-on type, and _4stDatabase is also used later to declare and set the parameters
            // of the line query.
            Database _4stDatabase = new SqlDatabase(ConnectionString);
            // Picks where the line query runs. CaricoVeloce reads the ERP transfer tables through
            // this.database. Every other add-on type reads the movement view through the external
            // database. The staging table and the header are always on this.database.
            Database sourceDatabase = addonType == AddOnType.CaricoVeloce ? this.database : _4stDatabase;

            // The result table starts empty and is filled only at the end, from the staging table.
            // Its columns come from the final select, not from the line query.
            DataTable table = new DataTable();
            // The name RIGHE travels with the table, so callers that look the table up by name in
            // a DataSet see this name.
            table.TableName = "RIGHE";

            string commandText = "";
            // Header query on this.database by ID = docEntry. Its six columns become the filter
            // parameters of the line query. Only the first row returned is used.
            string commandCarico = @"select cd_magcap, cd_tipdoc, numdoc, collo, datadoc, cd_magDes
                                from [4S_DA_RISCONTRARE] with (nolock) 
                                where ID = @docentry";

            // The insert writes only the key and quantity columns. ItemName, Misura, CODTAG and
            // the other descriptive columns stay unset here and are filled by the UPDATE after all
            // lines are inserted.
            string commandInsert = "INSERT INTO [4S_DARISCONTRARE_R]\r\n                                       ([FromWhsCode],[whscode],[DocEntry],[LineNum],[ItemCode],[Qta], [INDTAG])\r\n                                 VALUES\r\n                                       (@FromWhsCode, @whscode, @DocEntry, @LineNum, @ItemCode, @Qta, @INDTAG) ";

            // Enriches every staging row of one DocEntry in a single statement. Rows are joined to
            // the item extension and OITM by ItemCode, to the size table by the item's CodTagOpe
            // plus the row's IndTag, and to OMRC for the Linea name. Because all joins are left
            // joins, a row with no match keeps its place and gets NULL in those columns instead of
            // being skipped. For example, a row with IndTag 3 takes Misura and CODTAG from the
            // size row of its CodTagOpe with IndTag 3. A CaricoVeloce row has IndTag 0, so it gets
            // size data only if a size row with IndTag 0 exists.
            string commandUpdateRighe = @"UPDATE [4S_DARISCONTRARE_R]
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
                                 from [4S_DARISCONTRARE_R] a  with (nolock) 
		                                left join PELBEVO_Oitm_S1 b  with (nolock) on a.ItemCode = b.ItemCode
		                                left join OITM c  with (nolock) on a.ItemCode = c.ItemCode
		                                left join Pelbevo_Taglie d  with (nolock) on b.CodTagOpe = d.CodTagOpe and a.IndTag = d.IndTag
		                                left join OMRC e  with (nolock) on c.FirmCode = e.FirmCode
                                 WHERE a.[DocEntry] = @DocEntry ";

            // The lines come from one of two sources. For CaricoVeloce they are taken from the ERP
            // stock-transfer lines (wtr1/OWTR, ObjType 67) of this docEntry, filtered by @cd_magcap.
            // For any other add-on type they are taken from the external per-size movement view,
            // using the keys stored in the [4S_DA_RISCONTRARE] header. Both sources must return
            // the columns read in the insert loop.
            if (addonType == AddOnType.CaricoVeloce)
            {
                // The docEntry is written into the text as a number, and ObjType 67 limits the
                // rows to stock-transfer lines. The filter r.whscode = @cd_magcap keeps only the
                // lines whose warehouse equals the header's cd_magcap. FromWhsCode comes from
                // OWTR.filler, and IndTag is fixed at 0 because these lines carry no per-size
                // breakdown. ItemName and CAMPACQU are selected but are not read by the insert
                // loop.
                commandText = @"select ow.filler as FromWhsCode, r.whscode, r.docentry, r.LineNum, r.ItemCode, o.ItemName, r.Quantity as Qta, o1.CAMPACQU, 0 as IndTag 
                        from wtr1 r  with (nolock) 
                        JOIN OWTR ow  with (nolock) on ow.docentry = r.docentry 
                        JOIN OITM o  with (nolock) on o.ItemCode = r.ItemCode 
                        JOIN PELBEVO_OITM_S1 o1  with (nolock) on o1.ItemCode = r.ItemCode 
                        where r.docentry = " + docEntry.ToString() + " and r.ObjType = " + "67" + " and r.whscode=@cd_magcap";

            }
            else
            {
                // Unpivots the thirty per-size quantity columns Tg1 to Tg30 into one row per size,
                // with the size index as IndTag. Every branch has the same filters: the five
                // header keys, segno '+', abTrasfNeg = 1 and a positive quantity. For example, a
                // movement row with ID 500, Tg2 = 4 and Tg5 = 1 gives two rows: (LineNum 500, Qta
                // 4, IndTag 2) and (LineNum 500, Qta 1, IndTag 5). isnull(Collo,0) lets a header
                // collo of 0 match movement rows whose Collo is NULL. FromWhsCode is the header's
                // cd_magDes, passed through unchanged.
                commandText = @" Select @cd_magDes as FromWhsCode, cd_magcap as whscode,  ID as LineNum, Id_Barcode as ItemCode,  Tg1 as Qta, 1 as IndTag
                            from VS_MagCapMovB1Collo 
                            where cd_magcap = @cd_magcap and cd_tipdoc = @cd_tipdoc and numDoc = @numDoc and isnull(Collo,0) = @Collo and datadoc = @datadoc and segno = '+' and abTrasfNeg = 1 and Tg1 > 0
                            Union all
                            Select @cd_magDes as FromWhsCode, cd_magcap as whscode,  ID as LineNum, Id_Barcode as ItemCode,  Tg2 as Qta, 2 as IndTag
                            from VS_MagCapMovB1Collo 
                            where cd_magcap = @cd_magcap and cd_tipdoc = @cd_tipdoc and numDoc = @numDoc and isnull(Collo,0) = @Collo and datadoc = @datadoc and segno = '+' and abTrasfNeg = 1 and Tg2 > 0
                            Union all
                            Select @cd_magDes as FromWhsCode, cd_magcap as whscode,  ID as LineNum, Id_Barcode as ItemCode,  Tg3 as Qta, 3 as IndTag
                            from VS_MagCapMovB1Collo 
                            where cd_magcap = @cd_magcap and cd_tipdoc = @cd_tipdoc and numDoc = @numDoc and isnull(Collo,0) = @Collo and datadoc = @datadoc and segno = '+' and abTrasfNeg = 1 and Tg3 > 0
                            Union all
                            Select @cd_magDes as FromWhsCode, cd_magcap as whscode,  ID as LineNum, Id_Barcode as ItemCode,  Tg4 as Qta, 4 as IndTag 
                            from VS_MagCapMovB1Collo 
                            where cd_magcap = @cd_magcap and cd_tipdoc = @cd_tipdoc and numDoc = @numDoc and isnull(Collo,0) = @Collo and datadoc = @datadoc and segno = '+' and abTrasfNeg = 1 and Tg4 > 0
                            Union all
                            Select @cd_magDes as FromWhsCode, cd_magcap as whscode,  ID as LineNum, Id_Barcode as ItemCode,  Tg5 as Qta, 5 as IndTag
                            from VS_MagCapMovB1Collo 
                            where cd_magcap = @cd_magcap and cd_tipdoc = @cd_tipdoc and numDoc = @numDoc and isnull(Collo,0) = @Collo and datadoc = @datadoc and segno = '+' and abTrasfNeg = 1 and Tg5 > 0
                            Union all
                            Select @cd_magDes as FromWhsCode, cd_magcap as whscode,  ID as LineNum, Id_Barcode as ItemCode,  Tg6 as Qta, 6 as IndTag
                            from VS_MagCapMovB1Collo 
                            where cd_magcap = @cd_magcap and cd_tipdoc = @cd_tipdoc and numDoc = @numDoc and isnull(Collo,0) = @Collo and datadoc = @datadoc and segno = '+' and abTrasfNeg = 1 and Tg6 > 0
                            Union all
                            Select @cd_magDes as FromWhsCode, cd_magcap as whscode,  ID as LineNum, Id_Barcode as ItemCode,  Tg7 as Qta, 7 as IndTag
                            from VS_MagCapMovB1Collo 
                            where cd_magcap = @cd_magcap and cd_tipdoc = @cd_tipdoc and numDoc = @numDoc and isnull(Collo,0) = @Collo and datadoc = @datadoc and segno = '+' and abTrasfNeg = 1 and Tg7 > 0
                            Union all
                            Select @cd_magDes as FromWhsCode, cd_magcap as whscode,  ID as LineNum, Id_Barcode as ItemCode,  Tg8 as Qta, 8 as IndTag
                            from VS_MagCapMovB1Collo 
                            where cd_magcap = @cd_magcap and cd_tipdoc = @cd_tipdoc and numDoc = @numDoc and isnull(Collo,0) = @Collo and datadoc = @datadoc and segno = '+' and abTrasfNeg = 1 and Tg8 > 0
                            Union all
                            Select @cd_magDes as FromWhsCode, cd_magcap as whscode,  ID as LineNum, Id_Barcode as ItemCode,  Tg9 as Qta, 9 as IndTag
                            from VS_MagCapMovB1Collo 
                            where cd_magcap = @cd_magcap and cd_tipdoc = @cd_tipdoc and numDoc = @numDoc and isnull(Collo,0) = @Collo and datadoc = @datadoc and segno = '+' and abTrasfNeg = 1 and Tg9 > 0
                            Union all
                            Select @cd_magDes as FromWhsCode, cd_magcap as whscode,  ID as LineNum, Id_Barcode as ItemCode,  Tg10 as Qta, 10 as IndTag
                            from VS_MagCapMovB1Collo 
                            where cd_magcap = @cd_magcap and cd_tipdoc = @cd_tipdoc and numDoc = @numDoc and isnull(Collo,0) = @Collo and datadoc = @datadoc and segno = '+' and abTrasfNeg = 1 and Tg10 > 0
                            Union all
                            Select @cd_magDes as FromWhsCode, cd_magcap as whscode,  ID as LineNum, Id_Barcode as ItemCode,  Tg11 as Qta, 11 as IndTag
                            from VS_MagCapMovB1Collo 
                            where cd_magcap = @cd_magcap and cd_tipdoc = @cd_tipdoc and numDoc = @numDoc and isnull(Collo,0) = @Collo and datadoc = @datadoc and segno = '+' and abTrasfNeg = 1 and Tg11 > 0
                            Union all
                            Select @cd_magDes as FromWhsCode, cd_magcap as whscode,  ID as LineNum, Id_Barcode as ItemCode,  Tg12 as Qta, 12 as IndTag
                            from VS_MagCapMovB1Collo 
                            where cd_magcap = @cd_magcap and cd_tipdoc = @cd_tipdoc and numDoc = @numDoc and isnull(Collo,0) = @Collo and datadoc = @datadoc and segno = '+' and abTrasfNeg = 1 and Tg12 > 0
                            Union all
                            Select @cd_magDes as FromWhsCode, cd_magcap as whscode,  ID as LineNum, Id_Barcode as ItemCode,  Tg13 as Qta, 13 as IndTag 
                            from VS_MagCapMovB1Collo 
                            where cd_magcap = @cd_magcap and cd_tipdoc = @cd_tipdoc and numDoc = @numDoc and isnull(Collo,0) = @Collo and datadoc = @datadoc and segno = '+' and abTrasfNeg = 1 and Tg13 > 0
                            Union all
                            Select @cd_magDes as FromWhsCode, cd_magcap as whscode,  ID as LineNum, Id_Barcode as ItemCode,  Tg14 as Qta, 14 as IndTag
                            from VS_MagCapMovB1Collo 
                            where cd_magcap = @cd_magcap and cd_tipdoc = @cd_tipdoc and numDoc = @numDoc and isnull(Collo,0) = @Collo and datadoc = @datadoc and segno = '+' and abTrasfNeg = 1 and Tg14 > 0
                            Union all
                            Select @cd_magDes as FromWhsCode, cd_magcap as whscode,  ID as LineNum, Id_Barcode as ItemCode,  Tg15 as Qta, 15 as IndTag
                            from VS_MagCapMovB1Collo 
                            where cd_magcap = @cd_magcap and cd_tipdoc = @cd_tipdoc and numDoc = @numDoc and isnull(Collo,0) = @Collo and datadoc = @datadoc and segno = '+' and abTrasfNeg = 1 and Tg15 > 0
                            Union all
                            Select @cd_magDes as FromWhsCode, cd_magcap as whscode,  ID as LineNum, Id_Barcode as ItemCode,  Tg16 as Qta, 16 as IndTag
                            from VS_MagCapMovB1Collo 
                            where cd_magcap = @cd_magcap and cd_tipdoc = @cd_tipdoc and numDoc = @numDoc and isnull(Collo,0) = @Collo and datadoc = @datadoc and segno = '+' and abTrasfNeg = 1 and Tg16 > 0
                            Union all
                            Select @cd_magDes as FromWhsCode, cd_magcap as whscode,  ID as LineNum, Id_Barcode as ItemCode,  Tg17 as Qta, 17 as IndTag
                            from VS_MagCapMovB1Collo 
                            where cd_magcap = @cd_magcap and cd_tipdoc = @cd_tipdoc and numDoc = @numDoc and isnull(Collo,0) = @Collo and datadoc = @datadoc and segno = '+' and abTrasfNeg = 1 and Tg17 > 0
                            Union all
                            Select @cd_magDes as FromWhsCode, cd_magcap as whscode,  ID as LineNum, Id_Barcode as ItemCode,  Tg18 as Qta, 18 as IndTag
                            from VS_MagCapMovB1Collo 
                            where cd_magcap = @cd_magcap and cd_tipdoc = @cd_tipdoc and numDoc = @numDoc and isnull(Collo,0) = @Collo and datadoc = @datadoc and segno = '+' and abTrasfNeg = 1 and Tg18 > 0
                            union all
                            Select @cd_magDes as FromWhsCode, cd_magcap as whscode,  ID as LineNum, Id_Barcode as ItemCode,  Tg19 as Qta, 19 as IndTag
                            from VS_MagCapMovB1Collo 
                            where cd_magcap = @cd_magcap and cd_tipdoc = @cd_tipdoc and numDoc = @numDoc and isnull(Collo,0) = @Collo and datadoc = @datadoc and segno = '+' and abTrasfNeg = 1 and Tg19 > 0
                            Union all
                            Select @cd_magDes as FromWhsCode, cd_magcap as whscode,  ID as LineNum, Id_Barcode as ItemCode,  Tg20 as Qta, 20 as IndTag
                            from VS_MagCapMovB1Collo 
                            where cd_magcap = @cd_magcap and cd_tipdoc = @cd_tipdoc and numDoc = @numDoc and isnull(Collo,0) = @Collo and datadoc = @datadoc and segno = '+' and abTrasfNeg = 1 and Tg20 > 0
                            Union all
                            Select @cd_magDes as FromWhsCode, cd_magcap as whscode,  ID as LineNum, Id_Barcode as ItemCode,  Tg21 as Qta, 21 as IndTag
                            from VS_MagCapMovB1Collo 
                            where cd_magcap = @cd_magcap and cd_tipdoc = @cd_tipdoc and numDoc = @numDoc and isnull(Collo,0) = @Collo and datadoc = @datadoc and segno = '+' and abTrasfNeg = 1 and Tg21 > 0
                            Union all
                            Select @cd_magDes as FromWhsCode, cd_magcap as whscode,  ID as LineNum, Id_Barcode as ItemCode,  Tg22 as Qta, 22 as IndTag 
                            from VS_MagCapMovB1Collo 
                            where cd_magcap = @cd_magcap and cd_tipdoc = @cd_tipdoc and numDoc = @numDoc and isnull(Collo,0) = @Collo and datadoc = @datadoc and segno = '+' and abTrasfNeg = 1 and Tg22 > 0
                            Union all
                            Select @cd_magDes as FromWhsCode, cd_magcap as whscode,  ID as LineNum, Id_Barcode as ItemCode,  Tg23 as Qta, 23 as IndTag
                            from VS_MagCapMovB1Collo 
                            where cd_magcap = @cd_magcap and cd_tipdoc = @cd_tipdoc and numDoc = @numDoc and isnull(Collo,0) = @Collo and datadoc = @datadoc and segno = '+' and abTrasfNeg = 1 and Tg23 > 0
                            Union all
                            Select @cd_magDes as FromWhsCode, cd_magcap as whscode,  ID as LineNum, Id_Barcode as ItemCode,  Tg24 as Qta, 24 as IndTag
                            from VS_MagCapMovB1Collo 
                            where cd_magcap = @cd_magcap and cd_tipdoc = @cd_tipdoc and numDoc = @numDoc and isnull(Collo,0) = @Collo and datadoc = @datadoc and segno = '+' and abTrasfNeg = 1 and Tg24 > 0
                            Union all
                            Select @cd_magDes as FromWhsCode, cd_magcap as whscode,  ID as LineNum, Id_Barcode as ItemCode,  Tg25 as Qta, 25 as IndTag
                            from VS_MagCapMovB1Collo 
                            where cd_magcap = @cd_magcap and cd_tipdoc = @cd_tipdoc and numDoc = @numDoc and isnull(Collo,0) = @Collo and datadoc = @datadoc and segno = '+' and abTrasfNeg = 1 and Tg25 > 0
                            Union all
                            Select @cd_magDes as FromWhsCode, cd_magcap as whscode,  ID as LineNum, Id_Barcode as ItemCode,  Tg26 as Qta, 26 as IndTag
                            from VS_MagCapMovB1Collo 
                            where cd_magcap = @cd_magcap and cd_tipdoc = @cd_tipdoc and numDoc = @numDoc and isnull(Collo,0) = @Collo and datadoc = @datadoc and segno = '+' and abTrasfNeg = 1 and Tg26 > 0
                            Union all
                            Select @cd_magDes as FromWhsCode, cd_magcap as whscode,  ID as LineNum, Id_Barcode as ItemCode,  Tg27 as Qta, 27 as IndTag
                            from VS_MagCapMovB1Collo 
                            where cd_magcap = @cd_magcap and cd_tipdoc = @cd_tipdoc and numDoc = @numDoc and isnull(Collo,0) = @Collo and datadoc = @datadoc and segno = '+' and abTrasfNeg = 1 and Tg27 > 0
                            Union all
                            Select @cd_magDes as FromWhsCode, cd_magcap as whscode,  ID as LineNum, Id_Barcode as ItemCode,  Tg28 as Qta, 28 as IndTag
                            from VS_MagCapMovB1Collo 
                            where cd_magcap = @cd_magcap and cd_tipdoc = @cd_tipdoc and numDoc = @numDoc and isnull(Collo,0) = @Collo and datadoc = @datadoc and segno = '+' and abTrasfNeg = 1 and Tg28 > 0
                            Union all
                            Select @cd_magDes as FromWhsCode, cd_magcap as whscode,  ID as LineNum, Id_Barcode as ItemCode,  Tg29 as Qta, 29 as IndTag
                            from VS_MagCapMovB1Collo 
                            where cd_magcap = @cd_magcap and cd_tipdoc = @cd_tipdoc and numDoc = @numDoc and isnull(Collo,0) = @Collo and datadoc = @datadoc and segno = '+' and abTrasfNeg = 1 and Tg29 > 0
                            Union all
                            Select @cd_magDes as FromWhsCode, cd_magcap as whscode,  ID as LineNum, Id_Barcode as ItemCode,  Tg30 as Qta, 30 as IndTag
                            from VS_MagCapMovB1Collo 
                            where cd_magcap = @cd_magcap and cd_tipdoc = @cd_tipdoc and numDoc = @numDoc and isnull(Collo,0) = @Collo and datadoc = @datadoc and segno = '+' and abTrasfNeg = 1 and Tg30 > 0
                            ";
            }

            // Clears earlier staging rows for this docEntry before the new rows go in, so a rerun
            // replaces the lines instead of duplicating them. This runs before the header is read.
            // If no header row exists, the old rows are still removed and the method returns an
            // empty table.
            using (DbCommand cmdd = this.database.GetSqlStringCommand("DELETE FROM [4S_DARISCONTRARE_R] where docentry = @docentry "))
            {
                this.database.AddInParameter(cmdd, "docentry", DbType.Int32, docEntry);
                this.database.ExecuteNonQuery(cmdd);

            }

            // The line query is prepared on the database chosen at sourceDatabase. Its parameters
            // are declared here without values and are set only after the header row has been
            // read.
            using (DbCommand cmdCarico = sourceDatabase.GetSqlStringCommand(commandText))
            {
                // All six parameters are declared on both branches, although the CaricoVeloce text
                // refers only to @cd_magcap. The other five are still given values from the
                // header.
                _4stDatabase.AddInParameter(cmdCarico, "cd_magcap", DbType.String);
                _4stDatabase.AddInParameter(cmdCarico, "cd_tipdoc", DbType.String);
                _4stDatabase.AddInParameter(cmdCarico, "numDoc", DbType.String);
                _4stDatabase.AddInParameter(cmdCarico, "Collo", DbType.Int32);
                _4stDatabase.AddInParameter(cmdCarico, "datadoc", DbType.DateTime);
                _4stDatabase.AddInParameter(cmdCarico, "cd_magDes", DbType.String);

                // The header command, the insert command and the line command stay alive together,
                // because the header reader stays open while the lines are read and inserted.
                using (DbCommand cmdDocCarico = this.database.GetSqlStringCommand(commandCarico))
                {
                    this.database.AddInParameter(cmdDocCarico, "docentry", DbType.Int32, docEntry);
                    // The insert command is prepared once and reused for every source row. Only
                    // its parameter values change on each pass through the loop.
                    using (DbCommand cmdInsert = this.database.GetSqlStringCommand(commandInsert))
                    {
                        // The declared types decide how each value is sent. ItemCode, LineNum, Qta
                        // and INDTAG go as integers, so the values read from the source rows are
                        // converted with DataUtils.ReadInt before binding.
                        this.database.AddInParameter(cmdInsert, "FromWhsCode", DbType.String);
                        this.database.AddInParameter(cmdInsert, "whscode", DbType.String);
                        this.database.AddInParameter(cmdInsert, "DocEntry", DbType.Int32);
                        this.database.AddInParameter(cmdInsert, "LineNum", DbType.Int32);
                        this.database.AddInParameter(cmdInsert, "ItemCode", DbType.Int32);
                        this.database.AddInParameter(cmdInsert, "Qta", DbType.Int32);
                        this.database.AddInParameter(cmdInsert, "INDTAG", DbType.Int32);


                        // The header reader is opened on this.database, and it stays open while
                        // both the source reader and the inserts run.
                        using (IDataReader readerCarico = this.database.ExecuteReader(cmdDocCarico))
                        {
                            // Only the first header row is used. With none, the line query never
                            // runs and no staging rows are inserted, but the UPDATE and the final
                            // select below still run.
                            if (readerCarico.Read())
                            {
                                // The header's warehouse code becomes @cd_magcap. Both branches
                                // filter on it: it is the destination warehouse in the ERP query
                                // and cd_magcap in the movement view.
                                _4stDatabase.SetParameterValue(cmdCarico, "cd_magcap", DataUtils.ReadString(readerCarico["cd_magcap"], true));
                                _4stDatabase.SetParameterValue(cmdCarico, "cd_tipdoc", DataUtils.ReadString(readerCarico["cd_tipdoc"], true));
                                _4stDatabase.SetParameterValue(cmdCarico, "numDoc", DataUtils.ReadString(readerCarico["numdoc"], true));
                                // Collo is read as an integer and is compared in the movement view
                                // against isnull(Collo,0).
                                _4stDatabase.SetParameterValue(cmdCarico, "Collo", DataUtils.ReadInt(readerCarico["collo"]));
                                _4stDatabase.SetParameterValue(cmdCarico, "datadoc", DataUtils.ReadDateTime(readerCarico["datadoc"]));
                                // cd_magDes is returned as FromWhsCode in every row of the
                                // movement-view branch. The CaricoVeloce branch ignores it and
                                // uses OWTR.filler.
                                _4stDatabase.SetParameterValue(cmdCarico, "cd_magDes", DataUtils.ReadString(readerCarico["cd_magDes"], true));

                                // The source rows are read from the source database while
                                // readerCarico is still open on this.database. Each row is
                                // inserted into this.database as soon as it is read.
                                using (IDataReader reader = sourceDatabase.ExecuteReader(cmdCarico))
                                {
                                    // Each source row becomes one staging row, inserted straight
                                    // away with its own ExecuteNonQuery. So for the movement view,
                                    // one movement row yields as many inserts as it has sizes with
                                    // a positive quantity.
                                    while (reader.Read())
                                    {
                                        this.database.SetParameterValue(cmdInsert, "FromWhsCode", DataUtils.ReadString(reader["FromWhsCode"], true));
                                        this.database.SetParameterValue(cmdInsert, "whscode", DataUtils.ReadString(reader["whscode"], true));
                                        // DocEntry is taken from the method argument, not from the
                                        // source row. This keeps every inserted row under the same
                                        // key used by the delete, the UPDATE and the final select.
                                        this.database.SetParameterValue(cmdInsert, "DocEntry", docEntry);
                                        this.database.SetParameterValue(cmdInsert, "LineNum", DataUtils.ReadInt(reader["LineNum"]));
                                        // In the movement-view branch ItemCode holds Id_Barcode,
                                        // and it is converted to an integer before binding.
                                        this.database.SetParameterValue(cmdInsert, "ItemCode", DataUtils.ReadInt(reader["ItemCode"]));
                                        this.database.SetParameterValue(cmdInsert, "Qta", DataUtils.ReadInt(reader["Qta"]));
                                        // The source columns are aliased IndTag. Looking up INDTAG
                                        // by name still finds them, because the SQL Server data
                                        // reader falls back to a case-insensitive match when no
                                        // exact match exists.
                                        this.database.SetParameterValue(cmdInsert, "INDTAG", DataUtils.ReadInt(reader["INDTAG"]));

                                        this.database.ExecuteNonQuery(cmdInsert);
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // The UPDATE must run after all inserts and before the final select. Without it the
            // returned rows would have NULL in every descriptive column, because the insert writes
            // none of them.
            using (DbCommand cmdd = this.database.GetSqlStringCommand(commandUpdateRighe))
            {
                this.database.AddInParameter(cmdd, "docentry", DbType.Int32, docEntry);
                this.database.ExecuteNonQuery(cmdd);
            }
            // Reuses commandText for the read-back. The listed columns fix the schema of the
            // returned table, so adding a column to the result means adding it here. Rows are
            // ordered by LineNum only. In the movement-view branch the size rows of one movement
            // share a LineNum, so their order relative to each other is not fixed.
            commandText = @"select FromWhsCode, whscode, docentry, LineNum, ItemCode, ItemName, Qta, Misura, INDTAG, CODTAG,
                    REFERENZA, COLORE, VARIANTE, CAMPACQU, Flash, ClienteModello ,Articolo, VarianteArticolo, CartellaColore
                     ,VarianteCapo,Lavaggio,DropCapo,Statura,Collezione,Linea
                    FROM [4S_DARISCONTRARE_R]  with (nolock) Where DocEntry = @docentry Order by LineNum ";

            using (DbCommand cmd = this.database.GetSqlStringCommand(commandText))
            {
                // Binds docEntry to @docentry, the same key used by the delete and the UPDATE, so
                // only this document's staging rows are returned.
                this.database.AddInParameter(cmd, "docentry", DbType.String, docEntry);
                using (IDataReader reader = this.database.ExecuteReader(cmd))
                {
                    // DataTable.Load takes its columns from the reader's schema, because the table
                    // has none yet, and then adds every row. If there are no staging rows, the
                    // table keeps its columns and has zero rows.
                    table.Load(reader);
                }
            }

            // The returned table holds the enriched staging rows. It is empty when the header row
            // is missing or when the line query returned nothing.
            return table;
        }

    }
}
