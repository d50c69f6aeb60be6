// Stand-in for SAP Business One UI API (SAPbouiCOM): the event-information objects handed to the add-on's
// handlers; an example that plays the client fills them in.
namespace SAPbouiCOM
{
    public interface IChooseFromListEvent
    {
        string ChooseFromListUID { get; set; }
        DataTable SelectedObjects { get; set; }
    }

    /// <summary>
    /// Every property here has a public setter, so a caller can build the event itself; in the UI
    /// API these event properties are read-only and only the client fills them in.
    /// </summary>
    public class ItemEvent : IChooseFromListEvent
    {
        public string FormUID { get; set; } = "";
        public string FormTypeEx { get; set; } = "";
        public int FormTypeCount { get; set; }
        public int FormMode { get; set; }
        public string ItemUID { get; set; } = "";
        public string ColUID { get; set; } = "";
        public int Row { get; set; } = -1;
        public BoEventTypes EventType { get; set; }
        public bool BeforeAction { get; set; }
        public bool ActionSuccess { get; set; }
        public bool InnerEvent { get; set; }
        public bool ItemChanged { get; set; }
        public int CharPressed { get; set; }
        public string ChooseFromListUID { get; set; } = "";
        public DataTable SelectedObjects { get; set; }
    }

    public class MenuEvent
    {
        public string MenuUID { get; set; } = "";
        public bool BeforeAction { get; set; }
        public bool InnerEvent { get; set; }
    }

    public class BusinessObjectInfo
    {
        public string FormUID { get; set; } = "";
        public string FormTypeEx { get; set; } = "";
        public BoEventTypes EventType { get; set; }
        public bool BeforeAction { get; set; }
        public bool ActionSuccess { get; set; }
        public string Type { get; set; } = "";
        public string ObjectKey { get; set; } = "";
    }

    public class ContextMenuInfo
    {
        public string FormUID { get; set; } = "";
        public string ItemUID { get; set; } = "";
        public string ColUID { get; set; } = "";
        public int Row { get; set; } = -1;
        public BoEventTypes EventType { get; set; } = BoEventTypes.et_RIGHT_CLICK;
        public bool BeforeAction { get; set; }
        public bool ActionSuccess { get; set; }
    }
}
