/*
 * Records the outcome of a warehouse reconciliation for one integration document, whose ID comes
 * from the Documento column of the first header row and whose data sits in the 4S_DA_RISCONTRARE
 * staging tables. Two methods mark the document as handled and copy its key columns into
 * 4S_RISCONTRATI. They post a stock transfer when the origin warehouse resolved from SOAID differs
 * from the header's ArrivoWhsCode. They then either delete the staging rows and raise transfer
 * orders for the quantity differences, or remove the copied keys again. The third method writes
 * and registers movements through WriteOrdmineZo and RegistramineZo under a tick-based run key.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelvaTro.Common.Business;
using BelvaTro.BusinessObjects;
using System.Data;
using SAPbobsCOM;
using BelvaTro.Common.SAP;
using System.Xml.Serialization;

namespace BelvaTro.BusinessLayer._prileBex
{
    public partial class WharehouseBLmineZo: BelvaTro.BusinessLayer.Server.WarehousesBL
    {
        /// <summary>
        /// Consignment variant: both the stock transfer and the order for excess quantities use the
        /// origin's MagContoVendita. It returns true when the transfer succeeded, or when no
        /// transfer was needed because origin and destination are the same warehouse.
        /// </summary>
        public override bool WriteRiscontroCVWithObjType(DataTable testata, DataTable righe, int SOAID, string azienda, AddOnType addonType)
        {
            bool ret = true;
            WareHouseExtBL whExtBL = BLManager.GetInstance().GetBusinessManager<WareHouseExtBL>();
            // The manager is obtained from BLManager, so it is pointed at this instance's database
            // before the lookups.
            whExtBL.SetDatabase(this.database);
            WarehouseExt whExtOrigin = whExtBL.GetWarehouseExtFromSOAID(SOAID);
            WarehouseExt whExtDest = whExtBL.GetWarehouseExt(testata.Rows[0]["ArrivoWhsCode"].ToString());
            // A missing Note column and a DBNull value both give an empty note, because the as
            // cast yields null for DBNull.
            string noteTrasf = testata.Columns.Contains("Note") ? (testata.Rows[0]["Note"] as string ?? "") : "";
            int output = -1;
            int newEntry = -1;
            int docIntegration = (int)testata.Rows[0]["Documento"];
            // Marks the staging header as handled and copies its six key columns into
            // 4S_RISCONTRATI in one batch. The else branch further down deletes the matching
            // copied rows if the transfer fails.
            string query = "UPDATE [4S_DA_RISCONTRARE] SET TRATTATO = 'Y'\r\n" +
                            "                              WHERE ID = " + docIntegration.ToString() + "; \r\n" +
                            "                              INSERT INTO [4S_RISCONTRATI]\r\n" +
                            "                                 ([cd_magcap],[cd_tipdoc],[numdoc],[Collo],[datadoc],[cd_magDes])   \r\n" +
                            "                                    Select [cd_magcap],[cd_tipdoc],[numdoc],[Collo],[datadoc],[cd_magDes]    \r\n" +
                            "                                    FROM [4S_DA_RISCONTRARE] with (nolock) \r\n" +
                            "                                    WHERE ID = " + docIntegration.ToString();
            database.ExecuteNonQuery(CommandType.Text, query);
            Dictionary<string, int> dictColors = null;
            string DateParameter = "";
            string cd_ausiliario = "";
            // A transfer is posted only between different warehouses. When they match, ret keeps
            // its initial true, so the staging cleanup and the difference orders below still run.
            if (whExtOrigin.WhsCode != whExtDest.WhsCode)
            {
                output = WrtiteStockTransfer(whExtDest, whExtOrigin.BpAssociato, whExtOrigin.MagContoVendita,
                    testata, righe, azienda, out newEntry, addonType, out dictColors,
                    DateParameter, cd_ausiliario, "67", docIntegration);
                // Any non-positive result from WrtiteStockTransfer counts as failure, and &= keeps
                // ret false once it is false.
                ret &= output > 0;

            }
            else
            {
                output = docIntegration;
            }
            if (ret)
            {
                query = "  DELETE from [4S_DA_RISCONTRARE] WHERE ID = " + docIntegration.ToString() + ";\r\n" +
                        "                             DELETE from [4S_DARISCONTRARE_R] WHERE DocEntry = " + docIntegration.ToString();
                // Only the database staging rows are deleted here. The differences below are
                // computed from the caller's righe table.
                int rowAffected = database.ExecuteNonQuery(CommandType.Text, query);
                WarehouseExt whExtCV = whExtDest;
                // Both filters must run before the loop rewrites Qta, because afterwards Qta holds
                // the gap rather than the counted quantity. Rows with equal quantities fall in
                // neither array. The arrays reference rows of righe, so they carry the rewritten
                // Qta values into WriteOrdineTrasferimento.
                DataRow[] riscontro_Eccedenti = righe.Select("Qta > QtaRiscontro", "ItemCode");
                DataRow[] riscontro_Mancanti = righe.Select("Qta < QtaRiscontro", "ItemCode");
                for (int i = 0; i <= righe.Rows.Count - 1; i++)
                {
                    // Replaces each line's Qta with the absolute gap to QtaRiscontro. For example,
                    // Qta 10 with QtaRiscontro 7 gives 3 in an excess row, Qta 4 with QtaRiscontro
                    // 6 gives 2 in a missing row, and equal values give 0.
                    righe.Rows[i]["Qta"] = Math.Abs(double.Parse(righe.Rows[i]["QtaRiscontro"].ToString()) - double.Parse(righe.Rows[i]["Qta"].ToString()));
                }
                if (riscontro_Eccedenti.Length > 0)
                {
                    // Excess rows are ordered with the destination's BpAssociato and the origin's
                    // MagContoVendita. The missing rows below swap roles, using the origin's
                    // BpAssociato and the destination's WhsCode.
                    this.WriteOrdineTrasferimento(BoYesNoEnum.tNO, whExtCV.BpAssociato, noteTrasf, whExtOrigin.MagContoVendita,
                                    riscontro_Eccedenti, azienda, addonType, DateParameter, cd_ausiliario, "67", docIntegration, false);
                }
                if (riscontro_Mancanti.Length > 0)
                {
                    this.WriteOrdineTrasferimento(BoYesNoEnum.tNO, whExtOrigin.BpAssociato, noteTrasf, whExtCV.WhsCode,
                                    riscontro_Mancanti, azienda, addonType, DateParameter, cd_ausiliario, "67", docIntegration, false);
                }
            }
            else
            {
                //devo eliminare gli scarichi di magazzino se ci sono
                query = "DELETE FROM [4S_RISCONTRATI] \r\n" +
                       "                           Where exists (Select *                                    \r\n" +
                       "                                    FROM [4S_DA_RISCONTRARE] as a with (nolock) \r\n" +
                       "                                    WHERE ID = " + docIntegration.ToString() + " and [4S_RISCONTRATI].cd_magcap = a.cd_magcap and [4S_RISCONTRATI].cd_tipdoc = a.cd_tipdoc and [4S_RISCONTRATI].numdoc = a.numdoc and [4S_RISCONTRATI].Collo = a.Collo and [4S_RISCONTRATI].datadoc = a.datadoc and [4S_RISCONTRATI].cd_magDes = a.cd_magDes) ";
                // Removes every 4S_RISCONTRATI row whose six key columns equal those of the
                // staging row. The TRATTATO flag set earlier is left unchanged.
                database.ExecuteNonQuery(CommandType.Text, query);
            }
            return ret;
        }
        /// <summary>
        /// Returns 1 when movements were written and registered, and -1 when none were written or
        /// registration failed. In either case docNum is set to the staging document ID, and the
        /// destination warehouse comes from SOAID.
        /// </summary>
        public override int WriteRiscontroOrdWithObjType(DataTable testata, DataTable righe, int SOAID, out int docNum, string azienda, AddOnType addonType)
        {
            int output = -1;
            docNum = -1;
            WareHouseExtBL whExtBL = BLManager.GetInstance().GetBusinessManager<WareHouseExtBL>();
            whExtBL.SetDatabase(this.database);
            WarehouseExt whExtDest = whExtBL.GetWarehouseExtFromSOAID(SOAID);
            int docIntegration = (int)testata.Rows[0]["Documento"];
            string cdDoc = (string)testata.Rows[0]["ObjType"];
            // The current tick count serves as a run key passed to WriteOrdmineZo and
            // deleteMovRegistrati. It ties together the movements written in this call.
            long newSlpCode = DateTime.Now.Ticks;
            List<int> entries = WriteOrdmineZo(testata, righe, whExtDest.WhsCode, newSlpCode, cdDoc);
            // With no entries, output stays -1 and the staging rows are kept.
            if (entries.Count > 0)
            {
                if (RegistramineZo(entries, cdDoc))
                {
                    output = 1;
                    string query = " DELETE from [4S_DA_RISCONTRARE] WHERE ID = " + docIntegration.ToString() + ";\r\n" +
                                   "                                       DELETE from [4S_DARISCONTRARE_R] WHERE DocEntry = " + docIntegration.ToString();
                    // The staging header and lines are deleted only after registration succeeds.
                    database.ExecuteNonQuery(CommandType.Text, query);
                }
                else
                {
                    output = -1;
                }
            }
            // Called on every path with the same run key, whether or not anything was written or
            // registered.
            deleteMovRegistrati(newSlpCode);
            docNum = docIntegration;
            return output;
        }
        /// <summary>
        /// Same flow as WriteRiscontroCVWithObjType, except that the origin's WhsCode replaces
        /// MagContoVendita. Here ret starts false and only a transfer can set it. So when origin
        /// and destination are the same warehouse, the method returns false and takes the else
        /// branch that deletes the copied keys.
        /// </summary>
        public override bool WriteRiscontroWithObjType(DataTable testata, DataTable righe, int SOAID, string azienda, AddOnType addonType)
        {
            bool ret = false;
            WareHouseExtBL whExtBL = BLManager.GetInstance().GetBusinessManager<WareHouseExtBL>();
            whExtBL.SetDatabase(this.database);
            WarehouseExt whExtOrigin = whExtBL.GetWarehouseExtFromSOAID(SOAID);
            WarehouseExt whExtDest = whExtBL.GetWarehouseExt(testata.Rows[0]["ArrivoWhsCode"].ToString());
            string noteTrasf = testata.Columns.Contains("Note") ? (testata.Rows[0]["Note"] as string ?? "") : "";
            int output = -1;
            int newEntry = -1;
            int docIntegration = (int)testata.Rows[0]["Documento"];
            string query = "UPDATE [4S_DA_RISCONTRARE] SET TRATTATO = 'Y'\r\n" +
                            "                              WHERE ID = " + docIntegration.ToString() + "; \r\n" +
                            "                              INSERT INTO [4S_RISCONTRATI]\r\n" +
                            "                                 ([cd_magcap],[cd_tipdoc],[numdoc],[Collo],[datadoc],[cd_magDes])   \r\n" +
                            "                                    Select [cd_magcap],[cd_tipdoc],[numdoc],[Collo],[datadoc],[cd_magDes]    \r\n" +
                            "                                    FROM [4S_DA_RISCONTRARE] with (nolock) \r\n" +
                            "                                    WHERE ID = " + docIntegration.ToString();
            database.ExecuteNonQuery(CommandType.Text, query);
            Dictionary<string, int> dictColors = null;
            string DateParameter = "";
            string cd_ausiliario = "";
             if (whExtOrigin.WhsCode != whExtDest.WhsCode)
            {
                output = WrtiteStockTransfer(  whExtDest, whExtOrigin.BpAssociato, whExtOrigin.WhsCode,
                    testata, righe, azienda, out newEntry, addonType, out dictColors,
                    DateParameter, cd_ausiliario, "67", docIntegration);
                // Plain assignment: a positive transfer result is the only way ret becomes true in
                // this method.
                ret = output > 0;

            }
            else
            {
                output = docIntegration;
            }
            if (ret)
            {
                query = " DELETE from [4S_DA_RISCONTRARE] WHERE ID = " + docIntegration.ToString() + ";\r\n" +
                        "                            DELETE from [4S_DARISCONTRARE_R] WHERE DocEntry = " + docIntegration.ToString();
                int rowAffected = database.ExecuteNonQuery(CommandType.Text, query);
                WarehouseExt whExtCV = whExtDest;
                // As in the consignment variant, these filters must run before Qta is overwritten
                // by the loop below.
                DataRow[] riscontro_Eccedenti = righe.Select("Qta > QtaRiscontro", "ItemCode");
                DataRow[] riscontro_Mancanti = righe.Select("Qta < QtaRiscontro", "ItemCode");
                for (int i = 0; i <= righe.Rows.Count - 1; i++)
                {
                    righe.Rows[i]["Qta"] = Math.Abs(double.Parse(righe.Rows[i]["QtaRiscontro"].ToString()) - double.Parse(righe.Rows[i]["Qta"].ToString()));
                }
                if (riscontro_Eccedenti.Length > 0)
                {
                    // Excess rows use the destination's BpAssociato and the origin's WhsCode.
                    // Missing rows use the origin's BpAssociato and the destination's WhsCode.
                    this.WriteOrdineTrasferimento(BoYesNoEnum.tNO, whExtCV.BpAssociato, noteTrasf, whExtOrigin.WhsCode,
                                    riscontro_Eccedenti, azienda, addonType, DateParameter, cd_ausiliario, "67", docIntegration, false);
                }
                if (riscontro_Mancanti.Length > 0)
                {
                    this.WriteOrdineTrasferimento(BoYesNoEnum.tNO, whExtOrigin.BpAssociato, noteTrasf, whExtCV.WhsCode,
                                    riscontro_Mancanti, azienda, addonType, DateParameter, cd_ausiliario, "67", docIntegration, false);
                }
            }
            else
            {
                //devo eliminare gli scarichi di magazzino se ci sono
                query =  "DELETE FROM [4S_RISCONTRATI] \r\n"+
                        "                           Where exists (Select *                                    \r\n" +
                        "                                    FROM [4S_DA_RISCONTRARE] as a with (nolock) \r\n" +
                        "                                    WHERE ID = " + docIntegration.ToString() + " and [4S_RISCONTRATI].cd_magcap = a.cd_magcap and [4S_RISCONTRATI].cd_tipdoc = a.cd_tipdoc and [4S_RISCONTRATI].numdoc = a.numdoc and [4S_RISCONTRATI].Collo = a.Collo and [4S_RISCONTRATI].datadoc = a.datadoc and [4S_RISCONTRATI].cd_magDes = a.cd_magDes) ";
                // Deletes the 4S_RISCONTRATI rows matching the staging row's keys. This also
                // happens for same-warehouse documents, since ret stays false for them.
                database.ExecuteNonQuery(CommandType.Text, query);
            }
            return ret;
        }
    }
}
