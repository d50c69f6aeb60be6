/*
 * Routes SAP Business One UI client events to the handler objects registered for them. The
 * constructor first connects to the running client through the UI API and then takes the DI
 * company from it; isConnected is set only after that, and every event handler checks it. The
 * Add... methods fill dictionaries keyed by form UID, form type or menu UID, each holding a set of
 * handler objects. The SBO_Application_* handlers look up the event's key and call each registered
 * handler, passing BubbleEvent by reference so any handler can cancel the event. Filters are
 * gathered with AddFilterEvent and applied in one step by SetFilterEvents.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace BelvaTro.Common.SAP
{
  public partial class EventManager: ISAPEventEnhanced
    {

        #region SAP Handling
        /// <summary>
        /// UI application object used by ConnectDI, SetFilterEvents and the right-click handler,
        /// and exposed to handler classes through SBO_app.
        /// </summary>
        private SAPbouiCOM.Application SBO_Application = null;
        /// <summary>
        /// DI company; ConnectDI replaces it with the company the UI client shares, and the
        /// application-event handler disconnects it and sets it to null before ending the process.
        /// </summary>
        private SAPbobsCOM.Company compagnia = null;

        /// <summary>
        /// Forms tracked as modal, keyed by form UID. Only the keys are read: the item handler
        /// keeps focus on the first entry and drops an entry when that form closes.
        /// </summary>
        public Dictionary<string, bool> ModalFormList;

        public SAPbobsCOM.Company company
        {
            get
            {
                return this.compagnia;
            }
        }
        /// <summary>
        /// Lets handler classes such as PELBEVO_Config take the UI application in SetDatiGenerali
        /// and keep their own reference to it.
        /// </summary>
        public SAPbouiCOM.Application SBO_app
        {
            get
            {
                return this.SBO_Application = SBO_Application;
            }
        }
        /// <summary>
        /// Takes the connection string from the first argument after the executable path, connects
        /// the SboGuiApi and hands the resulting application to SetSBOApp. With no such argument,
        /// GetValue(1) throws. That error, like any other here, is logged to both loggers and not
        /// rethrown, so the constructor goes on to ConnectDI either way.
        /// </summary>
        private Boolean ConnectUI()
        {
            try
            {
                SAPbouiCOM.SboGuiApi SBF_API = null;
                SBF_API = new SAPbouiCOM.SboGuiApi();
                string sConnectionString = System.Environment.GetCommandLineArgs().GetValue(1).ToString();
                SBF_API.Connect(sConnectionString);
                SetSBOApp(SBF_API.GetApplication(-1));
               

            }
            catch (Exception er)
            {
                Logging.Logger.Error("Event Manager Exception: " + er.Message);
                Logging.Logger.Error(er);
                Utils.logger.WriteException(er, System.Diagnostics.TraceEventType.Error, "Event Manager Exception");

            }
            return true;
        }
        /// <summary>
        /// Becomes true only once ConnectDI has the DI company. Until then every event handler
        /// returns at once with BubbleEvent left true.
        /// </summary>
        private bool isConnected = false;

        /// <summary>
        /// Takes the DI company from the connected UI application, so both APIs work on the same
        /// company session. SBO_Application must already be set. If the call throws, isConnected
        /// stays false because the assignment comes after it.
        /// </summary>
        public void ConnectDI()
        {

            compagnia = (SAPbobsCOM.Company)SBO_Application.Company.GetDICompany();
            isConnected = true;

        }

        #endregion

        /// <summary>
        /// Item handlers keyed by form UID or by form type. Each inner dictionary maps a handler to
        /// itself and serves as a set, so one object is called once per key.
        /// </summary>
        private Dictionary<string, Dictionary<ISAPEvent, ISAPEvent>> EventiItem = new Dictionary<string, Dictionary<ISAPEvent, ISAPEvent>>();
        /// <summary>
        /// Menu handlers keyed by menu UID, with the same set layout.
        /// </summary>
        private Dictionary<string, Dictionary<ISAPEvent, ISAPEvent>> EventiMenu = new Dictionary<string, Dictionary<ISAPEvent, ISAPEvent>>();
        /// <summary>
        /// Form-data handlers, keyed by form type because that is what the form-data handler looks
        /// up.
        /// </summary>
        private Dictionary<string, Dictionary<ISAPEvent, ISAPEvent>> EventiFormData = new Dictionary<string, Dictionary<ISAPEvent, ISAPEvent>>();
        /// <summary>
        /// Right-click handlers keyed by form type. The values are held as ISAPEventEnhanced so
        /// that RightClickEventManager can be called on them.
        /// </summary>
        private Dictionary<string, Dictionary<ISAPEvent, ISAPEventEnhanced>> EventiRightClick = new Dictionary<string, Dictionary<ISAPEvent, ISAPEventEnhanced>>();
        /// <summary>
        /// Every handler registered through an Add... method, each held once. RemoveItemEvent does
        /// not take entries out, and getAllClass hands out this same dictionary.
        /// </summary>
        private Dictionary<ISAPEvent,ISAPEvent> AllClass = new Dictionary<ISAPEvent,ISAPEvent>();
        /// <summary>
        /// Form IDs per event type, collected by AddFilterEvent and turned into one UI filter by
        /// SetFilterEvents.
        /// </summary>
        private Dictionary<SAPbouiCOM.BoEventTypes, List<string>> FilterEvents = new Dictionary<SAPbouiCOM.BoEventTypes, List<string>>();

        /// <summary>
        /// Inizializzazione  event manager
        /// </summary>
        public EventManager()
        {
            try
            {
                this.ModalFormList = new Dictionary<string, bool>();
                //Inizializzo variabili
                compagnia = new SAPbobsCOM.Company();
                // Order matters: ConnectDI reads the company from the application that ConnectUI
                // sets up. The Company created just above is replaced when ConnectDI succeeds.
                ConnectUI();
                this.ConnectDI();

            }
            catch (Exception er)
            {
                // If ConnectDI throws, isConnected stays false, so the manager exists but ignores
                // every event.
                Logging.Logger.Error(er);
            }
        }

        /// <summary>
        /// Gestione evento applicativo
        /// </summary>
        /// <param name="EventType">Tipo evento</param>
        void SBO_Application_AppEvent(SAPbouiCOM.BoAppEventTypes EventType)
        {
            try
            {
                if (isConnected)
                {
                    // All three cases do the same thing: disconnect the DI company, set it to null
                    // and end the process with exit code 0. Environment.Exit does not return, so
                    // the break after it is never reached.
                    switch (EventType)
                    {
                        case SAPbouiCOM.BoAppEventTypes.aet_ShutDown:
                            //Exit Add-On
                            compagnia.Disconnect();
                            compagnia = null;
                            System.Environment.Exit(0);
                            break;
                        case SAPbouiCOM.BoAppEventTypes.aet_CompanyChanged:
                            compagnia.Disconnect();
                            compagnia = null;
                            System.Environment.Exit(0);
                            break;
                        case SAPbouiCOM.BoAppEventTypes.aet_ServerTerminition:
                            compagnia.Disconnect();
                            compagnia = null;
                            System.Environment.Exit(0);
                            break;
                    }
                }
            }
            catch (Exception er)
            {
                Logging.Logger.Error("SBO_Application_AppEvent Exception: " + er.Message);
                Logging.Logger.Error(er);
                Utils.logger.WriteException(er, System.Diagnostics.TraceEventType.Error, "");
            }
        }

        void SBO_Application_FormDataEvent(ref SAPbouiCOM.BusinessObjectInfo BusinessObjectInfo, out bool BubbleEvent)
        {
            // The event goes through unless a handler clears this flag through its ref parameter.
            BubbleEvent = true;
            try
            {
                if (isConnected)
                {
                    // Form-data events are matched on form type, not form UID. Each handler sees
                    // the BubbleEvent value left by the one before it, so one can set it false and
                    // a later one can set it back to true. An exception in any handler ends the
                    // loop: the remaining handlers are skipped and the error is logged.
                    if (this.EventiFormData.ContainsKey(BusinessObjectInfo.FormTypeEx))
                    {
                        foreach (ISAPEvent interfaccia in EventiFormData[BusinessObjectInfo.FormTypeEx].Keys)
                        {
                            EventiFormData[BusinessObjectInfo.FormTypeEx][interfaccia].FormDataEventManager(ref BusinessObjectInfo, ref BubbleEvent);
                        }
                    }
                }
            }
            catch (Exception er)
            {
                Logging.Logger.Error("SBO_Application_FormDataEvent Exception: " + er.Message);
                Logging.Logger.Error(er);
                Utils.logger.WriteException(er, System.Diagnostics.TraceEventType.Error, "");
            }
        }

        /// <summary>
        /// Gestione evento sugli item
        /// </summary>
        /// <param name="FormUID">Id Form</param>
        /// <param name="pVal">Oggetto item evento</param>
        /// <param name="BubbleEvent">Propagazione evento</param>
        void SBO_Application_ItemEvent(string FormUID, ref SAPbouiCOM.ItemEvent pVal, out bool BubbleEvent)
        {
            // Defaults to true, so the event proceeds unless the modal check or a handler clears
            // it.
            BubbleEvent = true;
            try
            {
                if (isConnected)
                {
                    // Before- and after-action events pass here. The loop checks just the first modal
                    // entry because of the unconditional break at the end of its body.
                    if (ModalFormList.Count > 0)
                    {
                        #region Modal Form
                        //Seleziono le form mediate in caso di doppio click su menu
                        foreach (string FormUIDMod in this.ModalFormList.Keys)
                        {
                            // On the after-action close of a form that is itself in the modal
                            // list, its entry is removed. The break leaves the foreach before the
                            // enumerator moves on, which lets Remove run during enumeration
                            // without an InvalidOperationException.
                            if (!pVal.BeforeAction && ModalFormList.ContainsKey(FormUID) && pVal.EventType == SAPbouiCOM.BoEventTypes.et_FORM_CLOSE)
                            {
                                ModalFormList.Remove(FormUID);
                                break;
                            }
                            // Any failure in this block is swallowed, including a modal form that
                            // no longer exists or lacks the two items. In that case the event
                            // passes through unchanged.
                            try
                            {
                                // Reads the form type and instance count that the modal form keeps
                                // in its static texts "typecall" and "countcall". If the event
                                // comes from that same form type and instance, the modal form is
                                // selected and the event is cancelled. For example, typecall "A",
                                // countcall "2" and an event from form type "A", instance 2 give
                                // BubbleEvent false, while instance 3 passes.
                                SAPbouiCOM.Form Tform = this.SBO_app.Forms.Item(FormUIDMod);
                                SAPbouiCOM.StaticText Myitem = (SAPbouiCOM.StaticText)Tform.Items.Item("typecall").Specific;
                                SAPbouiCOM.StaticText myitem2 = (SAPbouiCOM.StaticText)Tform.Items.Item("countcall").Specific;
                                int count = 0;
                                // A non-numeric caption makes totInt false, so no match is
                                // possible and the event is not cancelled.
                                bool totInt = Int32.TryParse(myitem2.Caption, out count);
                                if (Myitem.Caption == pVal.FormTypeEx && totInt && count == pVal.FormTypeCount)
                                {
                                    Tform.Select();
                                    BubbleEvent = false;
                                }
                            }
                            catch (Exception)
                            {

                            }
                            break;

                        }
                        #endregion
                    }
                    // Dispatch still runs when the modal check has cancelled the event. Handlers
                    // registered under the exact form UID are used first; the form-type list is
                    // consulted only when no UID entry exists. This is why RemoveItemEvent drops
                    // UID entries once they are empty.
                    if (EventiItem.ContainsKey(FormUID))
                    {
                        foreach (ISAPEvent interfaccia in this.EventiItem[FormUID].Keys)
                        {
                            this.EventiItem[FormUID][interfaccia].ItemEventManager(FormUID, ref pVal, ref BubbleEvent);
                        }
                    }
                    else
                        if (EventiItem.ContainsKey(pVal.FormTypeEx))
                        {
                            //Iterating thx all keys
                            foreach (ISAPEvent interfaccia in EventiItem[pVal.FormTypeEx].Keys)
                            {
                                //Checking Key Exsists
                                if (EventiItem[pVal.FormTypeEx].ContainsKey(interfaccia))
                                {

                                    // In this branch the handler receives the form type, not the
                                    // form UID, as its FormUID argument.
                                    EventiItem[pVal.FormTypeEx][interfaccia].ItemEventManager(pVal.FormTypeEx, ref pVal, ref BubbleEvent);
                                }
                            }
                        }

                }

            }
            catch (Exception er)
            {
                Logging.Logger.Error("SBO_Application_ItemEvent Exception: " + er.Message);
                Logging.Logger.Error(er);
                Utils.logger.WriteException(er, System.Diagnostics.TraceEventType.Error, "");
            }
        }



        /// <summary>
        /// Gestione evento su menu
        /// </summary>
        /// <param name="pVal">Menu evento</param>
        /// <param name="BubbleEvent">Propagazione evento</param>
        void SBO_Application_MenuEvent(ref SAPbouiCOM.MenuEvent pVal, out bool BubbleEvent)
        {
            BubbleEvent = true;
            try
            {
                if (isConnected)
                {
                    // Menu handlers are matched on the clicked menu UID, and each one can clear
                    // BubbleEvent. Errors here are written only to Utils.logger.
                    if (EventiMenu.ContainsKey(pVal.MenuUID))
                    {
                        foreach (ISAPEvent interfaccia in EventiMenu[pVal.MenuUID].Keys)
                        {
                            EventiMenu[pVal.MenuUID][interfaccia].MenuEventManager(ref pVal, ref BubbleEvent);
                        }
                    }
                }
            }
            catch (Exception er)
            {
                Utils.logger.WriteException(er, System.Diagnostics.TraceEventType.Error, "");
            }
        }




        /// <summary>
        /// Gestione evento sulla partre destra del mouse
        /// </summary>
        /// <param name="eventInfo">Informazioni sull'evento</param>
        /// <param name="BubbleEvent">Propagazione evento</param>
        void SBO_Application_RightClickEvent(ref SAPbouiCOM.ContextMenuInfo eventInfo, out bool BubbleEvent)
        {
            BubbleEvent = true;
            SAPbouiCOM.Form form = null;
            try
            {
                if (isConnected)
                {

                    // The event supplies the form UID, so the form is fetched to read its TypeEx,
                    // the key that right-click handlers are registered under.
                    form = SBO_Application.Forms.Item((eventInfo.FormUID));
                    if (EventiRightClick.ContainsKey(((SAPbouiCOM.Form)form).TypeEx))
                    {
                        foreach (ISAPEventEnhanced interfaccia in EventiRightClick[((SAPbouiCOM.Form)form).TypeEx].Keys)
                        {
                            EventiRightClick[((SAPbouiCOM.Form)form).TypeEx][interfaccia].RightClickEventManager(ref eventInfo, ref BubbleEvent);
                        }
                    }

                }
            }
            catch (Exception er)
            {
                Utils.logger.WriteException(er, System.Diagnostics.TraceEventType.Error, "");
            }
            finally
            {
                // Runs even when the lookup or a handler throws, so the COM reference to the form
                // is released each time. When the manager is not connected, form is still null and
                // ReleaseCOMObject does nothing.
                ReleaseCOMObject(ref form);
            }
        }
        /// <summary>
        /// Releases the COM wrapper until its reference count reaches zero, clears the caller's
        /// variable through ref, then forces a collection and waits for pending finalizers. The
        /// caller's reference is null afterwards and must not be used.
        /// </summary>
        private void ReleaseCOMObject(ref SAPbouiCOM.Form oObject)
        {
            try
            {
                if (oObject != null)
                {
                    if (System.Runtime.InteropServices.Marshal.IsComObject(oObject))
                    {

                        // ReleaseComObject returns the remaining count; with two references it
                        // returns 1 and then 0, so the empty loop repeats until none are left.
                        while (System.Runtime.InteropServices.Marshal.ReleaseComObject(oObject) > 0)
                        {

                        }
                        ;
                    }

                    oObject = null;
                    System.GC.Collect();
                    System.GC.WaitForPendingFinalizers();

                }
            }
            catch (Exception er)
            {
                Utils.logger.WriteException(er, System.Diagnostics.TraceEventType.Error, "");
            }
        }
        /// <summary>
        /// Aggiunta interfaccia evento di Item
        /// </summary>
        /// <param name="FormUID">Id Form</param>
        /// <param name="interfaccia">Interfaccia Evento</param>
        public void AddItemEvent(string FormUID, ISAPEvent interfaccia)
        {
            try
            {
                // The first handler for a key creates that key's set; a handler already in the set
                // is ignored, so registering twice does not call it twice. The key may be a form
                // UID or a form type, since the item handler tries both.
                if (!EventiItem.ContainsKey(FormUID))
                {
                    Dictionary<ISAPEvent, ISAPEvent> myinterface = new Dictionary<ISAPEvent, ISAPEvent>();
                    myinterface.Add(interfaccia, interfaccia);
                    EventiItem.Add(FormUID, myinterface);
                }
                else
                {

                    if (!EventiItem[FormUID].ContainsKey(interfaccia))
                    {
                        EventiItem[FormUID].Add(interfaccia, interfaccia);
                    }
                }
                // AllClass keeps each handler once across all event kinds.
                if (!AllClass.ContainsKey(interfaccia))
                {
                    AllClass.Add(interfaccia, interfaccia);
                }

            }
            catch (Exception er)
            {
                // Errors are logged as Critical and not rethrown, so the caller gets no sign of a
                // failed registration.
                Utils.logger.WriteException(er, System.Diagnostics.TraceEventType.Critical, "");
            }
        }
        /// <summary>
        /// Aggiunge il filtro agli eventi Hndled
        /// </summary>
        /// <param name="evento">Id_evento</param>
        /// <param name="FormUID">Id_Form</param>
        public void AddFilterEvent(SAPbouiCOM.BoEventTypes evento, string FormUID)
        {
            try
            {
                // Keeps a list of distinct form IDs for each event type. Nothing reaches the
                // client until SetFilterEvents runs.
                if (!FilterEvents.ContainsKey(evento))
                {
                    List<string> FormList = new List<string>();
                    FormList.Add(FormUID);
                    FilterEvents.Add(evento, FormList);
                }
                else
                {

                    if (!FilterEvents[evento].Exists(p => p == FormUID))
                    {
                        FilterEvents[evento].Add(FormUID);
                    }
                }
            }
            catch (Exception er)
            {
                Utils.logger.WriteException(er, System.Diagnostics.TraceEventType.Critical, "");
            }
        }
        /// <summary>
        /// Imposta gli eventi Hndled
        /// </summary>
        public void SetFilterEvents()
        {
            try
            {
                // Builds one EventFilter per collected event type, adds each of its form IDs and
                // passes the whole set to SetFilter. Filters added after this call are sent only
                // if it is called again.
                SAPbouiCOM.EventFilters filtri = new SAPbouiCOM.EventFilters();
                SAPbouiCOM.EventFilter filtro;
                foreach (var item in FilterEvents)
                {
                    filtro = filtri.Add(item.Key);
                    foreach (var forms in item.Value)
                    {
                        filtro.AddEx(forms);
                    }
                }
                SBO_Application.SetFilter(filtri);
            }
            catch (Exception er)
            {
                Utils.logger.WriteException(er, System.Diagnostics.TraceEventType.Critical, "");
            }
        }

        /// <summary>
        /// Aggiunta interfaccia evento di menu
        /// </summary>
        /// <param name="MenuUID">Id Menu</param>
        /// <param name="interfaccia">Interfaccia Evento</param>
        public void AddMenuEvent(string MenuUID, ISAPEvent interfaccia)
        {
            try
            {

                // Same set-per-key logic as AddItemEvent, keyed by menu UID.
                if (!EventiMenu.ContainsKey(MenuUID))
                {
                    Dictionary<ISAPEvent, ISAPEvent> myinterface = new Dictionary<ISAPEvent, ISAPEvent>();
                    myinterface.Add(interfaccia, interfaccia);
                    EventiMenu.Add(MenuUID, myinterface);
                }
                else
                {
                    if (!EventiMenu[MenuUID].ContainsKey(interfaccia))
                    {
                        EventiMenu[MenuUID].Add(interfaccia, interfaccia);
                    }
                }
                if (!AllClass.ContainsKey(interfaccia))
                {
                    AllClass.Add(interfaccia, interfaccia);
                }
            }
            catch (Exception er)
            {
                Utils.logger.WriteException(er, System.Diagnostics.TraceEventType.Critical, "");
            }
        }
        /// <summary>
        /// Aggiunta interfaccia evento Right Click
        /// </summary>
        /// <param name="FormUID">Id Form</param>
        /// <param name="interfaccia">Interfaccia Evento</param>
        public void AddRightClickEvent(string FormUID, ISAPEventEnhanced interfaccia)
        {
            try
            {
                // Keyed by form type, because the right-click handler looks up the form's TypeEx;
                // the value passed as FormUID is used as that key.
                if (!EventiRightClick.ContainsKey(FormUID))
                {
                    Dictionary<ISAPEvent, ISAPEventEnhanced> myinterface = new Dictionary<ISAPEvent, ISAPEventEnhanced>();
                    myinterface.Add(interfaccia, interfaccia);
                    EventiRightClick.Add(FormUID, myinterface);

                }
                else
                {
                    if (!EventiRightClick[FormUID].ContainsKey(interfaccia))
                    {
                        EventiRightClick[FormUID].Add(interfaccia, interfaccia);
                    }
                }
                if (!AllClass.ContainsKey(interfaccia))
                {
                    AllClass.Add(interfaccia, interfaccia);
                }

            }
            catch (Exception er)
            {
                Utils.logger.WriteException(er, System.Diagnostics.TraceEventType.Critical, "");
            }
        }

        /// <summary>
        /// Aggiunta interfaccia evento di Form Data
        /// </summary>
        /// <param name="FormUID">Id Form</param>
        /// <param name="interfaccia">Interfaccia Evento</param>
        public void AddFormDataEvent(string FormUID, ISAPEvent interfaccia)
        {
            try
            {
                // The key must be the form type, since the form-data handler looks up
                // BusinessObjectInfo.FormTypeEx.
                if (!EventiFormData.ContainsKey(FormUID))
                {
                    Dictionary<ISAPEvent, ISAPEvent> myinterface = new Dictionary<ISAPEvent, ISAPEvent>();
                    myinterface.Add(interfaccia, interfaccia);
                    EventiFormData.Add(FormUID, myinterface);

                }
                else
                {
                    if (!EventiFormData[FormUID].ContainsKey(interfaccia))
                    {
                        EventiFormData[FormUID].Add(interfaccia, interfaccia);
                    }
                }
                if (!AllClass.ContainsKey(interfaccia))
                {
                    AllClass.Add(interfaccia, interfaccia);
                }
            }
            catch (Exception er)
            {
                Utils.logger.WriteException(er, System.Diagnostics.TraceEventType.Critical, "");
            }
        }
        /// <summary>
        /// Metodo che rimuove dall'event manager la classe che gestisce gli eventi
        /// dell'item passato.
        /// </summary>
        /// <param name="FormUID">Codice della form</param>
        /// <param name="interfaccia">Interfaccia (Classe) per rimozione evento Item</param>
        public void RemoveItemEvent(string FormUID, ISAPEvent interfaccia)
        {
            try
            {
                // Does nothing when the key or the handler is absent. Dropping a key once it is
                // empty matters: an empty UID entry would still match in the item handler and
                // block the fallback to the form-type list. The handler stays in AllClass.
                if (EventiItem.ContainsKey(FormUID))
                {
                    if (EventiItem[FormUID].ContainsKey(interfaccia))
                    {
                        EventiItem[FormUID].Remove(interfaccia);
                        if (EventiItem[FormUID].Count == 0)
                        {
                            EventiItem.Remove(FormUID);
                        }
                    }
                }
            }
            catch (Exception er)
            {
                Utils.logger.WriteException(er, System.Diagnostics.TraceEventType.Critical, "");
            }
        }


        /// <summary>
        /// Returns the live dictionary rather than a copy, so changes made by the caller affect the
        /// manager.
        /// </summary>
        public Dictionary<ISAPEvent, ISAPEvent> getAllClass()
        {
            return AllClass;
        }

        /// <summary>
        /// Gestisce l'evento del caricamento dati della form da parte di SAP
        /// </summary>
        /// <param name="BusinessObjectInfo">Informazioni sull'evento</param>
        /// <param name="BubbleEvent">Propagazione evento</param>
        /// <returns>Esito</returns>
        public bool FormDataEventManager(ref SAPbouiCOM.BusinessObjectInfo BusinessObjectInfo, ref bool BubbleEvent)
        {

            // The manager's own interface members do no work; BubbleEvent is left as received.
            return true;
        }

        /// <summary>
        /// Inizializzazioni classi di eventi
        /// </summary>
        /// <param name="oEventManager">Event Manager di Sap</param>
        public void SetDatiGenerali(ref EventManager oEventManager)
        {

        }

        /// <summary>
        /// Inizializzazione punti di eventi
        /// </summary>
        /// <returns>Esito</returns>
        public bool InitDB()
        {
            return true;
        }

        /// <summary>
        /// Gestione evento sull'item
        /// </summary>
        /// <param name="FormUID">ID Form</param>
        /// <param name="pVal">Oggetto dell'item evento</param>
        /// <param name="BubbleEvent">Propagazione dell'envento</param>
        /// <returns>Esito</returns>
        public bool ItemEventManager(string FormUID, ref SAPbouiCOM.ItemEvent pVal, ref bool BubbleEvent)
        {
            return true;
        }

        /// <summary>
        /// Caricamento form personalizzate
        /// </summary>
        /// <returns>Esito</returns>
        public bool LoadMyForm()
        {
            return true;
        }

        /// <summary>
        /// Gestione evento menu
        /// </summary>
        /// <param name="pVal">Menu evento</param>
        /// <param name="BubbleEvent">Propagazione evento</param>
        /// <returns>Esito</returns>
        public bool MenuEventManager(ref SAPbouiCOM.MenuEvent pVal, ref bool BubbleEvent)
        {

            return true;
        }

        /// <summary>
        /// Gestione evento sulla parte destra del mmouse
        /// </summary>
        /// <param name="eventInfo">Informazioni sull'evento</param>
        /// <param name="BubbleEvent">Propagazione evento</param>
        /// <returns>Esito</returns>
        public bool RightClickEventManager(ref SAPbouiCOM.ContextMenuInfo eventInfo, ref bool BubbleEvent)
        {
            // Like the other interface members here, it returns true without acting on the event.
            return true;
        }
    }

}
