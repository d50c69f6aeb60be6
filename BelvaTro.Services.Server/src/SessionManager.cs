/*
 * Keeps the server's client sessions in one process-wide dictionary keyed by session ID and
 * guarded by a single lock. OpenSession creates sessions; they are filled with connection data and
 * marked logged as the client connects and logs in. The request inspector and the services read
 * them to find the client's SOAID and company database. Every public instance member takes
 * thisLock while the private GetSession does not, so GetSession may only run with the lock held.
 * Sessions live only in memory, and in this class only DropSession removes them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;

namespace BelvaTro.Services.Server
{
    /// <summary>
    /// Sessioni dei client in memoria, indicizzate per SessionID (il GUID dato da OpenSession che il
    /// client rimanda nell'header SOAP "token", namespace "ns").
    /// </summary>
    public class SessionManager
    {
        public class SessionInformation
        {
            public SessionInformation(string sessionID, int SOAID)
            {
                this.SessionID = sessionID;
                this.SOAID = SOAID;
                this.LastOperation = "";
                // A new session is not logged, has no tokens, and has a LastOperationSize of 0
                // until the calls below fill them in.
                this.LastOperationDate = DateTime.Now;
                this.Properties = new List<KeyValuePair<string, object>>();
            }

            public string SessionID { get; set; }
            public int SOAID { get; set; }
            public bool Logged { get; set; }
            /// <summary>
            /// Token atteso dal login, ricavato dalla sequenza inviata con ConnectionRequest.
            /// </summary>
            public string RemoteClientToken { get; set; }
            public string ClientToken { get; set; }
            public string RemoteServer { get; set; }
            public string VersionServer { get; set; }
            /// <summary>
            /// Azienda (database SAP) del client, nota dalla richiesta di connessione.
            /// </summary>
            public string DefaultSAPDB { get; set; }
            public string LastOperation { get; set; }
            public DateTime LastOperationDate { get; set; }
            public int LastOperationSize { get; set; }
            public List<KeyValuePair<string, object>> Properties { get; set; }
        }

        /// <summary>
        /// The private constructor makes GetInstance the only way to reach this instance, so all
        /// callers share one dictionary.
        /// </summary>
        private static readonly SessionManager singleton = new SessionManager();
        /// <summary>
        /// String keys compare ordinally and case-sensitively, so a client must send the session ID
        /// exactly as OpenSession returned it.
        /// </summary>
        private readonly Dictionary<string, SessionInformation> sessions = new Dictionary<string, SessionInformation>();
        private readonly Object thisLock = new Object();

        private SessionManager()
        {
        }

        public static SessionManager GetInstance()
        {
            return singleton;
        }

        /// <summary>
        /// SessionID della richiesta in corso, letto dall'header "token" (namespace "ns").
        /// </summary>
        public static string GetIncomingSessionID()
        {
            // Works only inside a WCF operation, where OperationContext.Current is set; GetHeader
            // throws when the request has no "token" header.
            return OperationContext.Current.IncomingMessageHeaders.GetHeader<string>("token", "ns");
        }

        public void StartSession(string sessionID, int SOAID)
        {
            lock (thisLock)
            {
                // The indexer replaces any session already stored under the same ID instead of
                // throwing.
                sessions[sessionID] = new SessionInformation(sessionID, SOAID);
            }
        }

        /// <summary>
        /// Dati della richiesta di connessione: token atteso dal login, codice di registrazione,
        /// azienda del client (remoteServer) e versione del server.
        /// </summary>
        public void SetClientInformation(string tokenID, string remoteClientToken, string clientToken, string remoteServer, string versionServer)
        {
            lock (thisLock)
            {
                SessionInformation session = GetSession(tokenID);
                session.RemoteClientToken = remoteClientToken;
                session.ClientToken = clientToken;
                session.RemoteServer = remoteServer;
                session.VersionServer = versionServer;
                // DefaultSAPDB takes the same remoteServer value, so GetDBName returns the company
                // named in the connection request.
                session.DefaultSAPDB = remoteServer;
            }
        }

        public void SetLogged(string sessionID)
        {
            lock (thisLock)
            {
                GetSession(sessionID).Logged = true;
            }
        }

        public bool IsLogged(string sessionID)
        {
            lock (thisLock)
            {
                SessionInformation session;
                // Unlike the getters below, this returns false for a null or unknown ID instead of
                // throwing, which lets the inspector reject with its own message.
                return sessionID != null && sessions.TryGetValue(sessionID, out session) && session.Logged;
            }
        }

        public int GetSOAID(string sessionID)
        {
            lock (thisLock)
            {
                return GetSession(sessionID).SOAID;
            }
        }

        public string GetDBName(string sessionID)
        {
            lock (thisLock)
            {
                return GetSession(sessionID).DefaultSAPDB;
            }
        }

        public string GetRemoteClientToken(string sessionID)
        {
            lock (thisLock)
            {
                string token = GetSession(sessionID).RemoteClientToken;
                // Null or empty means SetClientInformation has not yet stored a token for this
                // session.
                if (string.IsNullOrEmpty(token))
                {
                    throw new Exception("Nessuna richiesta di connessione per la sessione " + sessionID);
                }
                return token;
            }
        }

        /// <summary>
        /// Un SessionID sconosciuto è ignorato: l'operazione stessa decide come rispondere.
        /// </summary>
        public void UpdateLastOperation(string sessionID, string operation, int dataLength)
        {
            lock (thisLock)
            {
                SessionInformation session;
                if (sessionID != null && sessions.TryGetValue(sessionID, out session))
                {
                    session.LastOperation = operation;
                    session.LastOperationDate = DateTime.Now;
                    // dataLength is the request's Content-Length as read by the inspector, or 0
                    // when it could not be read.
                    session.LastOperationSize = dataLength;
                }
            }
        }

        public void DropSession(string sessionID)
        {
            lock (thisLock)
            {
                // An unknown ID is reported as an error rather than ignored, and a null ID makes
                // Remove throw ArgumentNullException.
                if (!sessions.Remove(sessionID))
                {
                    throw new Exception("Sessione " + sessionID + " non trovata");
                }
            }
        }

        public List<SessionInformation> GetActiveSessions()
        {
            lock (thisLock)
            {
                // The list is a copy taken under the lock, so callers can enumerate it while
                // sessions come and go, but the SessionInformation objects in it are the stored
                // ones.
                return sessions.Values.ToList();
            }
        }

        private SessionInformation GetSession(string sessionID)
        {
            SessionInformation session;
            // The null check keeps TryGetValue from throwing ArgumentNullException, so null and
            // unknown IDs both end in the same "non trovata" exception.
            if (sessionID == null || !sessions.TryGetValue(sessionID, out session))
            {
                throw new Exception("Sessione " + sessionID + " non trovata");
            }
            return session;
        }
    }
}
