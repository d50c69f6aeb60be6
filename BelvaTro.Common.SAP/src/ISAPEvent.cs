/*
 * Contract for a handler of SAP UI item, menu and form-data events, plus calls that set up the
 * database and forms. The event methods take BubbleEvent by reference.
 */
using SAPbobsCOM;
using SAPbouiCOM;

namespace BelvaTro.Common.SAP
{
	public interface ISAPEvent
	{

        void SetDatiGenerali(ref EventManager eventManager);
        bool ItemEventManager(string FormUID, ref ItemEvent pVal, ref bool BubbleEvent);
        bool MenuEventManager(ref MenuEvent pVal, ref bool BubbleEvent);
        bool FormDataEventManager(ref BusinessObjectInfo BusinessObjectInfo, ref bool BubbleEvent);
        bool InitDB();
        bool LoadMyForm();
	}

    /// <summary>
    /// Adds handling of right-click context menu events.
    /// </summary>
    public interface ISAPEventEnhanced : ISAPEvent
    {
        bool RightClickEventManager(ref ContextMenuInfo eventInfo, ref bool BubbleEvent);
    }
}
