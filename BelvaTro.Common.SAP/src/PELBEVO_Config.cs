/*
 * Stores key/value settings in the PELBEVO_Config2 table, encrypting each value, and drives a
 * configuration form for editing them. A single instance, obtained from GetInstance, registers
 * with the EventManager in SetDatiGenerali, which also copies the manager's company and UI
 * application and adds the configuration menu. Choosing that menu calls createForm. On the form,
 * pressing ok saves the entered key and value through setValue, and changing the key loads its
 * stored value through getValue. Queries on the table are built as SQL text, with quotes doubled
 * by EscapeSql.
 */
using System;
using System.Data;
using System.Reflection;
using System.Windows.Forms;

using BelvaTro.Common.Data;
namespace BelvaTro.Common.SAP
{
    public partial class PELBEVO_Config : ISAPEvent
    {
        private PELBEVO_Config() { }
        /// <summary>
        /// Created once when the type initializes; the private constructor keeps other code from
        /// creating more instances.
        /// </summary>
        private static readonly PELBEVO_Config singleton = new PELBEVO_Config();
        SAPbouiCOM.Application SBO = null;
        /// <summary>
        /// DI company for every query. SetDatiGenerali or SetCompany must run before getValue,
        /// setValue or InitDB use it.
        /// </summary>
        SAPbobsCOM.Company compa = null;

        private const string TabellaConfig = "PELBEVO_Config2";
    
        private Object LockObject = new Object();
        /// <summary>
        /// True while the ok branch clears the fields, so the validate branch does not load a value
        /// for the emptied key.
        /// </summary>
        private Boolean isMod = false;
        public void SetCompany(SAPbobsCOM.Company compa)
        {
            this.compa = compa;
        }
        public static PELBEVO_Config GetInstance()
        {



            return singleton;
        }

        public bool FormDataEventManager(ref SAPbouiCOM.BusinessObjectInfo BusinessObjectInfo, ref bool BubbleEvent)
        {
            return false;
        }

        /// <summary>
        /// Set Datx Generali con event manager iniziale
        /// </summary>
        /// <param name="oEventManager"></param>
        public void SetDatiGenerali(ref EventManager oEventManager)
        {

            // Registers this class for item and menu events on the "PELBEVO_Config" form type and
            // menu UID, and adds the matching event filters.
            compa = oEventManager.company;
            SBO = oEventManager.SBO_app;
            oEventManager.AddItemEvent("PELBEVO_Config", this);
            oEventManager.AddMenuEvent("PELBEVO_Config", this);
            oEventManager.AddFilterEvent(SAPbouiCOM.BoEventTypes.et_MENU_CLICK, "PELBEVO_Config");
            oEventManager.AddFilterEvent(SAPbouiCOM.BoEventTypes.et_ITEM_PRESSED, "PELBEVO_Config");
            oEventManager.AddFilterEvent(SAPbouiCOM.BoEventTypes.et_VALIDATE, "PELBEVO_Config");
            createMenu();

        }
        /// <summary>
        /// Inizializzazione tabelle su DB attuale
        /// </summary>
        /// <returns></returns>
        public bool InitDB()
        {
            // Returns true only when loading the script and the TableExist call both finish
            // without throwing.
            bool flagReturn = false;
            try
            {
                // Loads the embedded script and wraps it in sp_executesql. Its single quotes are
                // doubled because the script sits inside an N'...' literal, so 'x' becomes ''x''.
                // The table name and the wrapped text then go to Utils.TableExist together with
                // the company.
                string tableExists = BelvaTro.Common.Data.DataUtils.LoadScriptDB(System.Reflection.Assembly.GetExecutingAssembly(),"DBScript.PELBEVO_Config.sql");
                Utils.TableExist(TabellaConfig, " exec sp_executesql N'" + tableExists.Replace("'", "''") + "'",compa);
               
                flagReturn = true;
            }
            catch (Exception er)
            {
                Utils.logger.WriteException(er, System.Diagnostics.TraceEventType.Error, "");
            }
            return flagReturn;
        }
        /// <summary>
        /// Gestione eventi per la visualizzazione delle configurazioni
        /// </summary>
        /// <param name="FormUID">Nome Form</param>
        /// <param name="pVal">Parametri</param>
        /// <param name="BubbleEvent">Propagazione dell'evento</param>
        /// <returns></returns>
        public bool ItemEventManager(string FormUID, ref SAPbouiCOM.ItemEvent pVal, ref bool BubbleEvent)
        {

            try
            {

                /*
                 * Bottone OK cliccato in modalità "Aggiunta"
                 */

                if ((pVal.ItemUID == "ok" && pVal.EventType == SAPbouiCOM.BoEventTypes.et_ITEM_PRESSED && pVal.BeforeAction == true))
                {
                    // Gets the form by type and instance count, so the save acts on the instance
                    // that raised the event.
                    SAPbouiCOM.Form oForm = SBO.Forms.GetForm(pVal.FormTypeEx, pVal.FormTypeCount);

                    string chiave = ((SAPbouiCOM.EditText)oForm.Items.Item("chiave").Specific).Value;
                    string valore = ((SAPbouiCOM.EditText)oForm.Items.Item("valore").Specific).Value;

                    // The fields are cleared only after a successful save. The form is frozen
                    // while they change, and isMod keeps the validate branch from reacting to the
                    // cleared key.
                    if (setValue(chiave, valore))
                    {
                        oForm.Freeze(true);
                        isMod = true;
                        ((SAPbouiCOM.EditText)oForm.Items.Item("chiave").Specific).Value = "";
                        ((SAPbouiCOM.EditText)oForm.Items.Item("valore").Specific).Value = "";
                        oForm.ActiveItem = "chiave";
                        isMod = false;

                        oForm.Freeze(false);
                    }
                }

                /*
                 * In aggiunta viene recuperato il valore dalla chiave inserita
                 */
                else if (!isMod & pVal.ItemUID == "chiave" && pVal.EventType == SAPbouiCOM.BoEventTypes.et_VALIDATE && pVal.ItemChanged == true && pVal.BeforeAction == false)
                {
                    // After a changed key has been validated, its stored value, or an empty string
                    // when there is none, is written to the "valore" user data source.
                    SAPbouiCOM.Form oForm = SBO.Forms.GetForm(pVal.FormTypeEx, pVal.FormTypeCount);
                    string valore = getValue(((SAPbouiCOM.EditText)oForm.Items.Item("chiave").Specific).Value);
                    oForm.DataSources.UserDataSources.Item("valore").Value = valore;
                }
            }
            catch (Exception er)
            {
                Utils.logger.WriteException(er, System.Diagnostics.TraceEventType.Error, "");
            }
            // Always returns true and never changes BubbleEvent, so the client goes on with the
            // event.
            return true;
        }

