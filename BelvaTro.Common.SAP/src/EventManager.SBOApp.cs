namespace BelvaTro.Common.SAP
{
    public partial class EventManager
    {
        /// <summary>
        /// Imposta l'applicazione SAP collegata e le aggancia i gestori degli eventi.
        /// </summary>
        private void SetSBOApp(SAPbouiCOM.Application app)
        {
            SBO_Application = app;
            SBO_Application.AppEvent += SBO_Application_AppEvent;
            SBO_Application.ItemEvent += SBO_Application_ItemEvent;
            SBO_Application.MenuEvent += SBO_Application_MenuEvent;
            SBO_Application.FormDataEvent += SBO_Application_FormDataEvent;
            SBO_Application.RightClickEvent += SBO_Application_RightClickEvent;
        }
    }
}
