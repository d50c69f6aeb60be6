/*
 * Wraps the SAP Business One DI API company object and UI API application with static helpers for
 * code lookups, schema setup, form handling, connection strings and currency conversion. Schema
 * helpers follow one pattern: they first test existence through GetField, KeyExist, GetByKey or a
 * query on SQL Server catalog views, then create or update through a metadata object or by running
 * a caller-supplied script. Most query helpers take their own Recordset from the company and free
 * it with Marshal.ReleaseComObject followed by GC.Collect. Many failures are caught and logged
 * through the shared static logger, and the method then returns false, -1 or an empty string.
 * WaitPleaseMessage builds on FormExist and LoadFromManifestXML, and the non-droppable path of
 * TableExist hands its recordset to checkTable.
 */
using System;
using System.Reflection;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Xml;
using SAPbobsCOM;
using SAPbouiCOM;
using Microsoft.Practices.EnterpriseLibrary.Data;
using Application = SAPbouiCOM.Application;
using Company = SAPbobsCOM.Company;
using DataTable = SAPbouiCOM.DataTable;
using BoYesNoEnum = SAPbobsCOM.BoYesNoEnum;

namespace BelvaTro.Common.SAP
{
    /// <summary>
    /// All members are static and the only shared field is logger, so calls do not affect one
    /// another through this class.
    /// </summary>
    public class Utils
    {
        /// <summary>
        /// Carries the first two columns of the first row picked in a choose-from-list dialog;
        /// getChooseValue stores strings in these object-typed fields, "" when nothing was
        /// selected.
        /// </summary>
        public class ChooseValue
        {

            public object Codice;
            public object Descrizione;
        }

        /// <summary>
        /// Used by every method here that logs, except GetField, which reports through
        /// Logging.Logger instead.
        /// </summary>
        public static ErrorManager logger;

        // Inizializzazione logger
        static Utils()
        {
            // The static constructor runs before the first use of any member, so logger is already
            // assigned when any of these methods first runs.
            logger = new ErrorManager();
        }

