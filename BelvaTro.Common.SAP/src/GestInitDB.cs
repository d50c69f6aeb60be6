/*
 * Builds and upgrades the add-on's SQL objects inside the SAP client from scripts embedded in this
 * assembly. SetDatiGenerali stores the UI application, the DI API company and the event manager in
 * the fields. It then adds a menu entry, and choosing that entry starts a background thread that
 * calls InitDB on each class returned by getAllClass. A separate credential path runs through the
 * init form, which ChkConfigExist shows when its DI API query on the configuration table fails.
 * Confirming that form makes ItemEventManager build a SQL connection from the company's server and
 * database plus the typed login, run the configuration script and store the login. It then calls
 * AdeguaRetailDB for the company database and AdeguaCommonDB for BELVATRO_COMMON, both starting
 * from one InitDB wrapper.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using SAPbouiCOM;
using SAPbobsCOM;
using System.Threading;
using System.Diagnostics;
using BelvaTro.Common.Data;
using BelvaTro.Common.Logging;
using Microsoft.Practices.EnterpriseLibrary.Data.Sql;
using Application = SAPbouiCOM.Application;

namespace BelvaTro.Common.SAP
{
    /// <summary>
    /// Handles the one-time creation or upgrade of the add-on's database objects. It registers
    /// under the "init" form, asks for SQL credentials there and runs the embedded scripts against
    /// the company database and the shared BELVATRO_COMMON database.
    /// </summary>
    public class GestInitDB: ISAPEvent
    {
        /// <summary>
        /// UI API handle used for message boxes, the menu entry, the init form and the status bar.
        /// The background thread started from MenuEventManager also writes to this object's status
        /// bar through createDBStructure, so it is used from two threads.
        /// </summary>
        private Application SBO;
        /// <summary>
        /// DI API company connection. It supplies the server and database name for the credential
        /// connection string, and the recordset that ChkConfigExist queries. That query therefore
        /// runs under the add-on's company login, not under the SQL login typed in the form.
        /// </summary>
        private SAPbobsCOM.Company compa;
        /// <summary>
        /// Event manager kept so that createDBStructure can ask it for every registered class
        /// through getAllClass when the menu entry is confirmed.
        /// </summary>
        private EventManager oEventMng;
        /// <summary>
        /// Data events are not used by this class. Returning false leaves them to the event manager
        /// as they are.
        /// </summary>
        public bool FormDataEventManager(ref BusinessObjectInfo BusinessObjectInfo, ref bool BubbleEvent)
        {
            // BubbleEvent is never changed here, so data events pass on exactly as they arrived.
            return false;
        }

        /// <summary>
        /// Must run before any event arrives. SBO, compa and oEventMng are only assigned here, and
        /// every other method uses them.
        /// </summary>
        public void SetDatiGenerali(ref EventManager eventmngr)
        {
            // The company and application objects are taken from the manager rather than created
            // here, so this class works on the same DI API and UI API objects that the manager
            // holds.
            this.compa = eventmngr.company;
            this.SBO = eventmngr.SBO_app;
            this.oEventMng = eventmngr;
            // Registers this instance for item events of the "init" form, so ItemEventManager only
            // sees that form's events.
            eventmngr.AddItemEvent("init", this);
            // createMenu uses SBO, so it has to come after the assignments above. Calling it
            // before them would fail inside createMenu's try and only be logged, leaving the menu
            // without its entry.
            createMenu();
        }
        
        /// <summary>
        /// Own contribution to the InitDB round that createDBStructure runs over every registered
        /// class. Nothing is created here; the real work starts from the credential form's OK
        /// button.
        /// </summary>
        public bool InitDB()
        {
            // createDBStructure calls this and then ignores the returned value, both for its
            // direct call and inside the loop, so the true returned here has no effect on the run.
            return true;
        }
        
        /// <summary>
        /// Runs the whole upgrade on the UI thread when the credential form is confirmed. All
        /// scripts run in sequence, so the client waits until the last one ends or the 1800-second
        /// connection timeout ends one of them.
        /// </summary>
        public bool ItemEventManager(string FormUID, ref ItemEvent pVal, ref bool BubbleEvent)
        {
            // Reacts only after the OK press has been processed (BeforeAction false). The form is
            // therefore still open and its data sources still hold what the user typed.
            if (pVal.ItemUID == "ok" & pVal.EventType == BoEventTypes.et_ITEM_PRESSED && !pVal.BeforeAction)
            {
                // The form is looked up by type and instance count instead of by FormUID. This
                // finds the instance that raised the event even when more than one is open.
                Form frm = SBO.Forms.GetForm(pVal.FormTypeEx, pVal.FormTypeCount);
                // The values come from the user data sources that ChkConfigExist created and bound
                // to the edit boxes. They are not read from the EditText controls, so the binding
                // set up there is what makes this read work.
                string u = frm.DataSources.UserDataSources.Item("sqluser").Value;
                string p = frm.DataSources.UserDataSources.Item("sqlpass").Value;
                // Blank or whitespace-only input stops here with a message and leaves the form
                // open for another try. The values are checked but not trimmed, so surrounding
                // spaces are kept in the login.
                if (u.Trim() == "" || p.Trim() == "")
                {
                    // The second argument makes button 1 the default. No captions are passed, so
                    // the box shows only its standard button.
                    SBO.MessageBox("Specificare utente e password",1);
                    // Returning true and leaving BubbleEvent alone lets SAP finish the OK press
                    // normally. Nothing in this branch closes the form, so the user can correct
                    // the fields and press OK again.
                    return true;
                }
                // Example: with server SRV01, company database DB1, user u1 and password p1, the
                // string built next reads Data Source=SRV01;Initial Catalog=DB1;Persist Security
                // Info=True;MultipleActiveResultSets=True;User ID=u1;Password=p1;Connection
                // Timeout=1800.
                string conn_string = "";
                // The server and catalog come from the connected company, so the scripts always
                // run on the company database the client is logged into. Only the SQL login comes
                // from the form. The values are joined as plain text, so a ';' in the user or
                // password would change the connection string.
                conn_string = "Data Source=" + compa.Server + ";"
                                + "Initial Catalog=" + compa.CompanyDB + ";"
                                + "Persist Security Info=True;MultipleActiveResultSets=True;"
                                + "User ID=" + u + ";"
                                + "Password="+ p + ";"
                                + "Connection Timeout=1800";
                // This connection is used both to create the configuration table and, through
                // InitDB, for every retail script that follows.
                Microsoft.Practices.EnterpriseLibrary.Data.Database retail_db = new SqlDatabase(conn_string);
                // The configuration table script must run before setValue below, because the
                // credentials are stored in the table it builds.
                string sql = DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.PELBEVO_Config.sql");
                // ItemEventManager has no try around this or the later steps. If the configuration
                // script throws, the exception leaves the handler before setValue, so no
                // credentials are stored, neither Adegua method runs and the form stays open.
                int result = retail_db.ExecuteNonQuery(CommandType.Text, sql);
                // The credentials are saved before any structure work. A later script failure
                // therefore still leaves them stored for the rest of the add-on.
                PELBEVO_Config.GetInstance().setValue("DBUser", u);
                // The password passed here is the same untrimmed value that went into the
                // connection string, so what is stored matches what was used to log in.
                PELBEVO_Config.GetInstance().setValue("DBPassword", p);
                // initdb wraps retail_db. Every CheckStructureTable and ExecuteQuery in
                // AdeguaRetailDB goes through it, and AdeguaCommonDB derives its own connection
                // string from initdb.AppDatabase. Changing the login here therefore changes it for
                // both databases.
                BelvaTro.Common.Data.InitDB initdb = new InitDB(retail_db);
                // Until AdeguaCommonDB ends, this is the only status text set by the handler. It
                // is shown with bmt_Short, so it can disappear long before the scripts finish.
                SBO.StatusBar.SetText("Inizializzazione tabelle SAP", BoMessageTime.bmt_Short, BoStatusBarMessageType.smt_Warning);
                // The retail structure comes first and the common database second. AdeguaCommonDB
                // derives its connection from the same InitDB, so both use one login.
                AdeguaRetailDB(initdb);
                // Runs even when AdeguaRetailDB did nothing because its configuration check
                // failed.
                AdeguaCommonDB(initdb);
                // The client has to restart to load the new structure; the form is closed only
                // after the user acknowledges this.
                SBO.MessageBox("Chiudere e riaprire SAP",1);
                // Reached only when every step above returned without throwing. An exception
                // anywhere in the branch skips both the restart message and this Close, so the
                // form stays on screen.
                frm.Close();
            
            }
            // Always true with BubbleEvent left untouched, so SAP goes on processing every item
            // event of the init form, including the OK press handled above.
            return true;
        }

        /// <summary>
        /// The credential form is not loaded through this entry point. ChkConfigExist loads it from
        /// the embedded layout when its configuration check fails.
        /// </summary>
        public bool LoadMyForm()
        {
            // false tells the caller that no form was loaded here.
            return false;
        }
        
        /// <summary>
        /// Any menu event routed here asks for confirmation before the click is processed
        /// (BeforeAction). Building then runs on a separate thread.
        /// </summary>
        public bool MenuEventManager(ref MenuEvent pVal, ref bool BubbleEvent)
        {

            // A menu click reaches the handler once before and once after the action. Acting only
            // on the before pass keeps the prompt to one per click.
            if (pVal.BeforeAction )
            {

                // Button 1 is "Si". Any other answer, or closing the box, starts nothing.
                if (SBO.MessageBox("Inizializzare il DB per l'add-on di BelvaTro?",2,"Si","No") == 1)
                {
                    // This is a plain foreground thread with no handle kept. Opening the menu
                    // again while one run is active starts a second run in parallel.
                    Thread dbStructurecreation = new Thread(new ThreadStart(createDBStructure));
                    // The handler returns at once and createDBStructure runs off the UI thread.
                    // The user can keep working in the client, and can reach the menu again, while
                    // the classes build their objects.
                    dbStructurecreation.Start();

                }

            }

            // false is returned whatever the answer was, and BubbleEvent keeps the value it
            // arrived with.
            return false;
        }
        /// <summary>
        /// Adds the menu entry under the top menu "8192". Exists prevents a duplicate entry when
        /// this runs again in the same session.
        /// </summary>
        private void createMenu()
        {
            try
            {
                

                // The Menus object holds the children of the parent entry, so Exists and Add below
                // act only on that one level.
                SAPbouiCOM.Menus oMenuItem;
                // If looking up the parent entry throws, the catch below handles it and no entry
                // is added. The rest of SetDatiGenerali has already run by then.
                oMenuItem = SBO.Menus.Item("8192").SubMenus;
                // The UID GestInitDB is used both for this check and for the Add below. If it
                // changes, both must change together, or a second entry could be added in the same
                // session.
                if (!oMenuItem.Exists("GestInitDB")) { 
                    // Count + 1 places the entry after the current last item of that submenu.
                    oMenuItem.Add("GestInitDB", "Inizializzatore DB per Add-On BelvaTro", BoMenuType.mt_STRING, oMenuItem.Count + 1);
                }
            }
            catch (Exception ex)
            {
                // A failure while adding the menu only goes to the debug output and the log; the
                // add-on keeps running without the entry.
                System.Diagnostics.Debug.Print(ex.Message);
                System.Diagnostics.Debug.Print(ex.StackTrace);
                // The Debug.Print calls are compiled only into debug builds. In a release build
                // this logger call is the only trace of the failure.
                Utils.logger.WriteException(ex, TraceEventType.Error);
            }
        }

        /// <summary>
        /// Asks every registered event class to build its own database objects. One class failing
        /// is logged and the loop goes on with the next.
        /// </summary>
        private void createDBStructure()
        {
            try
            {
                // This class's own step runs first; it returns true and has no side effects.
                InitDB();
                // getAllClass may include this instance, so its InitDB can run again inside the
                // loop.
                Dictionary<ISAPEvent, ISAPEvent> dict = oEventMng.getAllClass();
                // Starting at 1 rather than 0 means the first message already leaves out the class
                // that has just finished.
                int cnt = 1;
                // Iterates the keys only, in dictionary order, which is not guaranteed to be the
                // registration order. No class may depend on another class having built its
                // objects first.
                foreach (ISAPEvent cobject in dict.Keys)
                {
                    // DoEvents and the status bar update sit inside this try as well. An error
                    // from the UI calls on one step is therefore handled like a failing class:
                    // logged, with the loop going on.
                    try
                    {
                        // Pumps pending Windows messages around each step. This is meant to let
                        // the status bar update while the loop runs.
                        System.Windows.Forms.Application.DoEvents();
                        // The bool that each class returns is ignored. A class that returns false
                        // is counted as finished exactly like one that returns true.
                        cobject.InitDB();
                        // Shows how many classes remain after this one. Example: with 5 classes,
                        // the first success shows 4 and the last shows 0. A class that throws
                        // skips both the message and the increment, so the count then stays higher
                        // than the real remainder.
                        SBO.StatusBar.SetText("Strutture da esaminare: " + (dict.Count - cnt).ToString(), BoMessageTime.bmt_Long, BoStatusBarMessageType.smt_Warning);
                        cnt++;
                        System.Windows.Forms.Application.DoEvents();
                    }
                    catch (Exception ex)
                    {
                        // The exception is only logged. No user message is shown, and the final
                        // success text below still appears.
                        Utils.logger.WriteException(ex, TraceEventType.Error);
                        
                    }
                    
                }

                // Reached even if some classes failed, because their exceptions were handled
                // inside the loop.
                SBO.StatusBar.SetText("Struttura DB creata correttamente", BoMessageTime.bmt_Short, BoStatusBarMessageType.smt_Success);
            }
            catch (Exception ex)
            {
                // Catches anything thrown outside the per-class try, such as a failing getAllClass
                // or a failing final status bar call. In that case the success message is not
                // shown and only the log records the error.
                Utils.logger.WriteException(ex, TraceEventType.Error);
            }
        
        }


        /// <summary>
        /// Returns true when the configuration table can be read through DI API. Otherwise it opens
        /// the credential form and returns false, so callers must treat false as "wait for the
        /// user".
        /// </summary>
        public bool ChkConfigExist()
        {
            // Starts false, so only a DoQuery call that returns without an exception can make the
            // method report success.
            bool isInit = false;
            // The recordset comes from the DI API company object, so this check uses the add-on's
            // company session, not the SQL login collected by the init form.
            SAPbobsCOM.Recordset oRS = (SAPbobsCOM.Recordset)compa.GetBusinessObject(BoObjectTypes.BoRecordset);
            try
            {
                // Any exception counts as "not initialised": a missing table, a missing permission
                // or a lost connection alike. The rows returned are not looked at, so an empty
                // table still counts as initialised.
                oRS.DoQuery("Select top 1 * from Pelbevo_Config2");
                isInit = true;
            }
            catch (Exception ex)
            {
                // The exception is discarded without logging. Reaching this line is itself the
                // signal that opens the credential form below.
                isInit = false;
            }
            // The recordset is a COM object. It is released explicitly, and the collection runs
            // after the reference is dropped, so the DI API handle is freed before a form is
            // opened.
            if (System.Runtime.InteropServices.Marshal.IsComObject(oRS)) System.Runtime.InteropServices.Marshal.ReleaseComObject(oRS);
            oRS = null;
            GC.Collect();
            
            // The init form is touched only when the check fails. A successful check leaves any
            // init form already on screen alone and returns true.
            if (!isInit)
            {

                // UI API form UIDs must be unique. An "init" form left open is closed before the
                // one from the resource is loaded under the same UID.
                if (Utils.FormExist("init", SBO))
                {
                    // FormExist is checked first, so Forms.Item is called only for a UID that is
                    // currently open.
                    SBO.Forms.Item("init").Close();
                }
                
                // The form layout is the embedded "Form.init.srf" in this assembly. The code below
                // needs its items "sqluser" and "sqlpass".
                Utils.LoadFromManifestXML(Assembly.GetAssembly(this.GetType()), "Form.init.srf", SBO);
                // The lookup by UID init succeeds only if the layout in Form.init.srf gives its
                // form that UID. The close above relies on the same UID.
                Form frm = SBO.Forms.Item("init");
                Utils.CentraForm(frm, SBO);
                // The user name data source holds at most 15 characters and the password at most
                // 100. Longer entries cannot reach ItemEventManager.
                frm.DataSources.UserDataSources.Add("sqluser", BoDataType.dt_SHORT_TEXT, 15);
                // The UIDs sqluser and sqlpass here are the keys ItemEventManager reads. Renaming
                // one side needs the other renamed as well.
                frm.DataSources.UserDataSources.Add("sqlpass", BoDataType.dt_SHORT_TEXT, 100);
                // The variable p is reused for the password box below. Specific returns the
                // EditText behind each item, which is what gives access to DataBind.
                EditText p = (EditText)frm.Items.Item("sqluser").Specific;
                // Binding the edit boxes to the data sources is what makes the typed values
                // readable through UserDataSources in ItemEventManager.
                p.DataBind.SetBound(true, "", "sqluser");
                p = (EditText)frm.Items.Item("sqlpass").Specific;
                p.DataBind.SetBound(true, "", "sqlpass");
                
                // Shown only after the data sources are bound, so the user cannot type into
                // unbound fields.
                frm.Visible = true;
            }
            // The result reflects only the query above. Errors while loading or binding the form
            // are not caught in this method and reach the caller as exceptions.
            return isInit;
        }

        /// <summary>
        /// Creates or adjusts every retail table, view, procedure, function and trigger in the
        /// company database, then loads default rows. Nothing runs unless ChkConfigExist returns
        /// true.
        /// </summary>
        public void AdeguaRetailDB(InitDB initdb)
        {
            // When this is false, the credential form has just been opened and the method returns
            // with no changes. The structure is built on the next confirmed run.
            bool dbIsInit = ChkConfigExist();
            
            if (dbIsInit)
            {

                
                // Scripts run strictly in the order written. Views, procedures and triggers come
                // after the tables. Keep a new object's script after the scripts of the tables it
                // reads or is attached to.
                initdb.CheckStructureTable("NumTableFields", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.NumTableFields.sql"), false);

                //SYS_LOG Retail
                initdb.CheckStructureTable("SYS_LOG", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.SYS_LOG.sql"), true);

            


                //Retail adeguamento campi
                initdb.CheckStructureTable("PELBEVO_ATTACHCTG", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.PELBEVO_ATTACHCTG.sql"));
                // Calls differ only by the optional boolean third argument. Its effect lies in
                // InitDB.CheckStructureTable, so keep each call's flag as it is when moving or
                // copying lines.
                initdb.CheckStructureTable("PELBEVO_ATTACHMENT", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.PELBEVO_ATTACHMENT.sql"));
                // Each LoadScriptDB call passes Assembly.GetExecutingAssembly, which is the
                // assembly containing this class. Every DBScript resource named here must
                // therefore be embedded in this project under that exact name.
                initdb.CheckStructureTable("PELBEVO_BARCODE", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.PELBEVO_BARCODE.sql"));
                // No call in this list has its own try. If CheckStructureTable lets an exception
                // out, the remaining objects, the default data and the call to AdeguaCommonDB in
                // ItemEventManager are all skipped, while the stored credentials remain.
                initdb.CheckStructureTable("PELBEVO_CARA01", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.PELBEVO_CARA01.sql"));
                initdb.CheckStructureTable("PELBEVO_CARA02", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.PELBEVO_CARA02.sql"));
                initdb.CheckStructureTable("PELBEVO_CARA03", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.PELBEVO_CARA03.sql"));
                initdb.CheckStructureTable("PELBEVO_CARA04", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.PELBEVO_CARA04.sql"));
                initdb.CheckStructureTable("PELBEVO_CARA05", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.PELBEVO_CARA05.sql"));
                initdb.CheckStructureTable("PELBEVO_CARA06", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.PELBEVO_CARA06.sql"));
                // The sixteen PELBEVO_CARA tables, 01 to 16, each have a Contatore_CARA script of
                // the same number in the trigger section near the end. That section must stay
                // below them.
                initdb.CheckStructureTable("PELBEVO_CARA07", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.PELBEVO_CARA07.sql"));
                initdb.CheckStructureTable("PELBEVO_CARA08", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.PELBEVO_CARA08.sql"));
                initdb.CheckStructureTable("PELBEVO_CARA09", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.PELBEVO_CARA09.sql"));
                initdb.CheckStructureTable("PELBEVO_CARA10", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.PELBEVO_CARA10.sql"));
                initdb.CheckStructureTable("PELBEVO_CARA11", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.PELBEVO_CARA11.sql"));
                initdb.CheckStructureTable("PELBEVO_CARA12", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.PELBEVO_CARA12.sql"));
                initdb.CheckStructureTable("PELBEVO_CARA13", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.PELBEVO_CARA13.sql"));
                initdb.CheckStructureTable("PELBEVO_CARA14", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.PELBEVO_CARA14.sql"));
                initdb.CheckStructureTable("PELBEVO_CARA15", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.PELBEVO_CARA15.sql"));
                initdb.CheckStructureTable("PELBEVO_CARA16", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.PELBEVO_CARA16.sql"));
                initdb.CheckStructureTable("PELBEVO_CARA_LOG", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.PELBEVO_CARA_LOG.sql"));
                // PELBEVO_CARA_DESC is paired with Contatore_CARA_DESC, one of the last scripts in
                // the trigger section.
                initdb.CheckStructureTable("PELBEVO_CARA_DESC", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.PELBEVO_CARA_DESC.sql"));
                initdb.CheckStructureTable("PELBEVO_CARAALL", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.PELBEVO_CARAALL.sql"));
                // PELBEVO_CARD is checked here, long before Contatore_PELBEVO_CARD and the three
                // CARDFROMBP scripts near the end of the method.
                initdb.CheckStructureTable("PELBEVO_CARD", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.PELBEVO_CARD.sql"));
                initdb.CheckStructureTable("PELBEVO_CARD_FIDOSTORICO", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.PELBEVO_CARD_FIDOSTORICO.sql"));
                // As with the CARA tables, PELBEVO_CARDMIS01 to 08 each have a matching
                // Contatore_CARDMIS script, eight in all, further down.
                initdb.CheckStructureTable("PELBEVO_CARDMIS01", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.PELBEVO_CARDMIS01.sql"));
                initdb.CheckStructureTable("PELBEVO_CARDMIS02", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.PELBEVO_CARDMIS02.sql"));
                initdb.CheckStructureTable("PELBEVO_CARDMIS03", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.PELBEVO_CARDMIS03.sql"));
                initdb.CheckStructureTable("PELBEVO_CARDMIS04", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.PELBEVO_CARDMIS04.sql"));
                initdb.CheckStructureTable("PELBEVO_CARDMIS05", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.PELBEVO_CARDMIS05.sql"));
                initdb.CheckStructureTable("PELBEVO_CARDMIS06", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.PELBEVO_CARDMIS06.sql"));
                initdb.CheckStructureTable("PELBEVO_CARDMIS07", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.PELBEVO_CARDMIS07.sql"));
                initdb.CheckStructureTable("PELBEVO_CARDMIS08", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.PELBEVO_CARDMIS08.sql"));
                initdb.CheckStructureTable("PELBEVO_RETAIL_USER_PWD", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.PELBEVO_RETAIL_USER_PWD.sql"));
                // PELBEVO_CARD_RANGE and PELBEVO_CARD_TIPO are each paired with a Contatore_
                // script in the trigger section.
                initdb.CheckStructureTable("PELBEVO_CARD_RANGE", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.PELBEVO_CARD_RANGE.sql"));
                initdb.CheckStructureTable("PELBEVO_CARD_TIPO", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.PELBEVO_CARD_TIPO.sql"));
                // PELBEVO_CONDPAG later gets both its Contatore_ script and the default rows from
                // PELBEVO_CONDPAG_RIGHE. Both come after the full table list.
                initdb.CheckStructureTable("PELBEVO_CONDPAG", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.PELBEVO_CONDPAG.sql"));
                initdb.CheckStructureTable("PELBEVO_COUNTRYISOCODE", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.PELBEVO_COUNTRYISOCODE.sql"));
                initdb.CheckStructureTable("PELBEVO_COUNTRYISOCODE_RIGHE", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.PELBEVO_COUNTRYISOCODE_RIGHE.sql"));
                initdb.CheckStructureTable("PELBEVO_CVIS_T", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.PELBEVO_CVIS_T.sql"));
                initdb.CheckStructureTable("PELBEVO_CVIS_R", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.PELBEVO_CVIS_R.sql"));
                // PELBEVO_IMPOSTAACCRIM is paired with Contatore_PELBEVO_IMPOSTAACCRIM in the
                // trigger section.
                initdb.CheckStructureTable("PELBEVO_IMPOSTAACCRIM", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.PELBEVO_IMPOSTAACCRIM.sql"));
                initdb.CheckStructureTable("PELBEVO_ITM1_S1", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.PELBEVO_ITM1_S1.sql"));
                // PELBEVO_ITM1_TG_S1 is paired with Contatore_PELBEVO_ITM1_TG_S1 among the later
                // trigger scripts.
                initdb.CheckStructureTable("PELBEVO_ITM1_TG_S1", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.PELBEVO_ITM1_TG_S1.sql"));
                
                // PELBEVO_NLOG is checked here. TmSp_PELBEVO_NLOG, which shares its name, runs
                // much later among the procedure scripts.
                initdb.CheckStructureTable("PELBEVO_NLOG", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.PELBEVO_NLOG.sql"));
                initdb.CheckStructureTable("PELBEVO_OITB_S1", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.PELBEVO_OITB_S1.sql"));
                initdb.CheckStructureTable("PELBEVO_OITM_S1", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.PELBEVO_OITM_S1.sql"));
               
                // This is a plain query run in the middle of the table scripts, not a structure
                // check. It runs right after PELBEVO_OITM_S1 is checked and before the tables that
                // follow, on every upgrade.
                initdb.ExecuteQuery(DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.PELBEVO_OITM_S1_QRY.sql"));
                // PELBEVO_OWHS_S1 comes before TRG_PELBEVO_OWHS_S1 in the trigger section. A
                // different script with that same object name is also checked on BELVATRO_COMMON
                // in AdeguaCommonDB.
                initdb.CheckStructureTable("PELBEVO_OWHS_S1", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.PELBEVO_OWHS_S1.sql"));
                // PELBEVO_PACKUPDATE is checked here, well before PELBEVO_SP_CLEAR_PACKUPD, which
                // runs among the procedure scripts.
                initdb.CheckStructureTable("PELBEVO_PACKUPDATE", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.PELBEVO_PACKUPDATE.sql"));
                initdb.CheckStructureTable("PELBEVO_PLUGINS", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.PELBEVO_PLUGINS.sql"));
                // PELBEVO_PROMO_RETAIL, PELBEVO_PROMO_COMBO and PELBEVO_PROMO_MULTIBUONO each have
                // a Contatore_ script later in this method.
                initdb.CheckStructureTable("PELBEVO_PROMO_RETAIL", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.PELBEVO_PROMO_RETAIL.sql"));
                // PELBEVO_PROMO_DESC receives its default rows from PELBEVO_PROMO_DESC_RIGHE,
                // which runs after all structure checks.
                initdb.CheckStructureTable("PELBEVO_PROMO_DESC", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.PELBEVO_PROMO_DESC.sql"));
                initdb.CheckStructureTable("PELBEVO_PROMO_BUONI", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.PELBEVO_PROMO_BUONI.sql"));
                initdb.CheckStructureTable("PELBEVO_PROMO_COMBO", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.PELBEVO_PROMO_COMBO.sql"));
                initdb.CheckStructureTable("PELBEVO_PROMO_MULTIBUONO", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.PELBEVO_PROMO_MULTIBUONO.sql"));
                initdb.CheckStructureTable("PELBEVO_PROMO_BUONI_DETAIL", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.PELBEVO_PROMO_BUONI_DETAIL.sql"));
                // PELBEVO_PROP is paired with Contatore_PELBEVO_PROP in the trigger section.
                initdb.CheckStructureTable("PELBEVO_PROP", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.PELBEVO_PROP.sql"));
                // PELBEVO_RETAIL_AUT receives its default rows from PELBEVO_RETAIL_AUT_RIGHE at
                // the end of this method.
                initdb.CheckStructureTable("PELBEVO_RETAIL_AUT", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.PELBEVO_RETAIL_AUT.sql"));
                initdb.CheckStructureTable("PELBEVO_RETAIL_DAY", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.PELBEVO_RETAIL_DAY.sql"));
                initdb.CheckStructureTable("PELBEVO_RETAIL_DAY_EXT", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.PELBEVO_RETAIL_DAY_EXT.sql"));
                initdb.CheckStructureTable("PELBEVO_RETAIL_DAY_DETAIL", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.PELBEVO_RETAIL_DAY_DETAIL.sql"));
                initdb.CheckStructureTable("PELBEVO_RETAIL_DAY_DETAIL_RT", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.PELBEVO_RETAIL_DAY_DETAIL_RT.sql"));
                initdb.CheckStructureTable("PELBEVO_RETAIL_DAY_DOCTOTAL", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.PELBEVO_RETAIL_DAY_DOCTOTAL.sql"));
                initdb.CheckStructureTable("PELBEVO_RETAIL_DAY_FILE_NONINVIATI_RT", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.PELBEVO_RETAIL_DAY_FILE_NONINVIATI_RT.sql"));
                initdb.CheckStructureTable("PELBEVO_RETAIL_DAY_FILE_NONINVIATI_DETAIL_RT", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.PELBEVO_RETAIL_DAY_FILE_NONINVIATI_DETAIL_RT.sql"));
                initdb.CheckStructureTable("PELBEVO_RETAIL_DAY_INCASSI_VENDITE", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.PELBEVO_RETAIL_DAY_INCASSI_VENDITE.sql"));
                initdb.CheckStructureTable("PELBEVO_RETAIL_DAY_DETAIL_TIPO_RT", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.PELBEVO_RETAIL_DAY_DETAIL_TIPO_RT.sql"));
                // PELBEVO_RETAIL_USER is checked well after PELBEVO_RETAIL_USER_PWD near the top.
                // Each of the two, along with PELBEVO_RETAILUSER_AUT, is checked before the
                // trigger section that holds Contatore_PELBEVO_RETAIL_USER.
                initdb.CheckStructureTable("PELBEVO_RETAIL_USER", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.PELBEVO_RETAIL_USER.sql"));

                initdb.CheckStructureTable("SYS_RETAIL_USER_PWDLOG", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.SYS_RETAIL_USER_PWDLOG.sql"));

                // PELBEVO_RETAIL_WHS is paired with Contatore_PELBEVO_RETAIL_WHS later on.
                initdb.CheckStructureTable("PELBEVO_RETAIL_WHS", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.PELBEVO_RETAIL_WHS.sql"));
                // PELBEVO_RETAIL_WHSGIAC is the table whose data is touched by the
                // PELBEVO_RETAIL_WHSGIAC_MIGRATION script among the default data at the end.
                initdb.CheckStructureTable("PELBEVO_RETAIL_WHSGIAC", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.PELBEVO_RETAIL_WHSGIAC.sql"));
                initdb.CheckStructureTable("PELBEVO_RETAIL_DEPARTMENT", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.PELBEVO_RETAIL_DEPARTMENT.sql"));
                initdb.CheckStructureTable("PELBEVO_RETAILUSER_AUT", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.PELBEVO_RETAILUSER_AUT.sql"));
                initdb.CheckStructureTable("PELBEVO_RETAILUSER_AUTONE", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.PELBEVO_RETAILUSER_AUTONE.sql"));
                // PELBEVO_RFID_BARCODE, PELBEVO_SERV_BP and PELBEVO_SERV_ITB each have a
                // Contatore_ script in the trigger section.
                initdb.CheckStructureTable("PELBEVO_RFID_BARCODE", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.PELBEVO_RFID_BARCODE.sql"));
                initdb.CheckStructureTable("PELBEVO_SERV_BP", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.PELBEVO_SERV_BP.sql"));
                initdb.CheckStructureTable("PELBEVO_SERV_ITB", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.PELBEVO_SERV_ITB.sql"));
                initdb.CheckStructureTable("PELBEVO_SOFTONE", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.PELBEVO_SOFTONE.sql"));

                // The four PELBEVO_SVEDETT tables, T, R, GRUPPO and SCA, each have a Contatore_
                // script later. Each of those scripts runs after all four tables are checked.
                initdb.CheckStructureTable("PELBEVO_SVEDETT_T", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.PELBEVO_SVEDETT_T.sql"));
                initdb.CheckStructureTable("PELBEVO_SVEDETT_R", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.PELBEVO_SVEDETT_R.sql"));
                initdb.CheckStructureTable("PELBEVO_SVEDETT_GRUPPO", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.PELBEVO_SVEDETT_GRUPPO.sql"));
                initdb.CheckStructureTable("PELBEVO_SVEDETT_SCA", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.PELBEVO_SVEDETT_SCA.sql"));

                // Uses the third argument, unlike most of its neighbours. Its default rows are
                // loaded later from PELBEVO_TABLELIST_RIGHE.
                initdb.CheckStructureTable("PELBEVO_TABLELIST", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.PELBEVO_TABLELIST.sql"), true);
                initdb.CheckStructureTable("PELBEVO_TMPBCODE", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.PELBEVO_TMPBCODE.sql"));
                initdb.CheckStructureTable("PELBEVO_VEN_T", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.PELBEVO_VEN_T.sql"));
                initdb.CheckStructureTable("PELBEVO_VEN_R", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.PELBEVO_VEN_R.sql"));
                initdb.CheckStructureTable("PELBEVO_VEN_P", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.PELBEVO_VEN_P.sql"));
                initdb.CheckStructureTable("PELBEVO_VEN_F", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.PELBEVO_VEN_F.sql"));
                initdb.CheckStructureTable("PELBEVO_VEN_S", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.PELBEVO_VEN_S.sql"));

                initdb.CheckStructureTable("PELBEVO_VENPAG_T", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.PELBEVO_VENPAG_T.sql"));
                initdb.CheckStructureTable("PELBEVO_VENPAG_P", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.PELBEVO_VENPAG_P.sql"));
                initdb.CheckStructureTable("PELBEVO_VEN_CAURIGA", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.PELBEVO_VEN_CAURIGA.sql"));
                // PELBEVO_BARCODE_SERIE is paired with Contatore_Barcode_Serie, near the end of
                // the trigger section.
                initdb.CheckStructureTable("PELBEVO_BARCODE_SERIE", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.PELBEVO_BARCODE_SERIE.sql"));
                // Only PELBEVO_ARROTONDAMENTO_T, not its _R partner, has a Contatore_ script in
                // the trigger section.
                initdb.CheckStructureTable("PELBEVO_ARROTONDAMENTO_T", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.PELBEVO_ARROTONDAMENTO_T.sql"));
                initdb.CheckStructureTable("PELBEVO_ARROTONDAMENTO_R", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.PELBEVO_ARROTONDAMENTO_R.sql"));
                initdb.CheckStructureTable("PELBEVO_SEMAFORO_AGGMAG", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.PELBEVO_SEMAFORO_AGGMAG.sql"));
                initdb.CheckStructureTable("PELBEVO_GIFTCARD", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.PELBEVO_GIFTCARD.sql"));
                initdb.CheckStructureTable("PELBEVO_GIFTCARD_MOV", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.PELBEVO_GIFTCARD_MOV.sql"));
                initdb.CheckStructureTable("PELBEVO_GIFTCARD_P", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.PELBEVO_GIFTCARD_P.sql"));
                initdb.CheckStructureTable("PELBEVO_GIFTCARD_CFG", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.PELBEVO_GIFTCARD_CFG.sql"));
                initdb.CheckStructureTable("PELBEVO_GIFTCARD_TIPO", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.PELBEVO_GIFTCARD_TIPO.sql"));
                initdb.CheckStructureTable("PELBEVO_FIDELITY_MOV", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.PELBEVO_FIDELITY_MOV.sql"));
                // SYS_FIDELITY_CFG receives its default rows from SYS_FIDELITY_CFG_RIGHE after all
                // structure checks.
                initdb.CheckStructureTable("SYS_FIDELITY_CFG", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.SYS_FIDELITY_CFG.sql"));
                initdb.CheckStructureTable("PELBEVO_EXPORTED_V", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.PELBEVO_EXPORTED_V.sql"));
                // PELBEVO_TXTLANGUAGE receives its default rows from PELBEVO_TXTLANGUAGE_RIGHE at
                // the end of this method.
                initdb.CheckStructureTable("PELBEVO_TXTLANGUAGE", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.PELBEVO_TXTLANGUAGE.sql"));
                initdb.CheckStructureTable("PELBEVO_CARDMIS_DESC", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.PELBEVO_CARDMIS_DESC.sql"));

                
                // PELBEVO_TABS, TABS_RIGHE and TABS_IMG each have a Contatore_ script among the
                // triggers, in the same order as here.
                initdb.CheckStructureTable("PELBEVO_TABS", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.PELBEVO_TABS.sql"));
                initdb.CheckStructureTable("PELBEVO_TABS_RIGHE", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.PELBEVO_TABS_RIGHE.sql"));
                initdb.CheckStructureTable("PELBEVO_TABS_IMG", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.PELBEVO_TABS_IMG.sql"));

                
                initdb.CheckStructureTable("PELBEVO_DOC_S1", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.PELBEVO_DOC_S1.sql"));
                initdb.CheckStructureTable("PELBEVO_DOC_S1_DRF", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.PELBEVO_DOC_S1_DRF.sql"));
                initdb.CheckStructureTable("PELBEVO_ORDERS_QUEUE", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.PELBEVO_ORDERS_QUEUE.sql"));
                initdb.CheckStructureTable("PELBEVO_AggMagAutoCfg", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.PELBEVO_AggMagAutoCfg.sql"));
                //per retail 2.0
                initdb.CheckStructureTable("PELBEVO_VARIAZIONI_T", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.PELBEVO_VARIAZIONI_T.sql"));
                // Only PELBEVO_VARIAZIONI_T, not this _R script, has a Contatore_ script in the
                // trigger section.
                initdb.CheckStructureTable("PELBEVO_VARIAZIONI_R", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.PELBEVO_VARIAZIONI_R.sql"));
                // This object and ITM1_V, PELBEVO_SVEDETT_T_V and PELBEVO_SVEDETT_R_V below each
                // have a Contatore_ script later in this method.
                initdb.CheckStructureTable("PELBEVO_SVEDETT_GRUPPO_V", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.PELBEVO_SVEDETT_GRUPPO_V.sql"));
                initdb.CheckStructureTable("ITM1_V", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.ITM1_V.sql"));
                initdb.CheckStructureTable("PELBEVO_SVEDETT_T_V", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.PELBEVO_SVEDETT_T_V.sql"));
                initdb.CheckStructureTable("PELBEVO_SVEDETT_R_V", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.PELBEVO_SVEDETT_R_V.sql"));
                initdb.CheckStructureTable("PELBEVO_AgioConc", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.PELBEVO_AgioConc.sql"));
                initdb.CheckStructureTable("PELBEVO_TAXFREE_MIN", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.PELBEVO_TAXFREE_MIN.sql"));
                initdb.CheckStructureTable("PELBEVO_TAXFREE_MIN_RIGHE", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.PELBEVO_TAXFREE_MIN_RIGHE.sql"));
                initdb.CheckStructureTable("PELBEVO_TAXFREE", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.PELBEVO_TAXFREE.sql"));
                // PELBEVO_VEN_R_FTZ is paired with Contatore_PELBEVO_VEN_R_FTZ in the trigger
                // section.
                initdb.CheckStructureTable("PELBEVO_VEN_R_FTZ", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.PELBEVO_VEN_R_FTZ.sql"));
                initdb.CheckStructureTable("SYS_INTERCOMPANY", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.SYS_INTERCOMPANY.sql"));
                initdb.CheckStructureTable("PELBEVO_VENPARK_T", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.PELBEVO_VENPARK_T.sql"));
                initdb.CheckStructureTable("PELBEVO_VENPARK_R", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.PELBEVO_VENPARK_R.sql"));


                
                initdb.CheckStructureTable("PELBEVO_SUITONE_CONF", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.PELBEVO_SUITONE_CONF.sql"));
                // SYS_CLIENTI_FIDELITY is paired with Contatore_SYS_CLIENTI_FIDELITY, one of the
                // last trigger scripts.
                initdb.CheckStructureTable("SYS_CLIENTI_FIDELITY", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.SYS_CLIENTI_FIDELITY.sql"));
                initdb.CheckStructureTable("SYS_CLIENTI_NEGOZI", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.SYS_CLIENTI_NEGOZI.sql"));
                initdb.CheckStructureTable("SYS_RANGE_FIDELITY", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.SYS_RANGE_FIDELITY.sql"));
                initdb.CheckStructureTable("SYS_CLUSTER_FIDELITY", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.SYS_CLUSTER_FIDELITY.sql"));
                // From here to PELBEVO_CAUSALI_TRASF every call passes true as the third argument.
                initdb.CheckStructureTable("ARTICOLI_SOSTITUIBILI", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.ARTICOLI_SOSTITUIBILI.sql"),true);
                initdb.CheckStructureTable("ARTICOLI_SOSTITUIBILI_RIGHE", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.ARTICOLI_SOSTITUIBILI_RIGHE.sql"),true);
                initdb.CheckStructureTable("CLUSTER_BUONI", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.CLUSTER_BUONI.sql"),true);
                initdb.CheckStructureTable("CLUSTER_BUONI_ARTICOLI_ESCLUSI", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.CLUSTER_BUONI_ARTICOLI_ESCLUSI.sql"),true);
                initdb.CheckStructureTable("CLUSTER_BUONI_SCONTO_DATE", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.CLUSTER_BUONI_SCONTO_DATE.sql"),true);
                initdb.CheckStructureTable("CLUSTER_BUONI_SCONTO_MANUALI", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.CLUSTER_BUONI_SCONTO_MANUALI.sql"),true);
                initdb.CheckStructureTable("CLUSTER_VISITA_PREMIATA", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.CLUSTER_VISITA_PREMIATA.sql"),true);
                initdb.CheckStructureTable("CLUSTER_COMBINATE", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.CLUSTER_COMBINATE.sql"),true);
                initdb.CheckStructureTable("CLUSTER_COMBINATE_ARTICOLI_TARGET", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.CLUSTER_COMBINATE_ARTICOLI_TARGET.sql"),true);
                initdb.CheckStructureTable("CLUSTER_CUSTOM", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.CLUSTER_CUSTOM.sql"),true);
                initdb.CheckStructureTable("CLUSTER_OMAGGI", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.CLUSTER_OMAGGI.sql"),true);
                initdb.CheckStructureTable("CLUSTER_OMAGGI_ARTICOLI_ESCLUSI", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.CLUSTER_OMAGGI_ARTICOLI_ESCLUSI.sql"),true);
                initdb.CheckStructureTable("CLUSTER_PREZZI", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.CLUSTER_PREZZI.sql"),true);
                initdb.CheckStructureTable("CLUSTER_PREZZI_ARTICOLI_ESCLUSI", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.CLUSTER_PREZZI_ARTICOLI_ESCLUSI.sql"),true);
                initdb.CheckStructureTable("CLUSTER_PREZZI_RIGA", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.CLUSTER_PREZZI_RIGA.sql"),true);
                initdb.CheckStructureTable("CLUSTER_SCONTI", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.CLUSTER_SCONTI.sql"),true);
                initdb.CheckStructureTable("CLUSTER_SCONTI_ARTICOLI_ESCLUSI", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.CLUSTER_SCONTI_ARTICOLI_ESCLUSI.sql"),true);
                initdb.CheckStructureTable("CLUSTER_SCONTI_PROGRESSIVI_RIGA", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.CLUSTER_SCONTI_PROGRESSIVI_RIGA.sql"),true);
                initdb.CheckStructureTable("CLUSTER_SCONTI_RIGA", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.CLUSTER_SCONTI_RIGA.sql"),true);
                initdb.CheckStructureTable("PROMOZIONE", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.PROMOZIONE.sql"),true);
                initdb.CheckStructureTable("CLUSTERSFIDELITY_PROMOZIONE", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.CLUSTERSFIDELITY_PROMOZIONE.sql"),true);
                initdb.CheckStructureTable("FLAG_OPTION", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.FLAG_OPTION.sql"),true);
                initdb.CheckStructureTable("CONTRIBUTO_OMAGGI", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.CONTRIBUTO_OMAGGI.sql"),true);
                initdb.CheckStructureTable("MESSAGGI_DOC", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.MESSAGGI_DOC.sql"),true);
                initdb.CheckStructureTable("PELBEVO_CAUSALI_TRASF", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.PELBEVO_CAUSALI_TRASF.sql"),true);
                // From here down to PELBEVO_TMP_REP_VENDETT the calls follow name order and pass
                // no third argument. In this stretch an _R script runs before its _T script, as
                // with PELBEVO_INVENTARIO, PELBEVO_LISTA and PELBEVO_RIPARAZIONI. On a fresh
                // database an _R script therefore cannot rely on its _T table already being there.
                initdb.CheckStructureTable("4S_DARISCONTRARE_R", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.4S_DARISCONTRARE_R.sql"));
                initdb.CheckStructureTable("4S_DA_RISCONTRARE", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.4S_DA_RISCONTRARE.sql"));
                initdb.CheckStructureTable("4S_RISCONTRATI", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.4S_RISCONTRATI.sql"));
                initdb.CheckStructureTable("PELBEVO_ANALISI_GIORNATA", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.PELBEVO_ANALISI_GIORNATA.sql"));
                // PELBEVO_CAMPACQU is checked here. Its Contatore_ script runs in the trigger
                // section.
                initdb.CheckStructureTable("PELBEVO_CAMPACQU", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.PELBEVO_CAMPACQU.sql"));
                initdb.CheckStructureTable("PELBEVO_CAUSALI_ANN", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.PELBEVO_CAUSALI_ANN.sql"));
                initdb.CheckStructureTable("PELBEVO_CAUSALI_DOC", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.PELBEVO_CAUSALI_DOC.sql"));
                initdb.CheckStructureTable("PELBEVO_COLLEZIONE_T", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.PELBEVO_COLLEZIONE_T.sql"));
                initdb.CheckStructureTable("PELBEVO_DBCONFIG", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.PELBEVO_DBCONFIG.sql"));
                initdb.CheckStructureTable("PELBEVO_DOCMIS", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.PELBEVO_DOCMIS.sql"));
                initdb.CheckStructureTable("PELBEVO_DOCMIS_LISTE", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.PELBEVO_DOCMIS_LISTE.sql"));
                initdb.CheckStructureTable("PELBEVO_GIFTCARD_USED", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.PELBEVO_GIFTCARD_USED.sql"));
                initdb.CheckStructureTable("PELBEVO_HOSTCONFIG", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.PELBEVO_HOSTCONFIG.sql"));
                initdb.CheckStructureTable("PELBEVO_INVENTARIO_D", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.PELBEVO_INVENTARIO_D.sql"));
                initdb.CheckStructureTable("PELBEVO_INVENTARIO_IMP", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.PELBEVO_INVENTARIO_IMP.sql"));
                initdb.CheckStructureTable("PELBEVO_INVENTARIO_R", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.PELBEVO_INVENTARIO_R.sql"));
                initdb.CheckStructureTable("PELBEVO_INVENTARIO_T", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.PELBEVO_INVENTARIO_T.sql"));
                initdb.CheckStructureTable("PELBEVO_LAYOUT", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.PELBEVO_LAYOUT.sql"));
                initdb.CheckStructureTable("PELBEVO_LISTA_R", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.PELBEVO_LISTA_R.sql"));
                initdb.CheckStructureTable("PELBEVO_LISTA_T", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.PELBEVO_LISTA_T.sql"));
                initdb.CheckStructureTable("PELBEVO_LISTE", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.PELBEVO_LISTE.sql"));
                initdb.CheckStructureTable("PELBEVO_LISTE_COLLI", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.PELBEVO_LISTE_COLLI.sql"));
                initdb.CheckStructureTable("PELBEVO_MKTG_T", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.PELBEVO_MKTG_T.sql"));
                initdb.CheckStructureTable("PELBEVO_NUMART", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.PELBEVO_NUMART.sql"));
                initdb.CheckStructureTable("PELBEVO_NUMERATE", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.PELBEVO_NUMERATE.sql"));
                initdb.CheckStructureTable("PELBEVO_OINM_ANA", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.PELBEVO_OINM_ANA.sql"));
                initdb.CheckStructureTable("PELBEVO_OWHS_CONDPAG", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.PELBEVO_OWHS_CONDPAG.sql"));
                initdb.CheckStructureTable("PELBEVO_PUNTIFID", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.PELBEVO_PUNTIFID.sql"));
                initdb.CheckStructureTable("PELBEVO_REPORT_H", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.PELBEVO_REPORT_H.sql"));
                initdb.CheckStructureTable("PELBEVO_RIPARAZIONI_CFG", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.PELBEVO_RIPARAZIONI_CFG.sql"));
                initdb.CheckStructureTable("PELBEVO_RIPARAZIONI_R", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.PELBEVO_RIPARAZIONI_R.sql"));
                initdb.CheckStructureTable("PELBEVO_RIPARAZIONI_T", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.PELBEVO_RIPARAZIONI_T.sql"));
                initdb.CheckStructureTable("PELBEVO_TAGLIE", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.PELBEVO_TAGLIE.sql"));
                // The four PELBEVO_TAG_ scripts, OPR, OPT, RIG and TES, each have a Contatore_
                // script in the trigger section.
                initdb.CheckStructureTable("PELBEVO_TAG_OPR", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.PELBEVO_TAG_OPR.sql"));
                initdb.CheckStructureTable("PELBEVO_TAG_OPT", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.PELBEVO_TAG_OPT.sql"));
                initdb.CheckStructureTable("PELBEVO_TAG_RIG", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.PELBEVO_TAG_RIG.sql"));
                initdb.CheckStructureTable("PELBEVO_TAG_TES", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.PELBEVO_TAG_TES.sql"));
                initdb.CheckStructureTable("PELBEVO_TMPCOLLI", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.PELBEVO_TMPCOLLI.sql"));
                initdb.CheckStructureTable("PELBEVO_TMPGIACDETERP", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.PELBEVO_TMPGIACDETERP.sql"));
                initdb.CheckStructureTable("PELBEVO_TMPGIACERP", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.PELBEVO_TMPGIACERP.sql"));
                initdb.CheckStructureTable("PELBEVO_TMP_REP_ARTICOLI", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.PELBEVO_TMP_REP_ARTICOLI.sql"));
                initdb.CheckStructureTable("PELBEVO_TMP_REP_INVENTARIO", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.PELBEVO_TMP_REP_INVENTARIO.sql"));
                initdb.CheckStructureTable("PELBEVO_TMP_REP_VENDETT", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.PELBEVO_TMP_REP_VENDETT.sql"));
                // This call sits after the name-ordered run, so PELBEVO_REPORT_LAYOUT is checked
                // after PELBEVO_TMP_REP_VENDETT rather than next to PELBEVO_REPORT_H. It is paired
                // with Contatore_PELBEVO_REPORT_LAYOUT later.
                initdb.CheckStructureTable("PELBEVO_REPORT_LAYOUT", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.PELBEVO_REPORT_LAYOUT.sql"));
                
                // The views and the procedure below them are checked after all the tables in this
                // list.
                initdb.CheckStructureTable("View_R1E_Articolo", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.View_R1E_Articolo.sql"));
                initdb.CheckStructureTable("View_R1E_Brand", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.View_R1E_Brand.sql"));
                initdb.CheckStructureTable("View_R1E_Cluster", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.View_R1E_Cluster.sql"));
                initdb.CheckStructureTable("View_R1E_GruppoArticolo", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.View_R1E_GruppoArticolo.sql"));
                initdb.CheckStructureTable("View_R1E_GruppoMagazzino", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.View_R1E_GruppoMagazzino.sql"));
                initdb.CheckStructureTable("View_R1E_Nazione", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.View_R1E_Nazione.sql"));
                initdb.CheckStructureTable("View_R1E_Negozio", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.View_R1E_Negozio.sql"));
                initdb.CheckStructureTable("View_R1E_Provincia", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.View_R1E_Provincia.sql"));
                initdb.CheckStructureTable("View_R1E_Regione", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.View_R1E_Regione.sql"));
                initdb.CheckStructureTable("View_R1E_TipoMagazzino", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.View_R1E_TipoMagazzino.sql"));
                // Barcode, Iva and Listini follow the first ten View_R1E_ scripts, which run from
                // Articolo to TipoMagazzino in name order. These three are not placed in name
                // order among them.
                initdb.CheckStructureTable("View_R1E_Barcode", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.View_R1E_Barcode.sql"));                
                initdb.CheckStructureTable("View_R1E_Iva", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.View_R1E_Iva.sql"));
                initdb.CheckStructureTable("View_R1E_Listini", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.View_R1E_Listini.sql"));
                // The first argument names the object to check, and it need not be a table. Here
                // it is a stored procedure, and further down it names functions and triggers.
                initdb.CheckStructureTable("Sp_R1E_PrezzoCorrente", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.Sp_R1E_PrezzoCorrente.sql"));
                // PELBEVO_SP_CLEAR_PACKUPD runs after PELBEVO_PACKUPDATE, which is checked near
                // the top of the list.
                initdb.CheckStructureTable("PELBEVO_SP_CLEAR_PACKUPD", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.PELBEVO_SP_CLEAR_PACKUPD.sql"));
                // This script is loaded from the root "DBScript" folder, not "DBScript.Retail".
                // The resource name must match that path.
                initdb.CheckStructureTable("IsCardValid", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.IsCardValid.sql"));
                initdb.CheckStructureTable("GetVATRate", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.GetVATRate.sql"),true);
                initdb.CheckStructureTable("TmSp_PELBEVO_NLOG", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.TmSp_PELBEVO_NLOG.sql"));
                // GetVATRate2 follows GetVATRate, with TmSp_PELBEVO_NLOG between them. Both VAT
                // scripts pass true, while the script in between passes no third argument.
                initdb.CheckStructureTable("GetVATRate2", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.GetVATRate2.sql"),true);
                initdb.CheckStructureTable("pelbevo_getPrezzoItem", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.pelbevo_getPrezzoItem.sql"), true);
                initdb.CheckStructureTable("PELBEVO_GetCostoMedioAz", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.PELBEVO_GetCostoMedioAz.sql"), true);
                initdb.CheckStructureTable("TmSp_SYS_CONCAT_STRING", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.TmSp_SYS_CONCAT_STRING.sql"), true);
                initdb.CheckStructureTable("TmSp_SYS_GET_ITEMNAME", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.TmSp_SYS_GET_ITEMNAME.sql"), true);
                initdb.CheckStructureTable("TmSp_SYS_GET_ITEMCODE", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.TmSp_SYS_GET_ITEMCODE.sql"), true);
                initdb.CheckStructureTable("TmSp_SYS_GET_REFERENZA", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.TmSp_SYS_GET_REFERENZA.sql"), true);
                initdb.CheckStructureTable("PELBEVO_ARTREPARTO", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.PELBEVO_ARTREPARTO.sql"));
                initdb.CheckStructureTable("PELBEVO_BeforeSyncUpdate", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.PELBEVO_BeforeSyncUpdate.sql"));
                initdb.CheckStructureTable("SYS_ELABORA_COSTI", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.SYS_ELABORA_COSTI.sql"));
                initdb.CheckStructureTable("TmSp_SYS_ADD_CESPITI", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.TmSp_SYS_ADD_CESPITI.sql"));
                // The four TmSp_PELBEVO_CreateRepMovimenti_ scripts run before
                // TmSp_PELBEVO_CreateRepMovimenti at the end of the group. Keep that order if the
                // last one refers to the others.
                initdb.CheckStructureTable("TmSp_PELBEVO_CreateRepMovimenti_vendite", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.TmSp_PELBEVO_CreateRepMovimenti_vendite.sql"));
                initdb.CheckStructureTable("TmSp_PELBEVO_CreateRepMovimenti_liste", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.TmSp_PELBEVO_CreateRepMovimenti_liste.sql"));
                initdb.CheckStructureTable("TmSp_PELBEVO_CreateRepMovimenti_completadati", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.TmSp_PELBEVO_CreateRepMovimenti_completadati.sql"));
                initdb.CheckStructureTable("TmSp_PELBEVO_CreateRepMovimenti_doc", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.TmSp_PELBEVO_CreateRepMovimenti_doc.sql"));
                initdb.CheckStructureTable("TmSp_PELBEVO_CreateRepMovimenti", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.TmSp_PELBEVO_CreateRepMovimenti.sql"));
                // PELBEVO_OITM is checked here, far below PELBEVO_OITM_S1 and the query that ran
                // right after that one.
                initdb.CheckStructureTable("PELBEVO_OITM", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.PELBEVO_OITM.sql"));
                // The header and row scripts PELBEVO_DOC_EXT_T and _R run in that order. Both have
                // Contatore_ scripts in the trigger section.
                initdb.CheckStructureTable("PELBEVO_DOC_EXT_T", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.PELBEVO_DOC_EXT_T.sql"));
                initdb.CheckStructureTable("PELBEVO_DOC_EXT_R", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.PELBEVO_DOC_EXT_R.sql"));
                // SYS_GRUPPIMAG is paired with Contatore_SYS_GRUPPIMAG near the end of the trigger
                // section.
                initdb.CheckStructureTable("SYS_GRUPPIMAG", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.SYS_GRUPPIMAG.sql"));
                initdb.CheckStructureTable("SYS_REP_SVEPROMO", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.SYS_REP_SVEPROMO.sql"));
                initdb.CheckStructureTable("TmSp_SYS_REPSTATOAVANZAMENTO", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.TmSp_SYS_REPSTATOAVANZAMENTO.sql"));
                initdb.CheckStructureTable("TmSp_SYS_REPGIACRIPARAZIONE", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.TmSp_SYS_REPGIACRIPARAZIONE.sql"));

                // SYS_NUMERATORI and SYS_NUMERATORI_DOC each have a Contatore_ script, which runs
                // after both tables exist.
                initdb.CheckStructureTable("SYS_NUMERATORI", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.SYS_NUMERATORI.sql"));
                initdb.CheckStructureTable("SYS_NUMERATORI_DOC", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.SYS_NUMERATORI_DOC.sql"));
                initdb.CheckStructureTable("SYS_TESSERE_CFG", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.SYS_TESSERE_CFG.sql"));
                initdb.CheckStructureTable("SYS_TESSERE", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.SYS_TESSERE.sql"));
                initdb.CheckStructureTable("SYS_TESSERASCONTO_TOTALE", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.SYS_TESSERASCONTO_TOTALE.sql"));
                initdb.CheckStructureTable("SYS_CONTABILIZZA_MCE", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.SYS_CONTABILIZZA_MCE.sql"),true);
                initdb.CheckStructureTable("SYS_CONTABILIZZA_MCE_STATO", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.SYS_CONTABILIZZA_MCE_STATO.sql"),true);
                // SYS_CAUSALI_CASSA is paired with Contatore_SYS_CAUSALI_CASSA later on.
                initdb.CheckStructureTable("SYS_CAUSALI_CASSA", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.SYS_CAUSALI_CASSA.sql"),true);
                initdb.CheckStructureTable("SYS_LANGUAGE", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.SYS_LANGUAGE.sql"),true);
                initdb.CheckStructureTable("SYS_LANGUAGE_R", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.SYS_LANGUAGE_R.sql"),true);
                // SYS_getGiacenzaMagazzino passes no third argument, unlike the calls around it.
                initdb.CheckStructureTable("SYS_getGiacenzaMagazzino", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.SYS_getGiacenzaMagazzino.sql"));
                // SYS_CALENDARIO_LISTINI is paired with Contatore_SYS_CALENDARIO_LISTINI, the last
                // trigger script in this method.
                initdb.CheckStructureTable("SYS_CALENDARIO_LISTINI", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.SYS_CALENDARIO_LISTINI.sql"),true);
                initdb.CheckStructureTable("SYS_TIPO_CONTABILIZZAZIONE", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.SYS_TIPO_CONTABILIZZAZIONE.sql"),true);
                initdb.CheckStructureTable("SYS_CONTI_TIPOLOGIA", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.SYS_CONTI_TIPOLOGIA.sql"),true);
                initdb.CheckStructureTable("SYS_DEST_MERCE", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.SYS_DEST_MERCE.sql"),true);
                initdb.CheckStructureTable("SYS_COLLI_NON_PREVISTI", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.SYS_COLLI_NON_PREVISTI.sql"),true);
                
                //Trigger                
                initdb.CheckStructureTable("Contatore_Attachment", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.Trigger.Contatore_Attachment.sql"),true);
                // Trigger scripts come after every table they refer to above. Each call passes
                // true.
                initdb.CheckStructureTable("Contatore_Barcode", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.Trigger.Contatore_Barcode.sql"),true);
                initdb.CheckStructureTable("Contatore_CARA01", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.Trigger.Contatore_CARA01.sql"),true);
                initdb.CheckStructureTable("Contatore_CARA02", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.Trigger.Contatore_CARA02.sql"),true);
                initdb.CheckStructureTable("Contatore_CARA03", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.Trigger.Contatore_CARA03.sql"),true);
                initdb.CheckStructureTable("Contatore_CARA04", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.Trigger.Contatore_CARA04.sql"),true);
                initdb.CheckStructureTable("Contatore_CARA05", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.Trigger.Contatore_CARA05.sql"),true);
                initdb.CheckStructureTable("Contatore_CARA06", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.Trigger.Contatore_CARA06.sql"),true);
                initdb.CheckStructureTable("Contatore_CARA07", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.Trigger.Contatore_CARA07.sql"),true);
                initdb.CheckStructureTable("Contatore_CARA08", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.Trigger.Contatore_CARA08.sql"),true);
                initdb.CheckStructureTable("Contatore_CARA09", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.Trigger.Contatore_CARA09.sql"),true);
                initdb.CheckStructureTable("Contatore_CARA10", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.Trigger.Contatore_CARA10.sql"),true);
                initdb.CheckStructureTable("Contatore_CARA11", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.Trigger.Contatore_CARA11.sql"),true);
                initdb.CheckStructureTable("Contatore_CARA12", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.Trigger.Contatore_CARA12.sql"),true);
                initdb.CheckStructureTable("Contatore_CARA13", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.Trigger.Contatore_CARA13.sql"),true);
                initdb.CheckStructureTable("Contatore_CARA14", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.Trigger.Contatore_CARA14.sql"),true);
                initdb.CheckStructureTable("Contatore_CARA15", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.Trigger.Contatore_CARA15.sql"),true);
                initdb.CheckStructureTable("Contatore_CARA16", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.Trigger.Contatore_CARA16.sql"),true);
                // Contatore_PELBEVO_CARD and Contatore_PELBEVO_CARD_TIPO follow the CARA triggers.
                // Their tables are both checked near the top of the list.
                initdb.CheckStructureTable("Contatore_PELBEVO_CARD", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.Trigger.Contatore_PELBEVO_CARD.sql"),true);
                initdb.CheckStructureTable("Contatore_PELBEVO_CARD_TIPO", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.Trigger.Contatore_PELBEVO_CARD_TIPO.sql"),true);
                initdb.CheckStructureTable("Contatore_CARDMIS01", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.Trigger.Contatore_CARDMIS01.sql"),true);
                initdb.CheckStructureTable("Contatore_CARDMIS02", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.Trigger.Contatore_CARDMIS02.sql"),true);
                initdb.CheckStructureTable("Contatore_CARDMIS03", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.Trigger.Contatore_CARDMIS03.sql"),true);
                initdb.CheckStructureTable("Contatore_CARDMIS04", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.Trigger.Contatore_CARDMIS04.sql"),true);
                initdb.CheckStructureTable("Contatore_CARDMIS05", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.Trigger.Contatore_CARDMIS05.sql"),true);
                initdb.CheckStructureTable("Contatore_CARDMIS06", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.Trigger.Contatore_CARDMIS06.sql"),true);
                initdb.CheckStructureTable("Contatore_CARDMIS07", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.Trigger.Contatore_CARDMIS07.sql"),true);
                initdb.CheckStructureTable("Contatore_CARDMIS08", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.Trigger.Contatore_CARDMIS08.sql"),true);
                initdb.CheckStructureTable("Contatore_PELBEVO_PROMO_RETAIL", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.Trigger.Contatore_PELBEVO_PROMO_RETAIL.sql"),true);
                initdb.CheckStructureTable("Contatore_PELBEVO_SVEDETT_GRUPPO", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.Trigger.Contatore_PELBEVO_SVEDETT_GRUPPO.sql"),true);
                // These procedure and function scripts sit among the triggers. Their position only
                // matters for objects that refer to them.
                initdb.CheckStructureTable("PELBEVO_CalcolaScontiInCascata", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.PELBEVO_CalcolaScontiInCascata.sql"),true);
                initdb.CheckStructureTable("TmSp_PELBEVO_CHECK_SCONTI", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.TmSp_PELBEVO_CHECK_SCONTI.sql"),true);
                // The three card scripts must keep this order if PELBEVO_CARDFROMBP refers to the two
                // before it.
                initdb.CheckStructureTable("PELBEVO_UPDATECARDFROMBP", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.PELBEVO_UPDATECARDFROMBP.sql"));
                initdb.CheckStructureTable("PELBEVO_INSERTCARDFROMBP", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.PELBEVO_INSERTCARDFROMBP.sql"));
                initdb.CheckStructureTable("PELBEVO_CARDFROMBP", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.PELBEVO_CARDFROMBP.sql"));
                // From here the trigger scripts are no longer in table order. Each one's table,
                // however, is still checked earlier in the list.
                initdb.CheckStructureTable("Contatore_PELBEVO_ARROTONDAMENTO_T", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.Trigger.Contatore_PELBEVO_ARROTONDAMENTO_T.sql"), true);
                initdb.CheckStructureTable("Contatore_PELBEVO_ITM1_TG_S1", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.Trigger.Contatore_PELBEVO_ITM1_TG_S1.sql"), true);
                initdb.CheckStructureTable("Contatore_PELBEVO_RETAIL_WHS", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.Trigger.Contatore_PELBEVO_RETAIL_WHS.sql"),true);
                initdb.CheckStructureTable("Contatore_PELBEVO_RFID_BARCODE", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.Trigger.Contatore_PELBEVO_RFID_BARCODE.sql"),true);
                initdb.CheckStructureTable("Contatore_PELBEVO_SERV_ITB", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.Trigger.Contatore_PELBEVO_SERV_ITB.sql"),true);
                initdb.CheckStructureTable("Contatore_PELBEVO_SERV_BP", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.Trigger.Contatore_PELBEVO_SERV_BP.sql"),true);
                initdb.CheckStructureTable("Contatore_SVEDETT_R", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.Trigger.Contatore_SVEDETT_R.sql"), true);
                initdb.CheckStructureTable("Contatore_SVEDETT_T", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.Trigger.Contatore_SVEDETT_T.sql"), true);
                initdb.CheckStructureTable("Contatore_SVEDETT_SCA", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.Trigger.Contatore_SVEDETT_SCA.sql"), true);
                // PELBEVO_VEN_CAURIGA is checked in the middle of the table list, before this
                // script runs.
                initdb.CheckStructureTable("Contatore_PELBEVO_VEN_CAURIGA", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.Trigger.Contatore_PELBEVO_VEN_CAURIGA.sql"), true);
                initdb.CheckStructureTable("Contatore_PELBEVO_TABS", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.Trigger.Contatore_PELBEVO_TABS.sql"), true);
                initdb.CheckStructureTable("Contatore_PELBEVO_TABS_RIGHE", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.Trigger.Contatore_PELBEVO_TABS_RIGHE.sql"), true);
                initdb.CheckStructureTable("Contatore_PELBEVO_TABS_IMG", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.Trigger.Contatore_PELBEVO_TABS_IMG.sql"), true);
                initdb.CheckStructureTable("Contatore_PELBEVO_VARIAZIONI_T", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.Trigger.Contatore_PELBEVO_VARIAZIONI_T.sql"), true);
                initdb.CheckStructureTable("Contatore_PELBEVO_SVEDETT_GRUPPO_V", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.Trigger.Contatore_PELBEVO_SVEDETT_GRUPPO_V.sql"), true);
                initdb.CheckStructureTable("Contatore_ITM1_V", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.Trigger.Contatore_ITM1_V.sql"), true);
                initdb.CheckStructureTable("Contatore_SVEDETT_R_V", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.Trigger.Contatore_SVEDETT_R_V.sql"), true);
                initdb.CheckStructureTable("Contatore_SVEDETT_T_V", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.Trigger.Contatore_SVEDETT_T_V.sql"), true);
                // This call passes true, while the call of the same object name in AdeguaCommonDB
                // passes no third argument and loads a different script.
                initdb.CheckStructureTable("TRG_PELBEVO_OWHS_S1", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.Trigger.TRG_PELBEVO_OWHS_S1.sql"), true);
                initdb.CheckStructureTable("Contatore_PELBEVO_VEN_R_FTZ", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.Trigger.Contatore_PELBEVO_VEN_R_FTZ.sql"), true);
                initdb.CheckStructureTable("Contatore_PELBEVO_DOC_EXT_T", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.Trigger.Contatore_PELBEVO_DOC_EXT_T.sql"), true);
                initdb.CheckStructureTable("Contatore_PELBEVO_DOC_EXT_R", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.Trigger.Contatore_PELBEVO_DOC_EXT_R.sql"), true);
                initdb.CheckStructureTable("Contatore_PELBEVO_CONDPAG", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.Trigger.Contatore_PELBEVO_CONDPAG.sql"), true);
                initdb.CheckStructureTable("Contatore_PELBEVO_CARD_RANGE", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.Trigger.Contatore_PELBEVO_CARD_RANGE.sql"), true);
                initdb.CheckStructureTable("Contatore_PELBEVO_IMPOSTAACCRIM", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.Trigger.Contatore_PELBEVO_IMPOSTAACCRIM.sql"), true);
                initdb.CheckStructureTable("Contatore_PELBEVO_PROP", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.Trigger.Contatore_PELBEVO_PROP.sql"), true);
                initdb.CheckStructureTable("Contatore_PELBEVO_RETAIL_USER", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.Trigger.Contatore_PELBEVO_RETAIL_USER.sql"), true);
                initdb.CheckStructureTable("Contatore_PELBEVO_RETAILUSER_AUT", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.Trigger.Contatore_PELBEVO_RETAILUSER_AUT.sql"), true);
                initdb.CheckStructureTable("Contatore_PELBEVO_ATTACHCTG", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.Trigger.Contatore_PELBEVO_ATTACHCTG.sql"), true);
                initdb.CheckStructureTable("Contatore_Barcode_Serie", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.Trigger.Contatore_Barcode_Serie.sql"), true);
                initdb.CheckStructureTable("Contatore_CARA_DESC", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.Trigger.Contatore_CARA_DESC.sql"), true);
                // No table-creation call in this method names PELBEVO_CAMPACQU, the TAG tables or
                // PELBEVO_REPORT_LAYOUT. Their triggers need those tables to exist already when this
                // script runs.
                initdb.CheckStructureTable("Contatore_PELBEVO_CAMPACQU", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.Trigger.Contatore_PELBEVO_CAMPACQU.sql"), true);
                // PELBEVO_CAMPACQU, the four PELBEVO_TAG_ tables and PELBEVO_REPORT_LAYOUT are
                // each checked earlier in this method, before any of these Contatore_ scripts run.
                initdb.CheckStructureTable("Contatore_PELBEVO_TAG_OPR", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.Trigger.Contatore_PELBEVO_TAG_OPR.sql"), true);
                initdb.CheckStructureTable("Contatore_PELBEVO_TAG_OPT", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.Trigger.Contatore_PELBEVO_TAG_OPT.sql"), true);
                initdb.CheckStructureTable("Contatore_PELBEVO_TAG_RIG", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.Trigger.Contatore_PELBEVO_TAG_RIG.sql"), true);
                initdb.CheckStructureTable("Contatore_PELBEVO_TAG_TES", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.Trigger.Contatore_PELBEVO_TAG_TES.sql"), true);
                initdb.CheckStructureTable("Contatore_PELBEVO_REPORT_LAYOUT", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.Trigger.Contatore_PELBEVO_REPORT_LAYOUT.sql"), true);
                initdb.CheckStructureTable("Contatore_PELBEVO_PROMO_COMBO", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.Trigger.Contatore_PELBEVO_PROMO_COMBO.sql"), true);
                initdb.CheckStructureTable("Contatore_SYS_NUMERATORI", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.Trigger.Contatore_SYS_NUMERATORI.sql"), true);
                initdb.CheckStructureTable("Contatore_SYS_NUMERATORI_DOC", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.Trigger.Contatore_SYS_NUMERATORI_DOC.sql"), true);
                initdb.CheckStructureTable("Contatore_PELBEVO_PROMO_MULTIBUONO", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.Trigger.Contatore_PELBEVO_PROMO_MULTIBUONO.sql"), true);
                initdb.CheckStructureTable("Contatore_SYS_CAUSALI_CASSA", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.Trigger.Contatore_SYS_CAUSALI_CASSA.sql"), true);
                initdb.CheckStructureTable("Contatore_SYS_CLIENTI_FIDELITY", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.Trigger.Contatore_SYS_CLIENTI_FIDELITY.sql"), true);
                initdb.CheckStructureTable("Contatore_SYS_GRUPPIMAG", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.Trigger.Contatore_SYS_GRUPPIMAG.sql"), true);
                initdb.CheckStructureTable("Contatore_SYS_CALENDARIO_LISTINI", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.Trigger.Contatore_SYS_CALENDARIO_LISTINI.sql"), true);
                // These tables are checked after the triggers. Move them earlier if a trigger
                // above ever refers to them.
                initdb.CheckStructureTable("SYS_WHSUPDATE_ERROR", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.SYS_WHSUPDATE_ERROR.sql"),true);
                // SYS_RT_ADV_CFG receives its default rows from SYS_RT_ADV_CFG_RIGHE, the last
                // script this method runs.
                initdb.CheckStructureTable("SYS_RT_ADV_CFG", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.SYS_RT_ADV_CFG.sql"), true);

                // Default data. Each script runs in its own try, so a failure such as a duplicate
                // row is written to the console and the next script still runs.
                string sql="";

                //Valori Default
                sql = DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.PELBEVO_TABLELIST_RIGHE.sql");
                // Nothing in these catches goes to Utils.logger or the status bar. The console
                // line is the only trace of a failed default-data script.
                try
                {
                    // Runs directly on the underlying database, without the structure check, so
                    // the script decides for itself whether rows already exist.
                    initdb.AppDatabase.ExecuteNonQuery(CommandType.Text, sql);
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.Message);
                }

                // LoadScriptDB is called outside each try, so only running the script is guarded.
                // An exception while loading a script leaves the method and skips every script
                // after it.
                sql = DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.PELBEVO_RETAIL_AUT_RIGHE.sql");
                try
                {
                    initdb.AppDatabase.ExecuteNonQuery(CommandType.Text, sql);
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.Message);
                }

                // Runs after PELBEVO_PROMO_DESC has been checked in the table list.
                sql = DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.PELBEVO_PROMO_DESC_RIGHE.sql");
                try
                {
                    initdb.AppDatabase.ExecuteNonQuery(CommandType.Text, sql);
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.Message);
                }
                
                // By this point Contatore_PELBEVO_CONDPAG has already been checked, because the
                // trigger section ran before this section. These rows go in with that script in
                // place.
                sql = DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.PELBEVO_CONDPAG_RIGHE.sql");
                try
                {
                    initdb.AppDatabase.ExecuteNonQuery(CommandType.Text, sql);
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.Message);
                }
                
                

                // Fills PELBEVO_TXTLANGUAGE, checked in the table list above.
                sql = DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.PELBEVO_TXTLANGUAGE_RIGHE.sql");
                try
                {
                    initdb.AppDatabase.ExecuteNonQuery(CommandType.Text, sql);
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.Message);
                }

                // Fills SYS_FIDELITY_CFG, checked in the table list above.
                sql = DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.SYS_FIDELITY_CFG_RIGHE.sql");
                try
                {
                    initdb.AppDatabase.ExecuteNonQuery(CommandType.Text, sql);
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.Message);
                }

                // A migration script is mixed in with the default rows. It runs every time this
                // method runs, so repeating it must leave the data correct.
                sql = DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.PELBEVO_RETAIL_WHSGIAC_MIGRATION.sql");
                try
                {
                    initdb.AppDatabase.ExecuteNonQuery(CommandType.Text, sql);
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.Message);
                }

                // The last step of the method. It is reached even when every default-data script
                // before it failed, because each of their catches only prints.
                sql = DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.Retail.SYS_RT_ADV_CFG_RIGHE.sql");
                try
                {
                    initdb.AppDatabase.ExecuteNonQuery(CommandType.Text, sql);
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.Message);
                }

            }

        }

        /// <summary>
        /// Makes sure the shared BELVATRO_COMMON database exists, updates its tables, loads its
        /// default groups and registers the current company in pelbevo_sync_azienda.
        /// </summary>
        public void AdeguaCommonDB(InitDB initdb)
        {
            // Filled from the current connection before the catalog is switched. It becomes the
            // company name written to pelbevo_sync_azienda.
            string azienda = "";

            // crea db belvatro common
            string sql = DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.BelvaTroCommon.BELVATRO_COMMON.sql");
            // The creation script runs on the company connection, because BELVATRO_COMMON may not
            // exist yet. Any failure is ignored, and the following steps still try to connect to
            // it.
            try
            {
                // Runs on every call, so the script has to cope with BELVATRO_COMMON already
                // existing. The empty catch also hides a login that lacks the rights to create a
                // database.
                initdb.AppDatabase.ExecuteNonQuery(CommandType.Text, sql);
            }
            catch (Exception ex)
            {
            }
            // Reuses server, login and options from the company connection and changes only the
            // catalog. The common database must therefore accept the same SQL login.
            System.Data.SqlClient.SqlConnectionStringBuilder connstr = new System.Data.SqlClient.SqlConnectionStringBuilder(initdb.AppDatabase.ConnectionString);
            // Example: with Initial Catalog=DB1 in the company string, azienda becomes DB1. The
            // rebuilt string keeps the server, login, options and timeout, but points at
            // BELVATRO_COMMON.
            azienda = connstr.InitialCatalog;
            // The name is fixed, so every company on the same server shares one common database.
            connstr.InitialCatalog = "BELVATRO_COMMON";
            // Connection Timeout=1800 and MultipleActiveResultSets carry over, because only the
            // catalog was changed.
            Microsoft.Practices.EnterpriseLibrary.Data.Database common_db = new SqlDatabase(connstr.ConnectionString);
            // A second InitDB for the common database. Its structure checks do not touch the
            // company database.
            BelvaTro.Common.Data.InitDB initcommondb = new InitDB(common_db);
            //SYS_LOG
            initcommondb.CheckStructureTable("SYS_LOG", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.SYS_LOG.sql"), true);


            // The table scripts run before PELBEVO_GRUPPO_RIGHE and SYS_GRUPPO_RIGHE below, which fill
            // them.
            initcommondb.CheckStructureTable("PELBEVO_GRUPPO", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.BelvaTroCommon.PELBEVO_GRUPPO.sql"), true);
            // In this method PELBEVO_SLPCODE, PELBEVO_SYNC_AZIENDA, SYS_AZIEINTERCOMP,
            // SYS_WHSINTERCOMP, SYS_SYNC_R, TRG_PELBEVO_OWHS_S1 and SYS_GRUPPO pass no third
            // argument. The other calls pass true.
            initcommondb.CheckStructureTable("PELBEVO_SLPCODE", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.BelvaTroCommon.PELBEVO_SLPCODE.sql"));
            initcommondb.CheckStructureTable("PELBEVO_SOA_USER", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.BelvaTroCommon.PELBEVO_SOA_USER.sql"), true);
            // Checked well before the insert into pelbevo_sync_azienda at the end of this method.
            initcommondb.CheckStructureTable("PELBEVO_SYNC_AZIENDA", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.BelvaTroCommon.PELBEVO_SYNC_AZIENDA.sql"));
            initcommondb.CheckStructureTable("PELBEVO_SYNC_T", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.BelvaTroCommon.PELBEVO_SYNC_T.sql"), true);
            initcommondb.CheckStructureTable("PELBEVO_SYNC_R", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.BelvaTroCommon.PELBEVO_SYNC_R.sql"), true);

            initcommondb.CheckStructureTable("SYS_AZIEINTERCOMP", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.BelvaTroCommon.SYS_AZIEINTERCOMP.sql"));
            initcommondb.CheckStructureTable("SYS_WHSINTERCOMP", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.BelvaTroCommon.SYS_WHSINTERCOMP.sql"));
            initcommondb.CheckStructureTable("SYS_SYNC_R", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.BelvaTroCommon.SYS_SYNC_R.sql"));

            // Uses the BelvaTroCommon version of TRG_PELBEVO_OWHS_S1, not the retail one of the same
            // name checked in AdeguaRetailDB.
            initcommondb.CheckStructureTable("TRG_PELBEVO_OWHS_S1", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.BelvaTroCommon.Trigger.TRG_PELBEVO_OWHS_S1.sql"));
            // PELBEVO_SYNC_PACK is checked after the trigger script, not with the other
            // PELBEVO_SYNC_ tables above.
            initcommondb.CheckStructureTable("PELBEVO_SYNC_PACK", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.BelvaTroCommon.PELBEVO_SYNC_PACK.sql"),true);

            // SYS_GRUPPO is the last structure check. SYS_GRUPPO_RIGHE below runs after it.
            initcommondb.CheckStructureTable("SYS_GRUPPO", DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.BelvaTroCommon.SYS_GRUPPO.sql"));

            // A failure here is only logged with the script name; the exception itself is not
            // recorded.
            sql = DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.BelvaTroCommon.PELBEVO_GRUPPO_RIGHE.sql");
            try
            {
                // Runs on the common connection, so these rows go into BELVATRO_COMMON and not
                // into the company database.
                initcommondb.AppDatabase.ExecuteNonQuery(CommandType.Text, sql);
            }
            catch (Exception ex)
            {
                // Uses Logger.Error, a different logging call from the Utils.logger used elsewhere
                // in this class. The text names the script, so the failing step can be found in
                // the log.
                Logger.Error("Errore durante l'esecuzione dello script PELBEVO_GRUPPO_RIGHE");
            }

            // Runs even when the PELBEVO_GRUPPO_RIGHE script above failed, because that failure
            // was caught.
            sql = DataUtils.LoadScriptDB(Assembly.GetExecutingAssembly(), "DBScript.BelvaTroCommon.SYS_GRUPPO_RIGHE.sql");
            try
            {
                initcommondb.AppDatabase.ExecuteNonQuery(CommandType.Text, sql);
            }
            catch (Exception ex)
            {
                Logger.Error("Errore durante l'esecuzione dello script SYS_GRUPPO_RIGHE");
            }


            // Inserts one row per run for this company, with both image flags set to 0. Any
            // failure is ignored, so a repeated run that cannot add the row does not stop the
            // method.
            try
            {
                // The embedded line break and spaces are part of the SQL text only and do not
                // change the statement.
                string ins = "Insert into pelbevo_sync_azienda(Azienda, CtgImg1, CtgImg2) \r\n" +
                                      "                                      VALUES(@azienda, 0, 0)";
                // Only the command is disposed at the end of the block. The connection is handled
                // inside the Database object's ExecuteNonQuery.
                using (System.Data.Common.DbCommand cmd = initcommondb.AppDatabase.GetSqlStringCommand(ins))
                {
                    // The company name is passed as a parameter, so its value is never parsed as
                    // SQL.
                    initcommondb.AppDatabase.AddInParameter(cmd, "azienda", DbType.String, azienda);
                    // Example: for company database DB1 the inserted row is (DB1, 0, 0). If the
                    // table rejects a second row for the same company, a repeated run fails here
                    // and the empty catch below ends the method quietly.
                    initcommondb.AppDatabase.ExecuteNonQuery(cmd);
                }

            }
            catch (Exception ex)
            {
            }

        }
    }
}
