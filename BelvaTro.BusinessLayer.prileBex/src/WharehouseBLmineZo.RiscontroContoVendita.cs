/*
 * Builds and then settles the line list of a pending stock document for a store warehouse, as two
 * overrides on the warehouse business class. GetDettaglioDocDaRiscontrare reads a header row from
 * [4S_DA_RISCONTRARE], pulls matching lines from either an external store database or the local
 * transfer tables, and stages them in [4S_DARISCONTRARE_R]. It then enriches the staged rows with
 * item attributes and returns them as a DataTable. WriteRiscontroCV takes the header and the
 * lines, with their counted quantities, and marks the document as handled. It then may post a
 * stock transfer, moves the header to [4S_RISCONTRATI], clears both pending tables and writes
 * transfer orders for the quantity differences. The staging table is keyed by the pending
 * document's ID and is shared by both methods.
 */
using Microsoft.Practices.EnterpriseLibrary.Data;
using Microsoft.Practices.EnterpriseLibrary.Data.Sql;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Linq;
using BelvaTro.BusinessObjects;
using BelvaTro.Common.Business;
using BelvaTro.Common.Data;
using BelvaTro.Common.Logging;

namespace BelvaTro.BusinessLayer._prileBex
{
	public partial class WharehouseBLmineZo : BelvaTro.BusinessLayer.Server.WarehousesBL
	{
		/// <summary>
		/// Each call rebuilds the staged lines for docEntry from scratch: delete, copy lines in,
		/// enrich them with attributes, then read them back ordered by LineNum. The returned table
		/// is always named RIGHE. Its columns come from the final select, so callers get the same
		/// shape even when no lines were found.
		/// </summary>
		public override DataTable GetDettaglioDocDaRiscontrare(int SOAID, int docEntry, AddOnType addonType)
		{

			// The catalog name comes from this instance's own connection string, so the external
			// database chosen depends on which company database the class is bound to.
			SqlConnectionStringBuilder strb1 = new SqlConnectionStringBuilder(this.database.ConnectionString);
			string nomeDB = strb1.InitialCatalog;
			// The external store database is picked by the SQL catalog name of the current
			// company, e.g. catalog X reads the connection string "MINEZOX". If no entry exists,
			// the indexer returns null and the next access throws.
			string stringadb2 = ConfigurationManager.ConnectionStrings["MINEZO" + nomeDB].ConnectionString;
			// The external database object is built before the add-on branch is chosen. The MINEZO
			// connection-string entry must therefore exist even for the branch that later discards
			// it.
			Database db2 = new SqlDatabase(stringadb2);

			// The helper business object is pointed at this instance's database, so the
			// arrival-warehouse lookup reads the same company data as the rest of the method.
			WareHouseExtBL loccspmag = BLManager.GetInstance().GetBusinessManager<WareHouseExtBL>();
			loccspmag.SetDatabase(this.database);
			// myWharehouse is the store's arrival warehouse, whose lines the local document query takes.
			WarehouseExt myWharehouse = loccspmag.GetWarehouseExtDestinazione(GetMagazzino(SOAID));

			// Filled only at the end, by loading the staged rows back from the database, not from
			// the rows read during the copy.
			DataTable _dbEvase = new DataTable();
			_dbEvase.TableName = "RIGHE";
			string cmdTextRighe = "";
			// The header row supplies the store code, document type, number, parcel, date and
			// destination code that filter the external lines. In the local branch its values are
			// bound but not referenced by the SQL.
			string cmdTextHeader = @"select cd_magcap, cd_tipdoc, numdoc, collo, datadoc, cd_magDes
                                from [4S_DA_RISCONTRARE] with (nolock) 
                                where ID = @docentry";
			// One insert is run per source line. DocEntry is always the method's docEntry, so
			// every staged row is keyed by the pending document's ID.
			string creaSchemaRighe = @"INSERT INTO [4S_DARISCONTRARE_R]
                                       ([FromWhsCode],[whscode],[DocEntry],[LineNum],[ItemCode],[Qta], [INDTAG])
                                 VALUES
                                       (@FromWhsCode, @whscode, @DocEntry, @LineNum, @ItemCode, @Qta, @INDTAG) ";

            // Fills the descriptive columns of the staged rows after the copy. Every join is a
            // left join, so a row with no matching item, size or brand keeps NULL in those columns
            // instead of being dropped. The size description and code are matched on both the
            // item's size scheme and the staged IndTag.
            string cmdTextRigheUpdate = @"UPDATE [4S_DARISCONTRARE_R]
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
            if (addonType == AddOnType.BelvaTroTnL)
			{
				// This branch reads the shipment from the local document tables, on this database,
				// and ignores the header values. The document entry and object type are concatenated
				// into the SQL.
				cmdTextRighe = @"select ow.filler as FromWhsCode, r.whscode, r.docentry, r.LineNum, cast(r.ItemCode as int) as ItemCode, o.ItemName, cast(r.Quantity as int) as Qta, o1.CAMPACQU, r.U_INDTAG as IndTag 
                        from wtr1 r  with (nolock) 
                        JOIN OWTR ow  with (nolock) on ow.docentry = r.docentry 
                        JOIN OITM o  with (nolock) on o.ItemCode = r.ItemCode 
                        JOIN PELBEVO_OITM_S1 o1  with (nolock) on o1.ItemCode = r.ItemCode 
                        where r.docentry = " + docEntry + " and r.ObjType = " + 67 + " and r.whscode=@whscode";
				// From here on the lines query runs on the local database, so the reader and the
				// inserts work against the same database.
				db2 = this.database;
			}
			else
			{
				// Thirty union arms, one per size column Tg1..Tg30. Each arm emits a row only when
				// that size's quantity is above zero, with the column's index as IndTag. For
				// example, a movement row with Tg2 = 3 and Tg5 = 1 yields two lines, (Qta 3,
				// IndTag 2) and (Qta 1, IndTag 5), and both share LineNum = ID. Only positive-sign
				// movements with abTrasfNeg = 1 are taken, and a NULL parcel is compared as 0.
				cmdTextRighe = @" Select @cd_magDes as FromWhsCode, cd_magcap as whscode,  ID as LineNum, Id_Barcode as ItemCode,  Tg1 as Qta, 1 as IndTag
                            from VS_MagCapMovB1Collo  with (nolock) 
                            where cd_magcap = @cd_magcap and cd_tipdoc = @cd_tipdoc and numDoc = @numDoc and isnull(Collo,0) = @Collo and datadoc = @datadoc and segno = '+' and abTrasfNeg = 1 and Tg1 > 0
                            Union all
                            Select @cd_magDes as FromWhsCode, cd_magcap as whscode,  ID as LineNum, Id_Barcode as ItemCode,  Tg2 as Qta, 2 as IndTag
                            from VS_MagCapMovB1Collo  with (nolock) 
                            where cd_magcap = @cd_magcap and cd_tipdoc = @cd_tipdoc and numDoc = @numDoc and isnull(Collo,0) = @Collo and datadoc = @datadoc and segno = '+' and abTrasfNeg = 1 and Tg2 > 0
                            Union all
                            Select @cd_magDes as FromWhsCode, cd_magcap as whscode,  ID as LineNum, Id_Barcode as ItemCode,  Tg3 as Qta, 3 as IndTag
                            from VS_MagCapMovB1Collo  with (nolock) 
                            where cd_magcap = @cd_magcap and cd_tipdoc = @cd_tipdoc and numDoc = @numDoc and isnull(Collo,0) = @Collo and datadoc = @datadoc and segno = '+' and abTrasfNeg = 1 and Tg3 > 0
                            Union all
                            Select @cd_magDes as FromWhsCode, cd_magcap as whscode,  ID as LineNum, Id_Barcode as ItemCode,  Tg4 as Qta, 4 as IndTag 
                            from VS_MagCapMovB1Collo  with (nolock) 
                            where cd_magcap = @cd_magcap and cd_tipdoc = @cd_tipdoc and numDoc = @numDoc and isnull(Collo,0) = @Collo and datadoc = @datadoc and segno = '+' and abTrasfNeg = 1 and Tg4 > 0
                            Union all
                            Select @cd_magDes as FromWhsCode, cd_magcap as whscode,  ID as LineNum, Id_Barcode as ItemCode,  Tg5 as Qta, 5 as IndTag
                            from VS_MagCapMovB1Collo  with (nolock) 
                            where cd_magcap = @cd_magcap and cd_tipdoc = @cd_tipdoc and numDoc = @numDoc and isnull(Collo,0) = @Collo and datadoc = @datadoc and segno = '+' and abTrasfNeg = 1 and Tg5 > 0
                            Union all
                            Select @cd_magDes as FromWhsCode, cd_magcap as whscode,  ID as LineNum, Id_Barcode as ItemCode,  Tg6 as Qta, 6 as IndTag
                            from VS_MagCapMovB1Collo  with (nolock) 
                            where cd_magcap = @cd_magcap and cd_tipdoc = @cd_tipdoc and numDoc = @numDoc and isnull(Collo,0) = @Collo and datadoc = @datadoc and segno = '+' and abTrasfNeg = 1 and Tg6 > 0
                            Union all
                            Select @cd_magDes as FromWhsCode, cd_magcap as whscode,  ID as LineNum, Id_Barcode as ItemCode,  Tg7 as Qta, 7 as IndTag
                            from VS_MagCapMovB1Collo  with (nolock) 
                            where cd_magcap = @cd_magcap and cd_tipdoc = @cd_tipdoc and numDoc = @numDoc and isnull(Collo,0) = @Collo and datadoc = @datadoc and segno = '+' and abTrasfNeg = 1 and Tg7 > 0
                            Union all
                            Select @cd_magDes as FromWhsCode, cd_magcap as whscode,  ID as LineNum, Id_Barcode as ItemCode,  Tg8 as Qta, 8 as IndTag
                            from VS_MagCapMovB1Collo  with (nolock) 
                            where cd_magcap = @cd_magcap and cd_tipdoc = @cd_tipdoc and numDoc = @numDoc and isnull(Collo,0) = @Collo and datadoc = @datadoc and segno = '+' and abTrasfNeg = 1 and Tg8 > 0
                            Union all
                            Select @cd_magDes as FromWhsCode, cd_magcap as whscode,  ID as LineNum, Id_Barcode as ItemCode,  Tg9 as Qta, 9 as IndTag
                            from VS_MagCapMovB1Collo  with (nolock) 
                            where cd_magcap = @cd_magcap and cd_tipdoc = @cd_tipdoc and numDoc = @numDoc and isnull(Collo,0) = @Collo and datadoc = @datadoc and segno = '+' and abTrasfNeg = 1 and Tg9 > 0
                            Union all
                            Select @cd_magDes as FromWhsCode, cd_magcap as whscode,  ID as LineNum, Id_Barcode as ItemCode,  Tg10 as Qta, 10 as IndTag
                            from VS_MagCapMovB1Collo  with (nolock) 
                            where cd_magcap = @cd_magcap and cd_tipdoc = @cd_tipdoc and numDoc = @numDoc and isnull(Collo,0) = @Collo and datadoc = @datadoc and segno = '+' and abTrasfNeg = 1 and Tg10 > 0
                            Union all
                            Select @cd_magDes as FromWhsCode, cd_magcap as whscode,  ID as LineNum, Id_Barcode as ItemCode,  Tg11 as Qta, 11 as IndTag
                            from VS_MagCapMovB1Collo  with (nolock) 
                            where cd_magcap = @cd_magcap and cd_tipdoc = @cd_tipdoc and numDoc = @numDoc and isnull(Collo,0) = @Collo and datadoc = @datadoc and segno = '+' and abTrasfNeg = 1 and Tg11 > 0
                            Union all
                            Select @cd_magDes as FromWhsCode, cd_magcap as whscode,  ID as LineNum, Id_Barcode as ItemCode,  Tg12 as Qta, 12 as IndTag
                            from VS_MagCapMovB1Collo  with (nolock) 
                            where cd_magcap = @cd_magcap and cd_tipdoc = @cd_tipdoc and numDoc = @numDoc and isnull(Collo,0) = @Collo and datadoc = @datadoc and segno = '+' and abTrasfNeg = 1 and Tg12 > 0
                            Union all
                            Select @cd_magDes as FromWhsCode, cd_magcap as whscode,  ID as LineNum, Id_Barcode as ItemCode,  Tg13 as Qta, 13 as IndTag 
                            from VS_MagCapMovB1Collo  with (nolock) 
                            where cd_magcap = @cd_magcap and cd_tipdoc = @cd_tipdoc and numDoc = @numDoc and isnull(Collo,0) = @Collo and datadoc = @datadoc and segno = '+' and abTrasfNeg = 1 and Tg13 > 0
                            Union all
                            Select @cd_magDes as FromWhsCode, cd_magcap as whscode,  ID as LineNum, Id_Barcode as ItemCode,  Tg14 as Qta, 14 as IndTag
                            from VS_MagCapMovB1Collo  with (nolock) 
                            where cd_magcap = @cd_magcap and cd_tipdoc = @cd_tipdoc and numDoc = @numDoc and isnull(Collo,0) = @Collo and datadoc = @datadoc and segno = '+' and abTrasfNeg = 1 and Tg14 > 0
                            Union all
                            Select @cd_magDes as FromWhsCode, cd_magcap as whscode,  ID as LineNum, Id_Barcode as ItemCode,  Tg15 as Qta, 15 as IndTag
                            from VS_MagCapMovB1Collo  with (nolock) 
                            where cd_magcap = @cd_magcap and cd_tipdoc = @cd_tipdoc and numDoc = @numDoc and isnull(Collo,0) = @Collo and datadoc = @datadoc and segno = '+' and abTrasfNeg = 1 and Tg15 > 0
                            Union all
                            Select @cd_magDes as FromWhsCode, cd_magcap as whscode,  ID as LineNum, Id_Barcode as ItemCode,  Tg16 as Qta, 16 as IndTag
                            from VS_MagCapMovB1Collo  with (nolock) 
                            where cd_magcap = @cd_magcap and cd_tipdoc = @cd_tipdoc and numDoc = @numDoc and isnull(Collo,0) = @Collo and datadoc = @datadoc and segno = '+' and abTrasfNeg = 1 and Tg16 > 0
                            Union all
                            Select @cd_magDes as FromWhsCode, cd_magcap as whscode,  ID as LineNum, Id_Barcode as ItemCode,  Tg17 as Qta, 17 as IndTag
                            from VS_MagCapMovB1Collo  with (nolock) 
                            where cd_magcap = @cd_magcap and cd_tipdoc = @cd_tipdoc and numDoc = @numDoc and isnull(Collo,0) = @Collo and datadoc = @datadoc and segno = '+' and abTrasfNeg = 1 and Tg17 > 0
                            Union all
                            Select @cd_magDes as FromWhsCode, cd_magcap as whscode,  ID as LineNum, Id_Barcode as ItemCode,  Tg18 as Qta, 18 as IndTag
                            from VS_MagCapMovB1Collo  with (nolock) 
                            where cd_magcap = @cd_magcap and cd_tipdoc = @cd_tipdoc and numDoc = @numDoc and isnull(Collo,0) = @Collo and datadoc = @datadoc and segno = '+' and abTrasfNeg = 1 and Tg18 > 0
                            union all
                            Select @cd_magDes as FromWhsCode, cd_magcap as whscode,  ID as LineNum, Id_Barcode as ItemCode,  Tg19 as Qta, 19 as IndTag
                            from VS_MagCapMovB1Collo  with (nolock) 
                            where cd_magcap = @cd_magcap and cd_tipdoc = @cd_tipdoc and numDoc = @numDoc and isnull(Collo,0) = @Collo and datadoc = @datadoc and segno = '+' and abTrasfNeg = 1 and Tg19 > 0
                            Union all
                            Select @cd_magDes as FromWhsCode, cd_magcap as whscode,  ID as LineNum, Id_Barcode as ItemCode,  Tg20 as Qta, 20 as IndTag
                            from VS_MagCapMovB1Collo  with (nolock) 
                            where cd_magcap = @cd_magcap and cd_tipdoc = @cd_tipdoc and numDoc = @numDoc and isnull(Collo,0) = @Collo and datadoc = @datadoc and segno = '+' and abTrasfNeg = 1 and Tg20 > 0
                            Union all
                            Select @cd_magDes as FromWhsCode, cd_magcap as whscode,  ID as LineNum, Id_Barcode as ItemCode,  Tg21 as Qta, 21 as IndTag
                            from VS_MagCapMovB1Collo  with (nolock) 
                            where cd_magcap = @cd_magcap and cd_tipdoc = @cd_tipdoc and numDoc = @numDoc and isnull(Collo,0) = @Collo and datadoc = @datadoc and segno = '+' and abTrasfNeg = 1 and Tg21 > 0
                            Union all
                            Select @cd_magDes as FromWhsCode, cd_magcap as whscode,  ID as LineNum, Id_Barcode as ItemCode,  Tg22 as Qta, 22 as IndTag 
                            from VS_MagCapMovB1Collo  with (nolock) 
                            where cd_magcap = @cd_magcap and cd_tipdoc = @cd_tipdoc and numDoc = @numDoc and isnull(Collo,0) = @Collo and datadoc = @datadoc and segno = '+' and abTrasfNeg = 1 and Tg22 > 0
                            Union all
                            Select @cd_magDes as FromWhsCode, cd_magcap as whscode,  ID as LineNum, Id_Barcode as ItemCode,  Tg23 as Qta, 23 as IndTag
                            from VS_MagCapMovB1Collo  with (nolock) 
                            where cd_magcap = @cd_magcap and cd_tipdoc = @cd_tipdoc and numDoc = @numDoc and isnull(Collo,0) = @Collo and datadoc = @datadoc and segno = '+' and abTrasfNeg = 1 and Tg23 > 0
                            Union all
                            Select @cd_magDes as FromWhsCode, cd_magcap as whscode,  ID as LineNum, Id_Barcode as ItemCode,  Tg24 as Qta, 24 as IndTag
                            from VS_MagCapMovB1Collo with (nolock)  
                            where cd_magcap = @cd_magcap and cd_tipdoc = @cd_tipdoc and numDoc = @numDoc and isnull(Collo,0) = @Collo and datadoc = @datadoc and segno = '+' and abTrasfNeg = 1 and Tg24 > 0
                            Union all
                            Select @cd_magDes as FromWhsCode, cd_magcap as whscode,  ID as LineNum, Id_Barcode as ItemCode,  Tg25 as Qta, 25 as IndTag
                            from VS_MagCapMovB1Collo  with (nolock) 
                            where cd_magcap = @cd_magcap and cd_tipdoc = @cd_tipdoc and numDoc = @numDoc and isnull(Collo,0) = @Collo and datadoc = @datadoc and segno = '+' and abTrasfNeg = 1 and Tg25 > 0
                            Union all
                            Select @cd_magDes as FromWhsCode, cd_magcap as whscode,  ID as LineNum, Id_Barcode as ItemCode,  Tg26 as Qta, 26 as IndTag
                            from VS_MagCapMovB1Collo  with (nolock) 
                            where cd_magcap = @cd_magcap and cd_tipdoc = @cd_tipdoc and numDoc = @numDoc and isnull(Collo,0) = @Collo and datadoc = @datadoc and segno = '+' and abTrasfNeg = 1 and Tg26 > 0
                            Union all
                            Select @cd_magDes as FromWhsCode, cd_magcap as whscode,  ID as LineNum, Id_Barcode as ItemCode,  Tg27 as Qta, 27 as IndTag
                            from VS_MagCapMovB1Collo  with (nolock) 
                            where cd_magcap = @cd_magcap and cd_tipdoc = @cd_tipdoc and numDoc = @numDoc and isnull(Collo,0) = @Collo and datadoc = @datadoc and segno = '+' and abTrasfNeg = 1 and Tg27 > 0
                            Union all
                            Select @cd_magDes as FromWhsCode, cd_magcap as whscode,  ID as LineNum, Id_Barcode as ItemCode,  Tg28 as Qta, 28 as IndTag
                            from VS_MagCapMovB1Collo  with (nolock) 
                            where cd_magcap = @cd_magcap and cd_tipdoc = @cd_tipdoc and numDoc = @numDoc and isnull(Collo,0) = @Collo and datadoc = @datadoc and segno = '+' and abTrasfNeg = 1 and Tg28 > 0
                            Union all
                            Select @cd_magDes as FromWhsCode, cd_magcap as whscode,  ID as LineNum, Id_Barcode as ItemCode,  Tg29 as Qta, 29 as IndTag
                            from VS_MagCapMovB1Collo  with (nolock) 
                            where cd_magcap = @cd_magcap and cd_tipdoc = @cd_tipdoc and numDoc = @numDoc and isnull(Collo,0) = @Collo and datadoc = @datadoc and segno = '+' and abTrasfNeg = 1 and Tg29 > 0
                            Union all
                            Select @cd_magDes as FromWhsCode, cd_magcap as whscode,  ID as LineNum, Id_Barcode as ItemCode,  Tg30 as Qta, 30 as IndTag
                            from VS_MagCapMovB1Collo  with (nolock) 
                            where cd_magcap = @cd_magcap and cd_tipdoc = @cd_tipdoc and numDoc = @numDoc and isnull(Collo,0) = @Collo and datadoc = @datadoc and segno = '+' and abTrasfNeg = 1 and Tg30 > 0
                            ";
			}
			// Clearing earlier staged rows first means a repeated call for the same docEntry does
			// not accumulate duplicate lines.
			using (DbCommand dbcomd = this.database.GetSqlStringCommand("DELETE FROM [4S_DARISCONTRARE_R] where docentry = @docentry "))
			{
				this.database.AddInParameter(dbcomd, "docentry", DbType.Int32, docEntry);
				this.database.ExecuteNonQuery(dbcomd);
			}

			// The command's parameters are declared empty here and filled from the header row
			// below. All of them are added in both branches, even though each query uses only its
			// own set.
			using (DbCommand dbcomd = db2.GetSqlStringCommand(cmdTextRighe))
			{
				db2.AddInParameter(dbcomd, "cd_magcap", DbType.String);
				db2.AddInParameter(dbcomd, "cd_tipdoc", DbType.String);
				db2.AddInParameter(dbcomd, "numDoc", DbType.String);
				db2.AddInParameter(dbcomd, "Collo", DbType.Int32);
				db2.AddInParameter(dbcomd, "datadoc", DbType.DateTime);
				db2.AddInParameter(dbcomd, "cd_magDes", DbType.String);
				// whscode is the arrival warehouse found earlier. Only the local transfer query
				// filters on it.
				db2.AddInParameter(dbcomd, "whscode", DbType.String, myWharehouse.WhsCode);

				using (DbCommand dbcomdTesta = this.database.GetSqlStringCommand(cmdTextHeader))
				{
					this.database.AddInParameter(dbcomdTesta, "docentry", DbType.Int32, docEntry);
					using (DbCommand dbcomdSchema = this.database.GetSqlStringCommand(creaSchemaRighe))
					{
						this.database.AddInParameter(dbcomdSchema, "FromWhsCode", DbType.String);
						this.database.AddInParameter(dbcomdSchema, "whscode", DbType.String);
						this.database.AddInParameter(dbcomdSchema, "DocEntry", DbType.Int32);
						this.database.AddInParameter(dbcomdSchema, "LineNum", DbType.Int32);
						this.database.AddInParameter(dbcomdSchema, "ItemCode", DbType.Int32);
						this.database.AddInParameter(dbcomdSchema, "Qta", DbType.Int32);
						this.database.AddInParameter(dbcomdSchema, "INDTAG", DbType.Int32);

						// Only the first header row is used. If the header for docEntry is
						// missing, nothing is staged in either branch, yet the update and final
						// read still run and return an empty RIGHE table.
						using (IDataReader irTesta = this.database.ExecuteReader(dbcomdTesta))
						{
							if (irTesta.Read())
							{
								// The header values are bound once, so the single lines query
								// returns every size row of the matching movement.
								db2.SetParameterValue(dbcomd, "cd_magcap", DataUtils.ReadString(irTesta["cd_magcap"], true));
								db2.SetParameterValue(dbcomd, "cd_tipdoc", DataUtils.ReadString(irTesta["cd_tipdoc"], true));
								db2.SetParameterValue(dbcomd, "numDoc", DataUtils.ReadString(irTesta["numdoc"], true));
								db2.SetParameterValue(dbcomd, "Collo", DataUtils.ReadInt(irTesta["collo"]));
								db2.SetParameterValue(dbcomd, "datadoc", DataUtils.ReadDateTime(irTesta["datadoc"]));
								db2.SetParameterValue(dbcomd, "cd_magDes", DataUtils.ReadString(irTesta["cd_magDes"], true));

								// Each source line is copied into the staging table as soon as it
								// is read. The insert command is reused, and only its parameter
								// values change per row.
								using (IDataReader ir = db2.ExecuteReader(dbcomd))
								{
									while (ir.Read())
									{
										// In the external branch FromWhsCode is the header's
										// destination code for every row. In the local branch it
										// comes from the transfer header's filler column.
										this.database.SetParameterValue(dbcomdSchema, "FromWhsCode", DataUtils.ReadString(ir["FromWhsCode"], true));
										this.database.SetParameterValue(dbcomdSchema, "whscode", DataUtils.ReadString(ir["whscode"], true));
										// The source row's own document number is ignored here.
										// The external query does not return one at all.
										this.database.SetParameterValue(dbcomdSchema, "DocEntry", docEntry);
										this.database.SetParameterValue(dbcomdSchema, "LineNum", DataUtils.ReadInt(ir["LineNum"]));
										// Item codes are stored as integers. The external branch
										// supplies the barcode ID, and the local branch casts the
										// item code to int in SQL.
										this.database.SetParameterValue(dbcomdSchema, "ItemCode", DataUtils.ReadInt(ir["ItemCode"]));
										this.database.SetParameterValue(dbcomdSchema, "Qta", DataUtils.ReadInt(ir["Qta"]));
										this.database.SetParameterValue(dbcomdSchema, "INDTAG", DataUtils.ReadInt(ir["INDTAG"]));
										this.database.ExecuteNonQuery(dbcomdSchema);
									}
								}
							}
						}
					}
				}
			}

			//ora faccio update dei campi
			using (DbCommand dbcomdUpdate = this.database.GetSqlStringCommand(cmdTextRigheUpdate))
			{
				// Runs after all inserts, so every staged row of this document gets its attributes
				// in one statement.
				this.database.AddInParameter(dbcomdUpdate, "docentry", DbType.Int32, docEntry);
				this.database.ExecuteNonQuery(dbcomdUpdate);
			}

			//leggo il datatable dalla tabella appena aggiornata
			cmdTextRighe = @"select FromWhsCode, whscode, docentry, LineNum, ItemCode, ItemName, Qta, Misura, INDTAG, CODTAG,
                    REFERENZA, COLORE, VARIANTE, CAMPACQU, Flash, ClienteModello ,Articolo, VarianteArticolo, CartellaColore
                     ,VarianteCapo,Lavaggio,DropCapo,Statura,Collezione,Linea
                    FROM [4S_DARISCONTRARE_R]  with (nolock) Where DocEntry = @docentry Order by LineNum ";

			// Reading back from the table, rather than keeping the copied rows, returns the
			// enriched columns, sorted by LineNum. Rows that share a LineNum because they came
			// from different sizes of one movement stay adjacent.
			using (DbCommand dbcomd = this.database.GetSqlStringCommand(cmdTextRighe))
			{
				this.database.AddInParameter(dbcomd, "docentry", DbType.String, docEntry);
				using (IDataReader ir = this.database.ExecuteReader(dbcomd))
				{
					// Load derives the table's columns from the reader's result set.
					_dbEvase.Load(ir);
				}
			}
			return _dbEvase;
		}

