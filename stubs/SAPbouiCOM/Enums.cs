// Stand-in for SAP Business One UI API (SAPbouiCOM): the enumerations the project uses, with the host's numbers.
namespace SAPbouiCOM
{
    /// <summary>
    /// Only the event types the project handles are listed. The UI API enumeration has more, and
    /// any other number cast to it shows as an unnamed value here.
    /// </summary>
    public enum BoEventTypes
    {
        et_ITEM_PRESSED = 1,
        et_KEY_DOWN = 2,
        et_GOT_FOCUS = 3,
        et_LOST_FOCUS = 4,
        et_COMBO_SELECT = 5,
        et_CLICK = 6,
        et_DOUBLE_CLICK = 7,
        et_MATRIX_LINK_PRESSED = 8,
        et_VALIDATE = 10,
        et_FORM_LOAD = 16,
        et_FORM_UNLOAD = 17,
        et_FORM_ACTIVATE = 18,
        et_FORM_CLOSE = 20,
        et_CHOOSE_FROM_LIST = 27,
        et_RIGHT_CLICK = 28,
        et_MENU_CLICK = 32,
        et_FORM_DATA_ADD = 33,
        et_FORM_DATA_UPDATE = 34,
        et_FORM_DATA_DELETE = 35,
        et_FORM_DATA_LOAD = 36
    }

    public enum BoAppEventTypes
    {
        aet_ShutDown = 0,
        aet_CompanyChanged = 1,
        aet_LanguageChanged = 2,
        aet_ServerTerminition = 3,
        aet_FontChanged = 4
    }

    public enum BoMessageTime
    {
        bmt_Short = 0,
        bmt_Medium = 1,
        bmt_Long = 2
    }

    public enum BoStatusBarMessageType
    {
        smt_None = 0,
        smt_Warning = 1,
        smt_Error = 2,
        smt_Success = 3
    }

    public enum BoMenuType
    {
        mt_SEPERATOR = 0,
        mt_STRING = 1,
        mt_POPUP = 2
    }

    public enum BoFormTypes
    {
        ft_Fixed = 0,
        ft_Sizable = 1,
        ft_Floating = 2,
        ft_Modal = 3,
        ft_ParentChild = 4,
        ft_Desktop = 5
    }

    public enum BoFormMode
    {
        fm_FIND_MODE = 0,
        fm_OK_MODE = 1,
        fm_UPDATE_MODE = 2,
        fm_ADD_MODE = 3,
        fm_VIEW_MODE = 4
    }

    public enum BoFormItemTypes
    {
        it_BUTTON = 4,
        it_STATIC = 8,
        it_EDIT = 16,
        it_FOLDER = 99,
        it_RECTANGLE = 100,
        it_COMBO_BOX = 113,
        it_LINKED_BUTTON = 116,
        it_PICTURE = 117,
        it_EXTEDIT = 118,
        it_CHECK_BOX = 121,
        it_MATRIX = 127,
        it_GRID = 128
    }

    public enum BoDataType
    {
        dt_SHORT_NUMBER = 1,
        dt_LONG_NUMBER = 2,
        dt_QUANTITY = 3,
        dt_PRICE = 4,
        dt_RATE = 5,
        dt_MEASURE = 6,
        dt_SUM = 7,
        dt_PERCENT = 8,
        dt_SHORT_TEXT = 9,
        dt_DATE = 10,
        dt_LONG_TEXT = 11
    }

    public enum BoFieldsType
    {
        ft_AlphaNumeric = 1,
        ft_Integer = 2,
        ft_Text = 3,
        ft_Date = 4,
        ft_Float = 5,
        ft_Sum = 7,
        ft_Price = 8,
        ft_Quantity = 9
    }

    public enum BoCellClickType
    {
        ct_Regular = 1,
        ct_Double = 2,
        ct_Linked = 4
    }

    // The values are the DI object types of the linked records.
    public enum BoLinkedObject
    {
        lf_None = 0,
        lf_GLAccounts = 1,
        lf_BusinessPartner = 2,
        lf_Items = 4,
        lf_Invoice = 13,
        lf_InvoiceCreditMemo = 14,
        lf_DeliveryNotes = 15,
        lf_DeliveryNotesReturns = 16,
        lf_Order = 17,
        lf_StockTransfers = 67
    }
}