        public bool LoadMyForm()
        {
            return false;
        }

        /// <summary>
        /// Gestione pressione del tasto configurazione nel menu e creazione form se
        /// non è presente una configurazione
        /// </summary>
        /// <param name="pVal"></param>
        /// <param name="BubbleEvent"></param>
        /// <returns></returns>
        public bool MenuEventManager(ref SAPbouiCOM.MenuEvent pVal, ref bool BubbleEvent)
        {

            // Opens the form during the before-action phase; the menu action itself is not
            // blocked.
            if ((pVal.BeforeAction == true))
            {
                createForm();

            }
            return true;
        }
        /// <summary>
        /// Returns the decrypted value of the first row for the key, or an empty string when no row
        /// exists or the query or decryption throws. Errors go only to Logging.Logger. The
        /// recordset is released on both paths.
        /// </summary>
        public string getValue(string chiave)
        {
            string valore="";
            SAPbobsCOM.Recordset oRecordSet = (SAPbobsCOM.Recordset)compa.GetBusinessObject(SAPbobsCOM.BoObjectTypes.BoRecordset);
            try
            {
                oRecordSet.DoQuery("SELECT TOP 1 VALORE FROM PELBEVO_Config2 with (nolock) WHERE CHIAVE ='" + EscapeSql(chiave) + "'");
                // The break means at most one row is read.
                while (!(oRecordSet.EoF))
                {
                    valore = cryptographic.Decrypt(oRecordSet.Fields.Item("valore").Value.ToString(),"<PASS_PHRASE>","<SALT_VALUE>",4,"<INIT_VECTOR_16>",256);
                    break;
                }
            }
            catch (Exception er)
            { BelvaTro.Common.Logging.Logger.Log(er.Message); }
            if (System.Runtime.InteropServices.Marshal.IsComObject(oRecordSet)) System.Runtime.InteropServices.Marshal.ReleaseComObject(oRecordSet);
            oRecordSet = null;
            GC.Collect();
            return valore;
        }