		/// <summary>
		/// Settles one pending document. It marks it handled, posts a stock transfer when origin
		/// and arrival warehouses differ, archives the header and clears the pending rows. It then
		/// writes transfer orders for rows whose shipped and counted quantities differ. testata
		/// must have at least one row with ArrivoWhsCode and an Int32 Documento. righe must have
		/// Qta, QtaRiscontro and ItemCode. The return value is false only when the stock transfer
		/// step returns zero or less.
		/// </summary>
		public override bool WriteRiscontroCV(DataTable testata, DataTable righe, int SOAID, string azienda, AddOnType addonType)
		{
			bool returnValue = true;
			WareHouseExtBL loccspmag = BLManager.GetInstance().GetBusinessManager<WareHouseExtBL>();
			loccspmag.SetDatabase(this.database);
			// The origin warehouse is resolved from SOAID, and the arrival warehouse from the
			// header's ArrivoWhsCode. Comparing their WhsCode decides whether a stock transfer is
			// written.
			WarehouseExt myWharehouseOrigine = loccspmag.GetWarehouseExtFromSOAID(SOAID);
			WarehouseExt myWharehouseDestinazione = loccspmag.GetWarehouseExt(testata.Rows[0]["ArrivoWhsCode"].ToString());

			// Note is read only if the column exists. A DBNull value in an existing column reads
			// as an empty string.
			string note = testata.Columns.Contains("Note") ? testata.Rows[0]["Note"].ToString() : "";
			// Both stay -1 unless the transfer branch sets them. The same-warehouse branch
			// overwrites Striscia with docEntry.
			int TrasferimentoEntry = -1;
			int Striscia = -1;
			// A direct unboxing cast, so Documento must hold an Int32. Another numeric type or
			// DBNull throws InvalidCastException before anything is written.
			int docEntry = (int)testata.Rows[0]["Documento"];
			//segno il documento come trattato
			string cmdText = @"UPDATE [4S_DA_RISCONTRARE] SET TRATTATO = 'Y'
                              WHERE ID = " + docEntry;
			// The handled mark is written before the transfer and does not depend on its outcome.
			// A failed transfer leaves the document marked but still in the pending table.
			this.database.ExecuteNonQuery(CommandType.Text, cmdText);

			// These are passed unchanged into the stock transfer and the transfer orders.
			// codiciColoreUsati is only set as an out value of the transfer call.
			Dictionary<string, int> codiciColoreUsati = null;
			string seriePerMagCapZero = "";
			string serieConVEPMagCapZero = "";

			//creo il trasferimento
			if (myWharehouseOrigine.WhsCode != myWharehouseDestinazione.WhsCode)
			{
				// The transfer goes to the arrival warehouse, with the origin's associated
				// business partner and its consignment warehouse, the fixed object type 67 and the
				// pending document ID. It also returns the created transfer's entry in
				// TrasferimentoEntry.
				Striscia = WrtiteStockTransfer(myWharehouseDestinazione, myWharehouseOrigine.BpAssociato/*bp associato al magazzino accettazione*/, myWharehouseOrigine.MagContoVendita, testata, righe, azienda, out TrasferimentoEntry, addonType, out codiciColoreUsati, seriePerMagCapZero, serieConVEPMagCapZero, "67", docEntry);
				// Any value of zero or less counts as failure and skips the archive step and the
				// order writing.
				returnValue = Striscia > 0;
			}
			else
			{
				// No transfer is needed when both warehouses match. The pending ID stands in for
				// the strip number, and returnValue stays true.
				Striscia = docEntry;
			}

			if (returnValue)
			{
				// One batch copies the header into [4S_RISCONTRATI], then deletes it from the
				// pending table and deletes its staged lines. Because the copy selects from the
				// pending row, it must run before the first delete.
				cmdText = @"INSERT INTO [4S_RISCONTRATI]
                                 ([cd_magcap],[cd_tipdoc],[numdoc],[Collo],[datadoc],[cd_magDes])   
                                    Select [cd_magcap],[cd_tipdoc],[numdoc],[Collo],[datadoc],[cd_magDes]    
                                    FROM [4S_DA_RISCONTRARE] with (nolock) 
                                    WHERE ID = " + docEntry + @";
                                    DELETE from [4S_DA_RISCONTRARE] WHERE ID = " + docEntry + @";
                                    DELETE from [4S_DARISCONTRARE_R] WHERE DocEntry = " + docEntry;

				// The result is the affected-row count reported for the whole batch. With one
				// header and four staged lines it would be 1 + 1 + 4 = 6, and it is zero only when
				// none of the statements touched a row.
				int result = this.database.ExecuteNonQuery(CommandType.Text, cmdText);
				if (!(result > 0))
				{
					// On a zero count only a log is written: no orders are produced and the method
					// still returns true.
					Logger.Log("Il riscontro numero " + docEntry + " non è stato aggiornato correttamente");
					Logger.Log("E' probabile che l'operazione venga ripetuta duplicando i documenti");
				}
				else
				{
					WarehouseExt myWarehouseAssociato = myWharehouseDestinazione;
					//divido le righe
					DataRow[] righeRisconto = righe.Select("Qta > QtaRiscontro", "ItemCode");
					DataRow[] righeStornadoNegativo = righe.Select("Qta < QtaRiscontro", "ItemCode");
					//gestisco solo la quantità
					for (int i = 0; !(i > (int)righe.Rows.Count - 1); i++)
					{
						// Qta becomes the absolute difference. For example, Qta 10 with
						// QtaRiscontro 7 is in righeRisconto and becomes 3. Qta 4 with
						// QtaRiscontro 6 is in righeStornadoNegativo and becomes 2. Double.Parse
						// uses the current culture, and an empty or DBNull value throws
						// FormatException.
						righe.Rows[i]["Qta"] = Math.Abs(Double.Parse(righe.Rows[i]["QtaRiscontro"].ToString()) - Double.Parse(righe.Rows[i]["Qta"].ToString()));
					}
					//produco il documento di riscontro
					//vendo la merce al punto vendita
					if (righeRisconto.Length > 0)
					{
						// Rows where the original Qta exceeded the counted quantity go to an order
						// for the arrival warehouse's business partner. The order is written from
						// the origin's consignment warehouse, sorted by ItemCode.
						WriteOrdineTrasferimento(SAPbobsCOM.BoYesNoEnum.tNO, myWarehouseAssociato.BpAssociato, note, myWharehouseOrigine.MagContoVendita, righeRisconto, azienda,
						addonType, seriePerMagCapZero, serieConVEPMagCapZero, "67", docEntry, false);
					}
					//faccio lo storno negativo
					if (righeStornadoNegativo.Length > 0)
					{
						// Rows counted above the original Qta go the other way, under the origin's
						// business partner and toward the arrival warehouse code. Both calls pass
						// tNO and false with the same series values, object type 67 and docEntry.
						WriteOrdineTrasferimento(SAPbobsCOM.BoYesNoEnum.tNO, myWharehouseOrigine.BpAssociato, note, myWarehouseAssociato.WhsCode, righeStornadoNegativo, azienda,
						addonType, seriePerMagCapZero, serieConVEPMagCapZero, "67", docEntry, false);
					}
				}
			}
			// The results of the order writes are not checked, so true here means only that the
			// transfer step did not fail.
			return returnValue;
		}
	}
}