        /// <summary>
        /// Doubles every single quote so the value can sit inside a '...' SQL literal: it's becomes
        /// it''s. A null input stays null, and string concatenation then inserts nothing.
        /// </summary>
        private static string EscapeSql(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Translates a document series code into an object-type string by a fixed table; several
        /// codes share a result, for example "FT", "TF" and "FP" all give "13", while "DT" and any
        /// unknown code give "". The comparison is case-sensitive.
        /// </summary>
        public static string GetObjTypeFromSeriesType(string SeriesType)
        {
            string retval = "";

            switch (SeriesType)
            {
                case "FT": retval = "13"; break;
                case "NC": retval = "14"; break;
                case "TF": retval = "13"; break;
                case "VTF": retval = "14"; break;
                case "DT": retval = ""; break;
                case "FP": retval = "13"; break;
                case "CC": retval = "15"; break;
                case "RC": retval = "16"; break;
                case "OC": retval = "17"; break;
                case "FF": retval = "18"; break;
                case "NF": retval = "19"; break;
                case "EMF": retval = "20"; break;
                case "RF": retval = "21"; break;
                case "OA": retval = "22"; break;
                case "OFC": retval = "23"; break;
                case "PE": retval = "24"; break;
                case "PN": retval = "30"; break;
                case "PU": retval = "46"; break;
                case "EM": retval = "59"; break;
                case "UM": retval = "60"; break;
                case "TS": retval = "67"; break;
                default: retval = ""; break;
            }
            return retval;
        }

        /// <summary>
        /// Maps a UI form type number to a three-letter table suffix; more than one form type can
        /// share a suffix (133, 60090 and 60091 all give "INV"; 65308 and 65300 both give "DPI").
        /// Unlisted types return "".
        /// </summary>
        public static string GetDBFromFormType(int FormType)
        {
            string retval = "";

            switch (FormType)
            {
                case 133: retval = "INV"; break;
                case 139: retval = "RDR"; break;
                case 140: retval = "DLN"; break;
                case 141: retval = "PCH"; break;
                case 142: retval = "POR"; break;
                case 143: retval = "PDN"; break;
                case 149: retval = "QUT"; break;
                case 60090: retval = "INV"; break;
                case 60091: retval = "INV"; break;
                case 179: retval = "RIN"; break;
                case 180: retval = "RDN"; break;
                case 182: retval = "RPD"; break;
                case 181: retval = "RPC"; break;
                case 721: retval = "IGN"; break;
                case 720: retval = "IGE"; break;
                case 940: retval = "WTR"; break;
                case 426: retval = "VPM"; break;
                case 170: retval = "RCT"; break;
                case 65308: retval = "DPI"; break;
                case 65309: retval = "DPO"; break;
                case 65300: retval = "DPI"; break;
                case 65301: retval = "DPO"; break;
                default: retval = ""; break;
            }

            return retval;
        }

        /// <summary>
        /// Same suffixes keyed by object type, so a series code can be chained through both maps:
        /// "FT" gives "13", int.Parse makes 13, and this returns "INV". The suffixes "VPM" and
        /// "RCT" from GetDBFromFormType have no object type here, and unknown values return "".
        /// </summary>
        public static string GetDBFromObjType(int ObjType)
        {
            string retval = "";
            switch (ObjType)
            {
                case 13: retval = "INV"; break;
                case 17: retval = "RDR"; break;
                case 15: retval = "DLN"; break;
                case 18: retval = "PCH"; break;
                case 22: retval = "POR"; break;
                case 20: retval = "PDN"; break;
                case 23: retval = "QUT"; break;
                case 14: retval = "RIN"; break;
                case 16: retval = "RDN"; break;
                case 21: retval = "RPD"; break;
                case 19: retval = "RPC"; break;
                case 59: retval = "IGN"; break;
                case 60: retval = "IGE"; break;
                case 67: retval = "WTR"; break;
                case 203: retval = "DPI"; break;
                case 204: retval = "DPO"; break;
                default: retval = ""; break;
            }
            return retval;
        }

        /// <summary>
        /// Takes the application by ref but only reads from it; returns the UID of the first
        /// submenu under menu "51200" whose caption starts with TableName + " - ", or "" when none
        /// does.
        /// </summary>
        public static string GetMenuUID(ref Application SBO_Application, string TableName)
        {
            string retval = "";
            MenuItem RootMenuItem = null;
            RootMenuItem = SBO_Application.Menus.Item("51200");
            // Scans every submenu under menu "51200". The match needs the text to begin with the
            // table name followed by " - ".
            for (int i = 0; i < RootMenuItem.SubMenus.Count; i++)
            {
                // The " - " suffix keeps "ABC" from matching a caption such as "ABCD - Orders";
                // StartsWith here is case-sensitive.
                if (RootMenuItem.SubMenus.Item(i).String.StartsWith(TableName + " - "))
                {
                    retval = RootMenuItem.SubMenus.Item(i).UID;
                    break;
                }
            }

            return retval;
        }

        /// <summary>
        /// pVal must be a choose-from-list event, because the cast to IChooseFromListEvent throws
        /// InvalidCastException for any other event. Only row 0 of the selection is read, so when
        /// several rows are picked the rest are ignored.
        /// </summary>
        public static ChooseValue getChooseValue(SAPbouiCOM.Form oForm, ref ItemEvent pVal)
        {
            IChooseFromListEvent oCFLEvento = (IChooseFromListEvent)pVal;
            string sCFL_ID = oCFLEvento.ChooseFromListUID;

            DataTable oDataTable = oCFLEvento.SelectedObjects;
            string val1 = "";
            string val2 = "";

            if (oDataTable != null)
            {
                // Column 0 becomes Codice and column 1 becomes Descrizione, each converted with
                // ToString.
                val1 = oDataTable.GetValue(0, 0).ToString();
                val2 = oDataTable.GetValue(1, 0).ToString();
            }

            ChooseValue return_value = new ChooseValue();
            return_value.Codice = val1;
            return_value.Descrizione = val2;

            return return_value;
        }

        /// <summary>
        /// Rewrites the text so ',' is the decimal mark and no thousands mark remains, then parses
        /// it with the current culture, so that culture must read ',' as the decimal mark. The
        /// company's separator is fetched from the DI API on every call, and a null input throws
        /// NullReferenceException.
        /// </summary>
        public static decimal GetDecimalFromString(string input, Company compa)
        {
            decimal ret;
            string sep = ((IAdminInfo)compa.GetCompanyService().GetAdminInfo()).DecimalSeparator;
            if (sep == ".")
            {
                // With a '.' company separator: "1,234.5" drops the comma to give "1234.5" and
                // then becomes "1234,5".
                ret = decimal.Parse(input.ToString().Replace(",", "").Replace(".", ","));
            }
            else
            {
                // Otherwise every '.' is removed first, so the second Replace finds nothing:
                // "1.234,5" becomes "1234,5" and is parsed as is.
                ret = decimal.Parse(input.ToString().Replace(".", "").Replace(".", ","));
            }

            return ret;
        }

        /// <summary>
        /// Applies the same steps as GetDecimalFromString and carries the same culture requirement,
        /// returning a double.
        /// </summary>
        public static double GetDoubleFromString(string input, Company compa)
        {
            double ret;
            string sep = ((IAdminInfo)compa.GetCompanyService().GetAdminInfo()).DecimalSeparator;
            if (sep == ".")
            {
                ret = double.Parse(input.ToString().Replace(",", "").Replace(".", ","));
            }
            else
            {
                ret = double.Parse(input.ToString().Replace(".", "").Replace(".", ","));
            }

            return ret;
        }

        /// <summary>
        /// Passes isSAP_Table false and isDroppable false, so an existing table with a non-blank
        /// Script goes through the temp-copy comparison in checkTable instead of being dropped.
        /// </summary>
        public static bool TableExist(string NomeTabella, string Script, Company compa)
        {
            return TableExist(NomeTabella, Script, compa, false, false);
        }

        /// <summary>
        /// Returns the FieldID that CUFD stores for tblName and alias fldName, or -1 when there is
        /// no row or when any exception occurs, including a failed cast of the value. The
        /// AddUserField methods treat any result above -1, FieldID 0 included, as an existing
        /// field. compa is taken by ref but only read.
        /// </summary>
        public static int GetField(string tblName, string fldName, ref Company compa)
        {

            Recordset oRecordset =
                (Recordset)compa.GetBusinessObject(BoObjectTypes.BoRecordset);

            int retval = -1;

            try
            {
                oRecordset.DoQuery("SELECT FieldID FROM CUFD WHERE TABLEID = '" + EscapeSql(tblName) + "' AND AliasID = '" + EscapeSql(fldName) + "'");

                if (!(oRecordset.EoF))
                {
                    retval = (int)oRecordset.Fields.Item("FieldID").Value;

                }
                else 
                {
                    retval = -1;
                }
            }
            catch (Exception ex)
            {
                retval = -1;
                BelvaTro.Common.Logging.Logger.Error(ex);
            }

            // Releasing the wrapper frees the COM recordset now instead of at a later finalizer
            // run, and GC.Collect then clears other unreferenced wrappers. This comes after the
            // catch, so it runs on success and on a caught failure alike.
            if (Marshal.IsComObject(oRecordset)) Marshal.ReleaseComObject(oRecordset);
            oRecordset = null;
            GC.Collect();

            return retval;
        }

        /// <summary>
        /// Reads the add-on type stored for this company database in a table of the shared common
        /// database and returns true only when the first row's value is 2. No row, or a null
        /// company, gives false. A value that short.Parse cannot read throws to the caller, since
        /// nothing here is wrapped in try.
        /// </summary>
        public static bool IsRetailOneAddon(ref Company compa)
        {
            bool retval = false;

            // The query text is built before the null check; with a null company, compa?.CompanyDB
            // yields null and the text is built but never run.
            string myQuery = "Select isnull(SuitAddOnType, 0) as AddOnType from [BELVATRO_COMMON].[dbo].[PELBEVO_SYNC_AZIENDA] WHERE Azienda = '" + EscapeSql(compa?.CompanyDB) + "'";
            if (compa != null)
            {
                Recordset mRecordset =
                    (Recordset)compa.GetBusinessObject(BoObjectTypes.BoRecordset);

                mRecordset.DoQuery(myQuery);
                // The while with an immediate break reads only the first row and acts as an if on
                // EoF; the same shape recurs in the other existence checks below.
                while (!mRecordset.EoF)
                {
                    retval = short.Parse(mRecordset.Fields.Item("AddOnType").Value.ToString()) == 2 ? true : false;
                    break;
                }
                mRecordset.Dispose();
            }

            return retval;
        }

        /// <summary>
        /// Creates a user field only when GetField reports none yet, so a second call with the same
        /// names leaves the existing field untouched even if its type, size or default differ. The
        /// metadata object is taken from the company in both cases and released at the end.
        /// </summary>
        public static void AddUserField(string tblName, string fldName, string descr, BoFieldTypes type, int size, string defaultValue, BoFldSubTypes subtype, ref Company compa, string LinkedTable)
        {
            int iErrCode;
            string sErrMsg;
            UserFieldsMD oUserFieldsMD;
            bool exist = false;

            int t = GetField(tblName, fldName, ref compa);
            if (t > -1)
            {
                exist = true;
            }

            oUserFieldsMD = (UserFieldsMD)compa.GetBusinessObject(BoObjectTypes.oUserFields);
            if (!exist)
            {
                // Set the table and field name
                oUserFieldsMD.TableName = tblName;
                oUserFieldsMD.Name = fldName;
                oUserFieldsMD.Description = descr;
                oUserFieldsMD.Type = type;
                oUserFieldsMD.EditSize = size;
                // Only the six listed subtypes are copied; st_Rate, like any unlisted value,
                // leaves SubType at whatever the new metadata object starts with.
                switch (subtype)
                {
                    case BoFldSubTypes.st_Price:
                        oUserFieldsMD.SubType = BoFldSubTypes.st_Price;
                        break;
                    case BoFldSubTypes.st_Sum:
                        oUserFieldsMD.SubType = BoFldSubTypes.st_Sum;
                        break;
                    case BoFldSubTypes.st_Time:
                        oUserFieldsMD.SubType = BoFldSubTypes.st_Time;
                        break;
                    case BoFldSubTypes.st_Percentage:
                        oUserFieldsMD.SubType = BoFldSubTypes.st_Percentage;
                        break;
                    case BoFldSubTypes.st_Measurement:
                        oUserFieldsMD.SubType = BoFldSubTypes.st_Measurement;
                        break;
                    case BoFldSubTypes.st_Quantity:
                        oUserFieldsMD.SubType = BoFldSubTypes.st_Quantity;
                        break;
                    case BoFldSubTypes.st_Rate:
                        break;
                }
                // "" means no default; a null defaultValue is not equal to "" and gets assigned.
                if (defaultValue != "")
                {
                    oUserFieldsMD.DefaultValue = defaultValue;
                }

                if (LinkedTable != "")
                {
                    oUserFieldsMD.LinkedTable = LinkedTable;
                }


                long lRetCode = 0;

                try
                {
                    // An exception from Add is logged here and leaves lRetCode at 0, so the
                    // GetLastError branch below is skipped for it; only a non-zero return code is
                    // reported with the DI error code and message.
                    lRetCode = oUserFieldsMD.Add();
                }
                catch (Exception ex)
                {
                    logger.WriteException(ex, TraceEventType.Error, "User Field");
                }
                if (lRetCode != 0)
                {
                    compa.GetLastError(out iErrCode, out sErrMsg);
                    logger.WriteEntry("Errore in creazione Campo Utente " + fldName + ": " + iErrCode.ToString() + " - " + sErrMsg, TraceEventType.Error);
                }
            }
            // Runs whether or not the field existed, because the metadata object was obtained
            // before the existence test.
            if (Marshal.IsComObject(oUserFieldsMD)) Marshal.ReleaseComObject(oUserFieldsMD);
            oUserFieldsMD = null;
            System.GC.Collect();
        }

        /// <summary>
        /// Variant of AddUserField without subtype or default value; existence checking, error
        /// handling and release follow the same steps.
        /// </summary>
        public static void AddUserField_TB(string tblName, string fldName, string descr, BoFieldTypes type, int size, string LinkedTable, ref Company compa)
        {
            int iErrCode;
            string sErrMsg;
            UserFieldsMD oUserFieldsMD;
            bool exist = false;

            int t = GetField(tblName, fldName, ref compa);
            if (t > -1)
            {
                exist = true;
            }

            oUserFieldsMD = (UserFieldsMD)compa.GetBusinessObject(BoObjectTypes.oUserFields);
            if (!exist)
            {
                // Set the table and field name
                oUserFieldsMD.TableName = tblName;
                oUserFieldsMD.Name = fldName;
                oUserFieldsMD.Description = descr;
                oUserFieldsMD.Type = type;
                oUserFieldsMD.EditSize = size;
                // Unlike AddUserField, an empty LinkedTable is written to the field instead of
                // being skipped.
                oUserFieldsMD.LinkedTable = LinkedTable;

                long lRetCode = 0;

                try
                {
                    lRetCode = oUserFieldsMD.Add();
                }
                catch (Exception ex)
                {
                    logger.WriteException(ex, TraceEventType.Error, "User Field");
                }
                if (lRetCode != 0)
                {
                    compa.GetLastError(out iErrCode, out sErrMsg);
                    logger.WriteEntry("Errore in creazione Campo Utente " + fldName + ": " + iErrCode.ToString() + " - " + sErrMsg, TraceEventType.Error);
                }
            }
            if (Marshal.IsComObject(oUserFieldsMD)) Marshal.ReleaseComObject(oUserFieldsMD);
            oUserFieldsMD = null;
            System.GC.Collect();
        }

        /// <summary>
        /// Creates a user key only when KeyExist finds no OUKD row. The existence check receives
        /// "@" + tblName while the metadata object gets the bare tblName, so callers pass the table
        /// name without the "@".
        /// </summary>
        public static void AddUserKeys(string tblName, string keyName, string columnsAlias, bool isUnique, ref Company compa)
        {
            int iErrCode;
            string sErrMsg;
            UserKeysMD oUserKeysMD;
            bool exist = false;

            if (KeyExist("@" + tblName, keyName, ref compa))
            {
                exist = true;
            }

            if (!exist)
            {
                oUserKeysMD = (UserKeysMD)compa.GetBusinessObject(BoObjectTypes.oUserKeys);
                // Set the table and field name
                oUserKeysMD.TableName = tblName;
                oUserKeysMD.KeyName = keyName;
                // columnsAlias is a ';'-separated list: "Code;U_Data" gives two key elements, and
                // an empty string still yields one element with an empty alias.
                string[] cols = columnsAlias.Split(';');
                for (int i = 0; i <= cols.Length - 1; i++)
                {
                    if (i == 0)
                    {
                        oUserKeysMD.Elements.SetCurrentLine(0);
                    }
                    else
                    {
                        oUserKeysMD.Elements.Add();
                    }
                    oUserKeysMD.Elements.ColumnAlias = cols[i];
                }

                if (isUnique)
                {
                    oUserKeysMD.Unique = BoYesNoEnum.tYES;
                }
                else
                {
                    oUserKeysMD.Unique = BoYesNoEnum.tNO;
                }

                long lRetCode = 0;

                try
                {
                    lRetCode = oUserKeysMD.Add();
                }
                catch (Exception ex)
                {
                    logger.WriteException(ex, TraceEventType.Error, "User Keys");
                }
                if (lRetCode != 0)
                {
                    compa.GetLastError(out iErrCode, out sErrMsg);
                    logger.WriteEntry("Errore in creazione Chiave Utente " + tblName + " - " + keyName + " : " + iErrCode.ToString() + " - " + sErrMsg, TraceEventType.Error);
                }
                // The release sits inside the !exist block because the metadata object is only
                // created there.
                if (Marshal.IsComObject(oUserKeysMD)) Marshal.ReleaseComObject(oUserKeysMD);
                oUserKeysMD = null;
                System.GC.Collect();
            }
        }

        /// <summary>
        /// Creates a field with a fixed list of allowed values, or, when GetField finds the field,
        /// merges new values into its list and calls Update. ValidValues is encoded as
        /// key;description pairs joined by '-': "A;Alpha-B;Beta" yields (A, Alpha) and (B, Beta). A
        /// pair without ';' makes keyValue[1] throw IndexOutOfRangeException, and a '-' inside a
        /// description splits that pair in two.
        /// </summary>
        public static void AddUserField_VV(string tblName, string fldName, string descr, BoFieldTypes type, int size, string defaultValue, string ValidValues, ref Company compa)
        {
            int iErrCode;
            string sErrMsg;
            bool exist = false;
            UserFieldsMD oUserFieldsMD;

            int t = GetField(tblName, fldName, ref compa);
            if (t > -1)
            {
                exist = true;
            }

            oUserFieldsMD = (UserFieldsMD)compa.GetBusinessObject(BoObjectTypes.oUserFields);
            if (!exist)
            {
                // Set the table and field name
                oUserFieldsMD.TableName = tblName;
                oUserFieldsMD.Name = fldName;
                oUserFieldsMD.Description = descr;
                oUserFieldsMD.Type = type;
                oUserFieldsMD.EditSize = size;
                string[] values = ValidValues.Split('-');
                for (int i = 0; i <= values.Length - 1; i++)
                {
                    string[] keyValue = values[i].Split(';');
                    if (i == 0)
                    {
                        oUserFieldsMD.ValidValues.SetCurrentLine(0);
                    }
                    else
                    {
                        oUserFieldsMD.ValidValues.Add();
                    }
                    oUserFieldsMD.ValidValues.Value = keyValue[0];
                    oUserFieldsMD.ValidValues.Description = keyValue[1];
                }

                if (defaultValue != "")
                {
                    oUserFieldsMD.DefaultValue = defaultValue;
                }

                long lRetCode = 0;

                try
                {
                    lRetCode = oUserFieldsMD.Add();
                }
                catch (Exception ex)
                {
                    logger.WriteException(ex, TraceEventType.Error, "User Field");
                }
                if (lRetCode != 0)
                {
                    compa.GetLastError(out iErrCode, out sErrMsg);
                    logger.WriteEntry("Errore in creazione Campo Utente " + fldName + ": " + iErrCode.ToString() + " - " + sErrMsg, TraceEventType.Error);
                }
            }
            else
            {
                string[] values = ValidValues.Split('-');

                // t is the FieldID returned by GetField; together with the table name it selects
                // the existing field to edit.
                oUserFieldsMD.GetByKey(tblName, t);
                bool osx = false;

                for (int i = 0; i <= values.Length - 1; i++)
                {
                    string[] keyValue = values[i].Split(';');

                    // Scans the field's current values for an exact, case-sensitive match on the
                    // key; SetCurrentLine positions the collection before Value is read.
                    for (int x = 0; x < oUserFieldsMD.ValidValues.Count; x++)
                    {
                        oUserFieldsMD.ValidValues.SetCurrentLine(x);

                        if (keyValue[0] == oUserFieldsMD.ValidValues.Value)
                        {
                            osx = true;
                            break;
                        }
                    }

                    // Only keys not found are appended; a key already present keeps its old
                    // description even when the input gives a new one.
                    if (!osx)
                    {
                        oUserFieldsMD.ValidValues.Add();
                        oUserFieldsMD.ValidValues.Value = keyValue[0];
                        oUserFieldsMD.ValidValues.Description = keyValue[1];
                    }

                    // osx is reset for each input pair so one match does not suppress the
                    // additions that follow.
                    osx = false;
                }

                // A non-empty default is written on every call, so the default passed last
                // replaces the stored one.
                if (defaultValue != "")
                {
                    oUserFieldsMD.DefaultValue = defaultValue;
                }

                long lRetCode = 0;

                try
                {
                    lRetCode = oUserFieldsMD.Update();
                }
                catch (Exception ex)
                {
                    logger.WriteException(ex, TraceEventType.Error, "User Field");
                }
                if (lRetCode != 0)
                {
                    compa.GetLastError(out iErrCode, out sErrMsg);
                    logger.WriteEntry("Errore in creazione Campo Utente " + fldName + ": " + iErrCode.ToString() + " - " + sErrMsg, TraceEventType.Error);
                }
            }

            if (Marshal.IsComObject(oUserFieldsMD)) Marshal.ReleaseComObject(oUserFieldsMD);
            oUserFieldsMD = null;
            System.GC.Collect();
        }

        /// <summary>
        /// Existence is tested with GetByKey on the same metadata object that would add the table,
        /// so only one COM object is created. Tables default to bott_NoObject when no type is
        /// passed, and an existing table is left as it is.
        /// </summary>
        public static void AddUserTable(string tblName, string descr, ref Company compa, BoUTBTableType tableType = BoUTBTableType.bott_NoObject)
        {
            int iErrCode;
            string sErrMsg;
            UserTablesMD oUserTablesMD;
            bool exist = false;

            oUserTablesMD = (UserTablesMD)compa.GetBusinessObject(BoObjectTypes.oUserTables);
            if (oUserTablesMD.GetByKey(tblName))
            {
                exist = true;
            }

            if (!exist)
            {
                // Set the table and field name
                oUserTablesMD.TableName = tblName;
                oUserTablesMD.TableDescription = descr;
                oUserTablesMD.TableType = tableType;

                long lRetCode = 0;

                try
                {
                    lRetCode = oUserTablesMD.Add();
                }
                catch (Exception ex)
                {
                    logger.WriteException(ex, TraceEventType.Error, "User Table");
                }

                if (lRetCode != 0)
                {
                    compa.GetLastError(out iErrCode, out sErrMsg);
                    logger.WriteEntry("Errore in creazione Tabella Utente " + tblName + ": " + iErrCode.ToString() + " - " + sErrMsg, TraceEventType.Error);
                }
            }
            if (Marshal.IsComObject(oUserTablesMD)) Marshal.ReleaseComObject(oUserTablesMD);
            oUserTablesMD = null;
            System.GC.Collect();
        }

        /// <summary>
        /// Reads message ID_msg in the given language from the text table and, when that yields "",
        /// repeats the lookup with language 13. Both ids are integers and are concatenated directly
        /// into the query. The result is "" when neither lookup finds a non-empty value, when compa
        /// is null, or when an exception is logged in the catch.
        /// </summary>
        public static string GetMsgInLingua(int ID_msg, int Language, Company compa)
        {
            string retval = "";
            string query = "";
            try
            {
                if (compa != null)
                {
                    Recordset mRecordset =
                        (Recordset)compa.GetBusinessObject(BoObjectTypes.BoRecordset);

                    query = "SELECT isnull(VALORE,'') as VALORE FROM PELBEVO_TXTLANGUAGE with(nolock) where ID = " + ID_msg.ToString() + " and LINGUA = " + Language.ToString() + " ";
                    mRecordset.DoQuery(query);
                    while (!mRecordset.EoF)
                    {
                        retval = mRecordset.Fields.Item("VALORE").Value.ToString();
                        break;
                    }
                    // isnull(VALORE,'') makes a NULL text look the same as an absent row, so both
                    // lead to the second lookup.
                    if (retval == "")
                    {
                        query = "SELECT isnull(VALORE,'') as VALORE FROM PELBEVO_TXTLANGUAGE with(nolock) where ID = " + ID_msg.ToString() + " and LINGUA = 13 ";
                        mRecordset.DoQuery(query);
                        while (!mRecordset.EoF)
                        {
                            retval = mRecordset.Fields.Item("VALORE").Value.ToString();
                            break;
                        }
                    }

                    if (Marshal.IsComObject(mRecordset)) Marshal.ReleaseComObject(mRecordset);
                    mRecordset = null;
                    GC.Collect();
                }
            }
            catch (Exception ex)
            {
                logger.WriteException(ex, TraceEventType.Error, "PELBEVO_TXTLANGUAGE");
            }
            finally
            {
                GC.Collect();
                // The finally forces a collection and waits for finalizers on every path,
                // including a null company.
                GC.WaitForPendingFinalizers();
            }

            return retval;
        }

        /// <summary>
        /// Checks sys.columns for a column named NomeCampo in table NomeTabella. When it is absent,
        /// a prepared oUserFieldsMD is added; without one, a non-blank Script is run as SQL
        /// instead. The result is true when the column was found or Add returned 0, while running
        /// Script leaves it false. A null Script reaches Trim only on the no-object, column-absent
        /// path, where it throws, is logged and returns false.
        /// </summary>
        public static bool FieldExist(
            string NomeCampo,
            string NomeTabella,
            Company compa,
            UserFieldsMD oUserFieldsMD,
            string Script)
        {
            bool retval = false;
            string selQuery = "";
            string query = "";

            try
            {
                if (compa != null)
                {
                    Recordset rs =
                        (Recordset)compa.GetBusinessObject(BoObjectTypes.BoRecordset);

                    query = "SELECT * FROM sys.columns where object_id = OBJECT_ID('" + EscapeSql(NomeTabella) + "') and name = '" + EscapeSql(NomeCampo) + "'";
                    rs.DoQuery(query);

                    bool firstRecord = false;
                    while (!rs.EoF)
                    {
                        retval = true;
                        break;
                    }

                    // The recordset is released before Add is called on the caller's metadata
                    // object; oUserFieldsMD itself is not released here, so the caller keeps it.
                    if (retval == false && oUserFieldsMD != null)
                    {
                        if (Marshal.IsComObject(rs)) Marshal.ReleaseComObject(rs);
                        System.GC.Collect();
                        rs = null;
                        GC.Collect();
                        if (oUserFieldsMD.Add() != 0)
                        {
                            logger.WriteEntry("Operazione ADD: " + oUserFieldsMD.Name + " - " + compa.GetLastErrorCode() + " - " + compa.GetLastErrorDescription(), TraceEventType.Error);
                        }
                        else
                        {
                            retval = true;
                        }
                    }
                    else if (retval == false && oUserFieldsMD == null && Script.Trim() != "")
                    {
                        rs.DoQuery(Script);
                        if (Marshal.IsComObject(rs)) Marshal.ReleaseComObject(rs);
                        GC.Collect();
                        rs = null;
                    }
                }
            }
            catch (Exception ex)
            {
                retval = false;
                System.Diagnostics.Debug.Print(ex.Message);
                System.Diagnostics.Debug.Print(ex.StackTrace);
                logger.WriteException(ex, TraceEventType.Error, NomeCampo);
            }
            finally
            {
                if (oUserFieldsMD != null)
                {
                    GC.Collect();
                }
            }

            return retval;
        }

        /// <summary>
        /// Checks sys.objects for a user table dbo.NomeTabella, then acts by flags. For a SAP table
        /// it only reports existence. A table not found is created from a non-blank Script (true)
        /// or reported false when Script is blank. A table found with a non-blank Script is either
        /// dropped and recreated (isDroppable) or compared through a temporary copy in checkTable,
        /// whose answer becomes the result.
        /// </summary>
        public static bool TableExist(string NomeTabella, string Script, Company compa, bool isSAP_Table, bool isDroppable)
        {
            bool retval = false;
            string query = "";

            try
            {
                Recordset mRecordset =
                    (Recordset)compa.GetBusinessObject(BoObjectTypes.BoRecordset);

                query = "SELECT * FROM sys.objects WHERE object_id = OBJECT_ID(N'[dbo].[" + EscapeSql(NomeTabella) + "]') AND type in (N'U')";
                mRecordset.DoQuery(query);

                while (!mRecordset.EoF)
                {
                    retval = true;
                    break;
                }

                // The non-short-circuit & evaluates Script.Trim() on every call, so a null Script
                // throws here for any flags and the catch returns false.
                if (retval & !isSAP_Table & !string.IsNullOrEmpty(Script.Trim()))
                {
                    if (isDroppable)
                    {
                        // The DROP and the script travel in one batch: sp_executesql drops the
                        // table, then the script recreates it, and retval stays true.
                        mRecordset.DoQuery(" exec sp_executesql N'DROP TABLE " + EscapeSql(NomeTabella) + "' " + Script);
                    }
                    else
                    {
                        // Replace rewrites every occurrence of the table name in the script, so
                        // "CREATE TABLE T1 (...)" creates T1_temp; any other text containing the
                        // name is renamed too.
                        mRecordset.DoQuery(Script.Replace(NomeTabella, NomeTabella + "_temp"));
                        // checkTable drops the _temp table in its finally, so the copy is removed
                        // once its decision is made.
                        retval = checkTable(NomeTabella, NomeTabella + "_temp", Script, ref mRecordset);

                    }
                }
                else if ((!retval) & (!isSAP_Table))
                {
                    if (!string.IsNullOrEmpty(Script.Trim()))
                    {
                        // The script is taken to have created the table; retval becomes true
                        // without querying again.
                        mRecordset.DoQuery(Script);
                        retval = true;
                    }
                    else
                    {
                        retval = false;
                    }

                }

                if (Marshal.IsComObject(mRecordset)) Marshal.ReleaseComObject(mRecordset);
                GC.Collect();
                mRecordset = null;
            }
            catch (Exception ex)
            {
                retval = false;
                System.Diagnostics.Debug.Print(ex.Message);
                System.Diagnostics.Debug.Print(ex.StackTrace);
                logger.WriteException(ex, TraceEventType.Error, NomeTabella);
            }

            return retval;
        }

        /// <summary>
        /// Returns true when OUKD holds a row with this table and key name, and false on no row or
        /// any error. AddUserKeys passes the table name with the "@" prefix.
        /// </summary>
        public static bool KeyExist(string NomeTabella, string KeyName, ref Company compa)
        {
            bool retval = false;
            string query = "";

            try
            {
                Recordset mRecordset = (Recordset)compa.GetBusinessObject(BoObjectTypes.BoRecordset);

                // with(nolock) reads without waiting on locks held by concurrent writers.
                query = "SELECT * FROM OUKD with(nolock) WHERE TableName = '" + EscapeSql(NomeTabella) + "' AND KeyName = '" + EscapeSql(KeyName) + "' ";
                mRecordset.DoQuery(query);

                while (!mRecordset.EoF)
                {
                    retval = true;
                    break;
                }

                if (Marshal.IsComObject(mRecordset)) Marshal.ReleaseComObject(mRecordset);
                GC.Collect();
                mRecordset = null;
            }
            catch (Exception ex)
            {
                retval = false;
                System.Diagnostics.Debug.Print(ex.Message);
                System.Diagnostics.Debug.Print(ex.StackTrace);
                logger.WriteException(ex, TraceEventType.Error, NomeTabella);
            }

            return retval;
        }

        /// <summary>
        /// Handles dbo scalar functions (type FN) the way TableExist handles tables: an existing
        /// function is dropped and recreated from a non-blank Script, and one not found is created
        /// from it. The result reports whether the function existed before the script ran, so a
        /// freshly created function still returns false. A null Script throws at Trim and the catch
        /// returns false.
        /// </summary>
        public static bool FunctionExist(string NomeFunzione, string Script, Company compa)
        {
            bool retval = false;
            string query = "";

            try
            {
                Recordset mRecordset =
                    (Recordset)compa.GetBusinessObject(BoObjectTypes.BoRecordset);

                query = "SELECT * FROM sys.objects WHERE object_id = OBJECT_ID(N'[dbo].[" + EscapeSql(NomeFunzione) + "]') AND type in (N'FN')";
                mRecordset.DoQuery(query);

                while (!mRecordset.EoF)
                {
                    retval = true;
                    break;
                }

                // As in TableExist, & evaluates Script.Trim() whether or not the function was
                // found.
                if (retval & !string.IsNullOrEmpty(Script.Trim()))
                {
                    mRecordset.DoQuery("EXEC sp_executesql N'DROP FUNCTION " + EscapeSql(NomeFunzione) + "' " + Script);
                }
                else if ((!retval) & (!string.IsNullOrEmpty(Script.Trim())))
                {
                    mRecordset.DoQuery(Script);
                }

                if (Marshal.IsComObject(mRecordset)) Marshal.ReleaseComObject(mRecordset);
                GC.Collect();
                mRecordset = null;
            }
            catch (Exception ex)
            {
                retval = false;
                System.Diagnostics.Debug.Print(ex.Message);
                System.Diagnostics.Debug.Print(ex.StackTrace);
                logger.WriteException(ex, TraceEventType.Error, NomeFunzione);
            }

            return retval;
        }

        /// <summary>
        /// Scans the open forms in order and stops at the first UniqueID equal to formID; any COM
        /// error during the scan counts as not found.
        /// </summary>
        public static bool FormExist(string formID, SAPbouiCOM.Application SBO_Application)
        {
            bool retval = false;
            try
            {
                for (int i = 0; i <= SBO_Application.Forms.Count - 1; i++)
                {
                    if (SBO_Application.Forms.Item(i).UniqueID == formID)
                    {
                        retval = true;
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                retval = false;
            }
            return retval;
        }

        /// <summary>
        /// Loads an XML resource named FileName from the assembly through
        /// SysUtils.ExtractFileStream and hands its text to LoadBatchActions, which applies the
        /// forms and items it describes. Any failure is logged as a warning and returns false, with
        /// no further detail for the caller.
        /// </summary>
        public static bool LoadFromManifestXML(Assembly assembly, string FileName, SAPbouiCOM.Application SBO)
        {
            XmlDocument oXmlDoc;
            try
            {
                oXmlDoc = null;
                oXmlDoc = new XmlDocument();

                oXmlDoc.Load(SysUtils.ExtractFileStream(FileName, assembly));
                // LoadBatchActions takes the XML by ref as a string, so the parsed document is
                // turned back into text first.
                string osx = oXmlDoc.InnerXml;
                SBO.LoadBatchActions(ref osx);
            }
            catch (Exception ex)
            {
                logger.WriteException(ex, TraceEventType.Warning, "");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Points at the shared BELVATRO_COMMON database on the company's server. An empty DBUser
        /// setting falls back to "sa".
        /// </summary>
        public static string GetBelvaTroCommonConnString(Company company)
        {
            string retval = "";
            string username = "";

            string SQLPass = PELBEVO_Config.GetInstance().getValue("DBPassword");
            if (PELBEVO_Config.GetInstance().getValue("DBUser").Equals(""))
            {
                username = "sa";
            }
            else
            {
                username = PELBEVO_Config.GetInstance().getValue("DBUser");
            }

            // Unlike GetConnectionString this sets neither MultipleActiveResultSets nor a
            // connection timeout, so the provider defaults apply.
            retval = "Data Source=" + company.Server + ";Initial Catalog=BELVATRO_COMMON;Persist Security Info=True;User ID=" + username + ";Password=" + SQLPass;
            return retval;
        }

        /// <summary>
        /// Ottiene userid
        /// </summary>
        /// <returns>Stringa di user id</returns>
        public static string GetUserId()
        {
            string retval = "";
            string username = "";

            string SQLPass = PELBEVO_Config.GetInstance().getValue("DBPassword");
            // Same empty-to-"sa" rule as the connection-string builders, so this matches the User
            // ID they emit.
            if (PELBEVO_Config.GetInstance().getValue("DBUser").Equals(""))
            {
                username = "sa";
            }
            else
            {
                username = PELBEVO_Config.GetInstance().getValue("DBUser");
            }

            retval = username;
            return retval;
        }

        /// <summary>
        /// Relies on DataTables.Item throwing for an unknown id: any exception means absent,
        /// including errors unrelated to the id.
        /// </summary>
        public static bool DataTableExist(SAPbouiCOM.Form form, string tabella)
        {
            try
            {
                form.DataSources.DataTables.Item(tabella);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Centres the form on the desktop, then lifts it by 100 units: a desktop height of 800 and
        /// a form height of 400 give Top 200, then 100. Math.Max keeps Top at 0 or more when the
        /// form is nearly as tall as the desktop. A form at least as wide as the desktop goes to
        /// Left 0. Returns false only if a COM call throws.
        /// </summary>
        public static bool CentraForm(SAPbouiCOM.Form oform, SAPbouiCOM.Application SBO)
        {
            try
            {
                // Integer division truncates: a difference of 401 gives 200.
                oform.Top = ((SBO.Desktop.Height - oform.Height) / 2);
                oform.Top = Math.Max(0, oform.Top - 100);
                if (oform.Width < SBO.Desktop.Width)
                {
                    oform.Left = ((SBO.Desktop.Width - oform.Width) / 2);
                }
                else
                {
                    oform.Left = 0;
                }
            }
            catch (Exception ex)
            {
                logger.WriteException(ex, TraceEventType.Warning, "");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Parses an eight-character year-month-day string with no separators; Right takes the day
        /// from the last two characters and Substring(4, 2) the month, so a string of any other
        /// length misplaces a part. Null or "" returns default(DateTime). Non-digits or an
        /// impossible date throw FormatException or ArgumentOutOfRangeException to the caller.
        /// </summary>
        public static DateTime SapDataToDate(string data)
        {
            DateTime retval;
            if (data != null && data != "")
            {
                // 20090523
                string giorno = StringUtils.Right(data, 2);
                string mese = data.Substring(4, 2);
                string anno = StringUtils.Left(data, 4);

                retval = new DateTime(int.Parse(anno), int.Parse(mese), int.Parse(giorno));
            }
            else
            {
                return default(DateTime);
            }

            return retval;
        }

        /// <summary>
        /// Runs dbo.NumTableFields on the existing and temporary tables and treats a 0 result as
        /// matching definitions (true). Otherwise an empty existing table with a non-blank script
        /// is dropped and recreated (true), and a populated one is logged and left alone (false).
        /// res is the caller's recordset, so its earlier results are overwritten.
        /// </summary>
        public static bool checkTable(string TabellaBase, string TabellaDest, string script, ref Recordset res)
        {
            bool retval = false;
            try
            {
                string query = "select dbo.NumTableFields('" + EscapeSql(TabellaBase) + "','" + EscapeSql(TabellaDest) + "')";

                res.DoQuery(query);
                // The value is unboxed to int, so the function must return an int-typed column;
                // any other type makes the cast throw and the catch returns false.
                if ((int)res.Fields.Item(0).Value == 0)
                {
                    retval = true;
                }
                else
                {
                    // se esiste ed ha diverso numero di campi, la deve cancellare se vuota e rieseguire lo script di creazione
                    res.DoQuery("select count(*) as num from " + TabellaBase + "");
                    // Both conditions are needed: the table holds no rows and a script is there to
                    // rebuild it, since dropping a populated table would lose its data.
                    if (((int)res.Fields.Item("num").Value) == 0 & !string.IsNullOrEmpty(script.Trim()))
                    {
                        logger.WriteEntry("La tabella: " + TabellaBase + " ha una definizione diversa da quella dell'installer. La tabella verrà ricreata automaticamente", TraceEventType.Error);
                        res.DoQuery(" exec sp_executesql N'DROP TABLE " + EscapeSql(TabellaBase) + "' " + script);
                        retval = true;
                    }
                    else
                    {
                        logger.WriteEntry("La tabella: " + TabellaBase + " ha una definizione diversa da quella dell'installer. Riprovare la procedura svuotando la tabella o correggere manualmente l'anomalia.", TraceEventType.Error);
                        retval = false;
                    }
                }
            }
            catch (Exception ex)
            {
                logger.WriteException(ex, TraceEventType.Error, TabellaBase);
                return false;
            }
            finally
            {
                // The finally drops the temporary table after the try or catch has produced its
                // result, whichever branch ran.
                res.DoQuery("exec sp_executesql N'DROP TABLE " + EscapeSql(TabellaDest) + "'");
            }
            return retval;
        }

        /// <summary>
        /// With show true it opens or re-shows the wait form and optionally hides the caller; with
        /// show false it closes the wait form if open and re-shows and focuses the caller. It
        /// returns true on every path, so callers learn nothing about failures from its result.
        /// </summary>
        public static bool WaitPleaseMessage(bool show, SAPbouiCOM.Form callerForm, SAPbouiCOM.Application SBO, bool hideCaller)
        {
            if (show)
            {
                if (!Utils.FormExist("waitform", SBO))
                {
                    // The form comes from the embedded "Form.waitform.srf" resource; the picture
                    // lookup that follows assumes it creates a form "waitform" with a picture item
                    // "1", and Forms.Item throws otherwise.
                    Utils.LoadFromManifestXML(System.Reflection.Assembly.GetExecutingAssembly(), "Form.waitform.srf", SBO);
                    PictureBox msx = (PictureBox)SBO.Forms.Item("waitform").Items.Item("1").Specific;
                    // The image path is built from SysUtils.GetRunningAppPath(), so the Image
                    // folder has to sit under that path.
                    msx.Picture = SysUtils.GetRunningAppPath() + "\\Image\\wait_please.png";
                }
                else
                {
                    // Re-showing the open instance avoids loading a second form with the same UID.
                    SBO.Forms.Item("waitform").Visible = true;
                    SBO.Forms.Item("waitform").Select();
                }

                if (hideCaller)
                {
                    callerForm.Visible = false;
                }
            }
            else
            {
                if (Utils.FormExist("waitform", SBO))
                {
                    SBO.Forms.Item("waitform").Close();
                }

                // The caller is shown and selected even when no wait form was open, so show false
                // also restores a caller hidden by other code.
                callerForm.Visible = true;
                callerForm.Select();
            }

            return true;
        }

        /// <summary>
        /// Builds a connection string to the company's own database with the same user rule as
        /// GetBelvaTroCommonConnString; errors from the config or the company object propagate.
        /// </summary>
        public static string GetConnString(Company company)
        {
            string retval = "";
            string username = "";

            string SQLPass = PELBEVO_Config.GetInstance().getValue("DBPassword");
            if (PELBEVO_Config.GetInstance().getValue("DBUser").Equals(""))
            {
                username = "sa";
            }
            else
            {
                username = PELBEVO_Config.GetInstance().getValue("DBUser");
            }

            retval = "Data Source=" + company.Server + ";Initial Catalog=" + company.CompanyDB + ";Persist Security Info=True;User ID=" + username + ";Password=" + SQLPass;
            return retval;
        }

        /// <summary>
        /// Like GetConnString, but adds MultipleActiveResultSets and a 1800-second connection
        /// timeout. If building the string throws, the error is logged and "0" is returned, so
        /// callers have to test for that value; a failure while reading DBUser happens before the
        /// try and propagates.
        /// </summary>
        public static string GetConnectionString(Company compa)
        {
            string retval = "0";
            string username = "";
            if (PELBEVO_Config.GetInstance().getValue("DBUser").Equals(""))
            {
                username = "sa";
            }
            else
            {
                username = PELBEVO_Config.GetInstance().getValue("DBUser");
            }
            try
            {
                retval = "Data Source=" + compa.Server + ";Initial Catalog=" + compa.CompanyDB + ";Persist Security Info=True;MultipleActiveResultSets=True;User ID=" + username + ";Password=" + BelvaTro.Common.SAP.PELBEVO_Config.GetInstance().getValue("DBPassword") + ";Connection Timeout=1800";
            }
            catch (Exception ex)
            {
                logger.WriteEntry(ex.StackTrace, TraceEventType.Error);
            }
            return retval;
        }

        /// <summary>
        /// Opens the standard SAP form for object type Tipo and key Value by imitating a
        /// linked-button click on a hidden helper form. The helper is 1x1, invisible and placed
        /// past the desktop edges; it holds an edit box with the key and a linked button pointing
        /// at it. Clicking the button opens the target, then the helper closes. Errors are
        /// swallowed after an attempt to close the helper.
        /// </summary>
        public static void LoadSAPForm(BoLinkedObject Tipo, string Value, Application SBO)
        {
            Form emptyForm = null;
            // The current tick count becomes the helper's UID, and the catch uses the same value
            // to find the form again.
            long tt = DateTime.Now.Ticks;
            try
            {
                 emptyForm = SBO.Forms.Add(tt.ToString(), SAPbouiCOM.BoFormTypes.ft_Desktop, -1);
                emptyForm.Visible = false;
                emptyForm.Width = 1;
                emptyForm.Height = 1;
                emptyForm.Top = SBO.Desktop.Height + 10;
                emptyForm.Left = SBO.Desktop.Width + 10;

                LinkedButton oLinkedButton = (LinkedButton)emptyForm.Items.Add("1", SAPbouiCOM.BoFormItemTypes.it_LINKED_BUTTON).Specific;
                oLinkedButton.LinkedObject = Tipo;

                EditText xx = (EditText)emptyForm.Items.Add("2", SAPbouiCOM.BoFormItemTypes.it_EDIT).Specific;
                xx.Value = Value;
                emptyForm.Items.Item("2").Left = 10;
                // Linking the two items to each other ties the arrow to the edit box value, so the
                // click on item "1" opens the object identified by that value.
                emptyForm.Items.Item("1").LinkTo = "2";
                emptyForm.Items.Item("2").LinkTo = "1";
                emptyForm.Items.Item("1").Click(SAPbouiCOM.BoCellClickType.ct_Regular);
                emptyForm.Close();
            }
            catch (Exception ex)
            {
                // The inner try covers the case where the helper was never created and closing it
                // fails too.
                try
                {
                    emptyForm = SBO.Forms.Item(tt.ToString());
                    emptyForm.Close();
                }
                catch (Exception exx) { }
            }
        }

        /// <summary>
        /// Converts price between curr1 and curr2 with today's rates from SBObob.GetCurrencyRate.
        /// With a local curr1, directChange divides by curr2's rate and rounds to 2 decimals,
        /// otherwise it multiplies unrounded; with a local curr2 the two operations swap. Two
        /// different foreign currencies are converted in two legs, one rate each. Equal foreign
        /// currencies return price unchanged.
        /// </summary>
        public static decimal GetChangePrice(Company compa, string curr1, string curr2, decimal price, bool directChange)
        {
            decimal retval = price;
            decimal rate = 1;
            SBObob oSBObob =
                (SBObob)compa.GetBusinessObject(BoObjectTypes.BoBridge);
            Recordset rs =
                (Recordset)compa.GetBusinessObject(BoObjectTypes.BoRecordset);
            // AdminInfo is fetched again for each comparison; a rate of 0 makes the division
            // branches throw DivideByZeroException, which propagates.
            if (curr1 == compa.GetCompanyService().GetAdminInfo().LocalCurrency)
            {
                rs = oSBObob.GetCurrencyRate(curr2, DateTime.Now.Date);
                // Parsing uses the current culture and allows a decimal point, thousands
                // separators and a currency symbol but no sign, so a negative rate text throws.
                // With rate 1.25 and price 100, directChange gives Math.Round(100 / 1.25, 2) =
                // 80.00, otherwise 100 * 1.25 = 125.
                rate = decimal.Parse(rs.Fields.Item(0).Value.ToString(),
                        System.Globalization.NumberStyles.AllowDecimalPoint |
                        System.Globalization.NumberStyles.AllowThousands |
                        System.Globalization.NumberStyles.AllowCurrencySymbol);
                if (directChange)
                {
                    retval = Math.Round(price / rate, 2);
                }
                else
                {
                    retval = price * rate;
                }
            }
            else if (curr2 == compa.GetCompanyService().GetAdminInfo().LocalCurrency)
            {
                // Here curr1 is the foreign currency, so directChange multiplies by its rate and
                // the other case divides.
                rs = oSBObob.GetCurrencyRate(curr1, DateTime.Now.Date);
                rate = decimal.Parse(rs.Fields.Item(0).Value.ToString(),
                        System.Globalization.NumberStyles.AllowDecimalPoint |
                        System.Globalization.NumberStyles.AllowThousands |
                        System.Globalization.NumberStyles.AllowCurrencySymbol);
                if (directChange)
                {
                    retval = price * rate;
                }
                else
                {
                    retval = Math.Round(price / rate, 2);
                }
            }
            else if (!curr1.Equals(curr2))
            {
                // First leg: price is converted with curr1's rate into value2.
                rs = oSBObob.GetCurrencyRate(curr1, DateTime.Now.Date);
                rate = decimal.Parse(rs.Fields.Item(0).Value.ToString(),
                        System.Globalization.NumberStyles.AllowDecimalPoint |
                        System.Globalization.NumberStyles.AllowThousands |
                        System.Globalization.NumberStyles.AllowCurrencySymbol);
                decimal value2;
                if (directChange)
                {
                    value2 = price * rate;
                }
                else
                {
                    value2 = Math.Round(price / rate, 2);
                }
                // Second leg applies curr2's rate to value2; with directChange, price 100, curr1
                // rate 2 and curr2 rate 4 give 100 * 2 = 200, then Math.Round(200 / 4, 2) = 50.
                rs = oSBObob.GetCurrencyRate(curr2, DateTime.Now.Date);
                rate = decimal.Parse(rs.Fields.Item(0).Value.ToString(),
                        System.Globalization.NumberStyles.AllowDecimalPoint |
                        System.Globalization.NumberStyles.AllowThousands |
                        System.Globalization.NumberStyles.AllowCurrencySymbol);
                if (directChange)
                {
                    retval = Math.Round(value2 / rate, 2);
                }
                else
                {
                    retval = value2 * rate;
                }
            }
            return retval;
        }

        /// <summary>
        /// Two lookup modes: checkAll scans every item by UniqueID; otherwise it calls
        /// Items.Item(uid), and when that throws for an unknown uid the catch returns false. In
        /// both modes any exception yields false.
        /// </summary>
        public static bool ItemExist(SAPbouiCOM.Form oForm, string uid, bool checkAll)
        {
            bool retval = false;
            try
            {
                if (checkAll)
                {
                    for (int i = 0; i < oForm.Items.Count; i++)
                    {
                        if (oForm.Items.Item(i).UniqueID == uid)
                        {
                            retval = true;
                            break;
                        }
                    }
                }
                else
                {
                    if ((oForm.Items.Item(uid)) != null) retval = true;
                }
            }
            catch (Exception ex)
            {
                retval = false;
            }
            return retval;
        }

        /// <summary>
        /// The matrix has to be bound to ds, since LoadFromDataSource is what copies the zeros into
        /// the displayed rows.
        /// </summary>
        public static void ClearQty(DataTable ds, SAPbouiCOM.Matrix mx, string colUid)
        {
            // Resets the quantity on every row of the table.
            for (int i = 0; i < ds.Rows.Count; i++)
            {
                ds.SetValue(colUid, i, 0);
            }
            // Without this reload the table holds zeros while the matrix still shows the old
            // values.
            mx.LoadFromDataSource();
        }

        /// <summary>
        /// Verifica se MCE WEB è attivo sul database di magazzino
        /// </summary>
        /// <param name="compa">Istanza comune a tutta l'applicazione DI-API di SAP</param>
        /// <returns>True se c'è un magazzino MCEB Web gestito</returns>
        public static bool IsMceWebActive(ref Company compa)
        {
            bool retval = false;
            // Counts warehouses present in OWHS, in the company's warehouse extension table and in
            // the sync table of the common database, keeping only country 'IT', enabled flag 'Y'
            // and rows that pass the date condition. The collate clause aligns the collations of
            // the cross-database join.
            string myQuery = " select distinct count(ow.WhsCode) as total\r\n                              FROM OWHS as ow with(nolock)\r\n                              join pelbevo_owhs_s1 aw with(nolock) on aw.whscode = ow.whscode\r\n                              join BELVATRO_COMMON.dbo.PELBEVO_SYNC_T bw with(nolock) on aw.WhsCode = bw.Magazzino collate Latin1_General_CI_AS\r\n                              where CodeNazione = 'IT' and cast(getdate() as date) >= isnull(DataRT, '29000101') and MCE_Enabled = 'Y'";

            if (compa != null)
            {
                Recordset mRecordset =
                    (Recordset)compa.GetBusinessObject(BoObjectTypes.BoRecordset);

                mRecordset.DoQuery(myQuery);
                while (!mRecordset.EoF)
                {
                    // The aggregate returns a single row, so the loop reads just that one; a total
                    // above 0 makes the result true.
                    retval = Convert.ToInt32(mRecordset.Fields.Item("total").Value) > 0;
                    break;
                }
                // Dispose frees the recordset here, where most other helpers use
                // Marshal.ReleaseComObject.
                mRecordset.Dispose();
            }

            return retval;
        }

        /// <summary>
        /// Registers a master-type UDO whose code, table name and menu UID are all udoCode, unless
        /// GetByKey already finds it, in which case nothing changes. Code and Name become find and
        /// form columns, Name editable, and a menu entry captioned udoName is requested at position
        /// 2. Add errors and exceptions are logged with the DI last error, and the metadata object
        /// is disposed in finally.
        /// </summary>
        public static void CreateUDO(ref Company compa, string udoCode, string udoName)
        {
            // Collects unreferenced COM wrappers from earlier calls before a new metadata object
            // is requested.
            GC.Collect();

            UserObjectsMD oUserObject = (UserObjectsMD)compa.GetBusinessObject(BoObjectTypes.oUserObjectsMD);
            int errorCode = 0;
            string errorMsg = "";
            try
            {
                if (!oUserObject.GetByKey(udoCode))
                {
                    UserObjectMD_FindColumns oFindColumns = oUserObject.FindColumns;
                    UserObjectMD_FormColumns oFormColumns = oUserObject.FormColumns;
                    oUserObject.Code = udoCode;
                    oUserObject.Name = udoName;
                    // TableName is the code itself, so the UDO is tied to the user table
                    // registered under the same name.
                    oUserObject.TableName = udoCode;
                    oUserObject.ObjectType = BoUDOObjType.boud_Master;
                    oUserObject.OverwriteDllfile = BoYesNoEnum.tYES;
                    oUserObject.CanFind = BoYesNoEnum.tYES;
                    oUserObject.CanDelete = BoYesNoEnum.tYES;
                    oUserObject.CanCancel = BoYesNoEnum.tYES;
                    oUserObject.CanClose = BoYesNoEnum.tYES;
                    oUserObject.CanYearTransfer = BoYesNoEnum.tNO;
                    oUserObject.CanLog = BoYesNoEnum.tNO;
                    oUserObject.ManageSeries = BoYesNoEnum.tNO;
                    oUserObject.CanCreateDefaultForm = BoYesNoEnum.tYES;
                    oUserObject.EnableEnhancedForm = BoYesNoEnum.tYES;
                    oUserObject.MenuItem = BoYesNoEnum.tYES;
                    oUserObject.MenuCaption = udoName;
                    oUserObject.MenuUID = udoCode;
                    oUserObject.Position = 2;
                    oUserObject.CanLog = BoYesNoEnum.tNO;

                    // Here each column is filled first and Add follows, the reverse of the order
                    // used in AddUserKeys.
                    oFindColumns.ColumnAlias = "Code";
                    oFindColumns.ColumnDescription = "Code";
                    oFindColumns.Add();
                    oFindColumns.ColumnAlias = "Name";
                    oFindColumns.ColumnDescription = "Name";
                    oFindColumns.Add();

                    oFormColumns.FormColumnAlias = "Code";
                    oFormColumns.FormColumnDescription = "Code";
                    oFormColumns.Add();
                    oFormColumns.FormColumnAlias = "Name";
                    oFormColumns.FormColumnDescription = "Name";
                    oFormColumns.Editable = BoYesNoEnum.tYES;
                    oFormColumns.Add();

                    // Add returns 0 on success; any other code is replaced by GetLastError's code
                    // and message before logging.
                    errorCode = oUserObject.Add();
                    if (errorCode != 0)
                    {
                        compa.GetLastError(out errorCode, out errorMsg);
                        logger.WriteEntry($"ErrorMessage: {errorMsg} | ErrorCode: {errorCode}");
                    }
                }
            }
            catch (Exception ex)
            {
                // After an exception GetLastError may report nothing; the entry is written only
                // when it gives a message or a non-zero code.
                compa.GetLastError(out errorCode, out errorMsg);
                logger.WriteException(ex, TraceEventType.Error);
                if (!string.IsNullOrEmpty(errorMsg) || errorCode != 0)
                    logger.WriteEntry($"ErrorMessage: {errorMsg} | ErrorCode: {errorCode}");
            }
            finally {
                // Runs on every path, including when the UDO already existed.
                oUserObject.Dispose();
            }

        }
    }
}