        /// <summary>
        /// Same lookup through an Enterprise Library database instead of the DI company. Exceptions
        /// here are not caught, and an empty string is returned when no row matches.
        /// </summary>
        public string getValue(Microsoft.Practices.EnterpriseLibrary.Data.Database database, string chiave)
        {
            string valore = "";
            string sql = "SELECT TOP 1 VALORE FROM PELBEVO_Config2 with (nolock) WHERE CHIAVE ='" + EscapeSql(chiave) +"'";
            using (IDataReader readerGetRowVerifyBatch = database.ExecuteReader(CommandType.Text, sql))
            {
                if(readerGetRowVerifyBatch.Read())
                    valore = cryptographic.Decrypt(readerGetRowVerifyBatch["valore"].ToString(), "<PASS_PHRASE>", "<SALT_VALUE>", 4, "<INIT_VECTOR_16>", 256);
            }
            return valore;
        }
        /// <summary>
        /// Inserts the key when it is absent and otherwise updates it. The value is encrypted
        /// first, and the encrypted text is escaped too. On success it shows a status message and
        /// returns true; on failure it logs the error and returns false.
        /// </summary>
        public Boolean setValue(string chiave, string valore)
        {
            Boolean esito = false;
            SAPbobsCOM.Recordset oRecordSet = (SAPbobsCOM.Recordset)compa.GetBusinessObject(SAPbobsCOM.BoObjectTypes.BoRecordset);
            try
            {
                oRecordSet.DoQuery("SELECT TOP 1 CHIAVE FROM PELBEVO_Config2 with (nolock) WHERE CHIAVE = '" + EscapeSql(chiave) + "'");
                if (oRecordSet.RecordCount == 0)
                {
                    oRecordSet.DoQuery("INSERT INTO PELBEVO_Config2 (CHIAVE,VALORE) VALUES('" + EscapeSql(chiave) + "','" + EscapeSql(cryptographic.Encrypt(valore, "<PASS_PHRASE>", "<SALT_VALUE>", 4, "<INIT_VECTOR_16>", 256)) + "')");
                    SBO.StatusBar.SetText("Valore inserito correttamente.", SAPbouiCOM.BoMessageTime.bmt_Medium, SAPbouiCOM.BoStatusBarMessageType.smt_Success);
                }
                else
                {
                    oRecordSet.DoQuery("UPDATE PELBEVO_Config2 SET VALORE ='" + EscapeSql(cryptographic.Encrypt(valore, "<PASS_PHRASE>", "<SALT_VALUE>", 4, "<INIT_VECTOR_16>", 256)) + "' WHERE CHIAVE = '" + EscapeSql(chiave) + "'");
                    SBO.StatusBar.SetText("Valore aggiornato correttamente.", SAPbouiCOM.BoMessageTime.bmt_Medium, SAPbouiCOM.BoStatusBarMessageType.smt_Success);

                }
                esito = true;
            }
            catch (Exception er)
            {
                Utils.logger.WriteException(er, System.Diagnostics.TraceEventType.Error, "");
                esito = false;
            }

            if (System.Runtime.InteropServices.Marshal.IsComObject(oRecordSet)) System.Runtime.InteropServices.Marshal.ReleaseComObject(oRecordSet);
            GC.Collect();
            oRecordSet = null;

            return esito;
        }

        /// <summary>
        /// Doubles single quotes so the value can sit inside a '...' literal, turning it's into
        /// it''s. A null value stays null and concatenates as empty text.
        /// </summary>
        private static string EscapeSql(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Crea il menù di configurazione del database
        /// </summary>
        private void createMenu()
        {
            try
            {

                // Adds the entry at the end of the submenus of menu "8192" (position Count + 1),
                // but only when it is not already there, so repeated calls add it once.
                SAPbouiCOM.Menus oMenus = SBO.Menus.Item("8192").SubMenus;
                if (!oMenus.Exists("PELBEVO_Config"))
                {
                    oMenus.Add("PELBEVO_Config", "Configurazione DB per Add-On BelvaTro", SAPbouiCOM.BoMenuType.mt_STRING, oMenus.Count + 1);
                }

            }
            catch (Exception er)
            {
                System.Diagnostics.Debug.Print(er.Message);
                System.Diagnostics.Debug.Print(er.StackTrace);
                Utils.logger.WriteException(er, System.Diagnostics.TraceEventType.Error, "");
            }
        }

    }
}
