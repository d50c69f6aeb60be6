namespace BelvaTro.BusinessObjects.Session
{
    /// <summary>
    /// Accesso alle sessioni dei client per i servizi che le leggono con questo nome (Logistica, Items): passa
    /// dal gestore delle sessioni del server (BelvaTro.Services.Server.SessionManager).
    /// </summary>
    public class SessionManager
    {
        private static readonly SessionManager instance = new SessionManager();

        public static SessionManager GetInstance()
        {
            return instance;
        }

        public static string GetIncomingSessionID()
        {
            return BelvaTro.Services.Server.SessionManager.GetIncomingSessionID();
        }

        public string GetDBName(string sessionID)
        {
            return BelvaTro.Services.Server.SessionManager.GetInstance().GetDBName(sessionID);
        }

        public int GetSOAID(string sessionID)
        {
            return BelvaTro.Services.Server.SessionManager.GetInstance().GetSOAID(sessionID);
        }
    }
}
