// Stand-in for SAP Business One UI API (SAPbouiCOM): the client application as an add-on sees it. An example
// plays the client: it creates an Application, registers it with SboGuiApi under a connection string (the
// add-on gets that string as its first command-line argument), clicks items and menus or raises the events
// with the Raise* methods, and answers message boxes through MessageBoxAnswer.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace SAPbouiCOM
{
    public delegate void _IApplicationEvents_ItemEventEventHandler(string FormUID, ref ItemEvent pVal, out bool BubbleEvent);
    public delegate void _IApplicationEvents_MenuEventEventHandler(ref MenuEvent pVal, out bool BubbleEvent);
    public delegate void _IApplicationEvents_FormDataEventEventHandler(ref BusinessObjectInfo BusinessObjectInfo, out bool BubbleEvent);
    public delegate void _IApplicationEvents_RightClickEventEventHandler(ref ContextMenuInfo eventInfo, out bool BubbleEvent);
    public delegate void _IApplicationEvents_AppEventEventHandler(BoAppEventTypes EventType);

    public class SboGuiApi
    {
        private static readonly Dictionary<string, Application> clients = new Dictionary<string, Application>();
        private Application application;

        // Called by the client (the example) so that an add-on started with this connection string finds it.
        public static void Register(string sConnectionString, Application application)
        {
            lock (clients)
            {
                clients[sConnectionString] = application;
            }
        }

        /// <summary>
        /// Connect finds only an Application that was registered with Register in the same process,
        /// whereas the real SboGuiApi connects over COM to a running Business One client.
        /// </summary>
        public void Connect(string sConnectionString)
        {
            lock (clients)
            {
                if (sConnectionString == null || !clients.TryGetValue(sConnectionString, out application))
                {
                    throw new COMException("Connection - Could not find SBO that match the connection string [66000-85]");
                }
            }
        }

        public Application GetApplication(int Index = -1)
        {
            if (application == null)
            {
                throw new COMException("Connection - Not connected to the client application [66000-86]");
            }
            return application;
        }
    }

    public class Company
    {
        // The DI API company of the client's session, given by the example that plays the client.
        public object DICompany { get; set; }

        public object GetDICompany()
        {
            if (DICompany == null)
            {
                throw new COMException("The client has no DI API company connected");
            }
            return DICompany;
        }
    }

    public class Desktop
    {
        /// <summary>
        /// The stub always reports a fixed 1024 by 768 desktop, whereas the real Desktop gives the
        /// size of the running client's desktop.
        /// </summary>
        public int Width { get; set; } = 1024;
        public int Height { get; set; } = 768;
    }

    public class StatusBar
    {
        public string Text { get; private set; } = "";
        public BoStatusBarMessageType MessageType { get; private set; }
        public List<string> Texts { get; } = new List<string>();

        /// <summary>
        /// Nothing is shown and Seconds is ignored: the stub only records the text and its type,
        /// whereas the real status bar shows the message for the chosen length of time.
        /// </summary>
        public void SetText(string Text, BoMessageTime Seconds = BoMessageTime.bmt_Medium, BoStatusBarMessageType Type = BoStatusBarMessageType.smt_Error)
        {
            lock (Texts)
            {
                this.Text = Text;
                MessageType = Type;
                Texts.Add(Text);
            }
        }
    }

    public class EventFilter
    {
        internal readonly List<string> FormTypes = new List<string>();

        internal EventFilter(BoEventTypes eventType)
        {
            EventType = eventType;
        }

        public BoEventTypes EventType { get; private set; }

        public int Count
        {
            get { return FormTypes.Count; }
        }

        public void AddEx(string FormType)
        {
            if (!FormTypes.Contains(FormType))
            {
                FormTypes.Add(FormType);
            }
        }
    }

    public class EventFilters
    {
        private readonly List<EventFilter> filters = new List<EventFilter>();

        public int Count
        {
            get { return filters.Count; }
        }

        public EventFilter Add(BoEventTypes EventType)
        {
            EventFilter filter = filters.Find(f => f.EventType == EventType);
            if (filter == null)
            {
                filter = new EventFilter(EventType);
                filters.Add(filter);
            }
            return filter;
        }

        public EventFilter Item(int Index)
        {
            return filters[Index];
        }

        // With filters set, an event type that is not listed is not sent; a type listed with form
        // types is sent only for those forms.
        internal bool Passes(BoEventTypes eventType, string formType)
        {
            EventFilter filter = filters.Find(f => f.EventType == eventType);
            return filter != null && (formType == null || filter.FormTypes.Count == 0 || filter.FormTypes.Contains(formType));
        }
    }

    public class Application
    {
        private EventFilters filters;

        public Application()
        {
            Forms = new Forms(this);
            Menus = new Menus(null);
            Company = new Company();
            Desktop = new Desktop();
            StatusBar = new StatusBar();
        }

        public Forms Forms { get; private set; }
        public Menus Menus { get; private set; }
        public Company Company { get; private set; }
        public Desktop Desktop { get; private set; }
        public StatusBar StatusBar { get; private set; }

        // The button the user presses in the next message boxes (1, 2 or 3), and the texts they showed.
        public int MessageBoxAnswer { get; set; } = 1;
        public List<string> MessageBoxTexts { get; } = new List<string>();

        public event _IApplicationEvents_ItemEventEventHandler ItemEvent;
        public event _IApplicationEvents_MenuEventEventHandler MenuEvent;
        public event _IApplicationEvents_FormDataEventEventHandler FormDataEvent;
        public event _IApplicationEvents_RightClickEventEventHandler RightClickEvent;
        public event _IApplicationEvents_AppEventEventHandler AppEvent;

        /// <summary>
        /// No dialog is shown, and DefaultBtn and the button captions are ignored: every call only
        /// records Text and returns MessageBoxAnswer, whereas the real client shows a modal box and
        /// returns the number of the button the user pressed.
        /// </summary>
        public int MessageBox(string Text, int DefaultBtn = 1, string Btn1Caption = "Ok", string Btn2Caption = "", string Btn3Caption = "")
        {
            lock (MessageBoxTexts)
            {
                MessageBoxTexts.Add(Text);
            }
            return MessageBoxAnswer;
        }

        public void SetFilter(EventFilters oFilters = null)
        {
            filters = oFilters;
        }

        public EventFilters GetFilter()
        {
            return filters;
        }

        public void LoadBatchActions(ref string XmlStr)
        {
            BatchActions.Load(this, XmlStr);
        }

        // The user picks a menu entry: MenuEvent before the action, then after it unless a handler stopped it.
        public void ActivateMenuItem(string MenuUID)
        {
            Menus.Item(MenuUID);
            var pVal = new MenuEvent { MenuUID = MenuUID, BeforeAction = true };
            bool bubble;
            RaiseMenuEvent(ref pVal, out bubble);
            if (bubble)
            {
                pVal = new MenuEvent { MenuUID = MenuUID, BeforeAction = false };
                RaiseMenuEvent(ref pVal, out bubble);
            }
        }

        public void RaiseItemEvent(string FormUID, ref ItemEvent pVal, out bool BubbleEvent)
        {
            BubbleEvent = true;
            if (string.IsNullOrEmpty(pVal.FormUID))
            {
                pVal.FormUID = FormUID;
            }
            Form form = Forms.Find(FormUID);
            if (form != null && string.IsNullOrEmpty(pVal.FormTypeEx))
            {
                pVal.FormTypeEx = form.TypeEx;
                pVal.FormTypeCount = form.TypeCount;
                pVal.FormMode = (int)form.Mode;
            }
            _IApplicationEvents_ItemEventEventHandler handlers = ItemEvent;
            if (handlers == null || (filters != null && !filters.Passes(pVal.EventType, pVal.FormTypeEx)))
            {
                return;
            }
            foreach (_IApplicationEvents_ItemEventEventHandler handler in handlers.GetInvocationList())
            {
                bool bubble;
                handler(FormUID, ref pVal, out bubble);
                BubbleEvent &= bubble;
            }
        }

        public void RaiseMenuEvent(ref MenuEvent pVal, out bool BubbleEvent)
        {
            BubbleEvent = true;
            _IApplicationEvents_MenuEventEventHandler handlers = MenuEvent;
            if (handlers == null || (filters != null && !filters.Passes(BoEventTypes.et_MENU_CLICK, null)))
            {
                return;
            }
            foreach (_IApplicationEvents_MenuEventEventHandler handler in handlers.GetInvocationList())
            {
                bool bubble;
                handler(ref pVal, out bubble);
                BubbleEvent &= bubble;
            }
        }

        public void RaiseFormDataEvent(ref BusinessObjectInfo BusinessObjectInfo, out bool BubbleEvent)
        {
            BubbleEvent = true;
            _IApplicationEvents_FormDataEventEventHandler handlers = FormDataEvent;
            if (handlers == null || (filters != null && !filters.Passes(BusinessObjectInfo.EventType, BusinessObjectInfo.FormTypeEx)))
            {
                return;
            }
            foreach (_IApplicationEvents_FormDataEventEventHandler handler in handlers.GetInvocationList())
            {
                bool bubble;
                handler(ref BusinessObjectInfo, out bubble);
                BubbleEvent &= bubble;
            }
        }

        public void RaiseRightClickEvent(ref ContextMenuInfo eventInfo, out bool BubbleEvent)
        {
            BubbleEvent = true;
            _IApplicationEvents_RightClickEventEventHandler handlers = RightClickEvent;
            if (handlers == null)
            {
                return;
            }
            foreach (_IApplicationEvents_RightClickEventEventHandler handler in handlers.GetInvocationList())
            {
                bool bubble;
                handler(ref eventInfo, out bubble);
                BubbleEvent &= bubble;
            }
        }

        public void RaiseAppEvent(BoAppEventTypes EventType)
        {
            AppEvent?.Invoke(EventType);
        }

        // An item event that the client itself raises for a form (a click, a press, a close).
        internal bool RaiseFormEvent(Form form, string itemUid, BoEventTypes eventType, bool beforeAction)
        {
            var pVal = new ItemEvent
            {
                FormUID = form.UniqueID,
                FormTypeEx = form.TypeEx,
                FormTypeCount = form.TypeCount,
                FormMode = (int)form.Mode,
                ItemUID = itemUid ?? "",
                EventType = eventType,
                BeforeAction = beforeAction,
                ActionSuccess = !beforeAction
            };
            bool bubble;
            RaiseItemEvent(form.UniqueID, ref pVal, out bubble);
            return bubble;
        }
    }
}
