/*
 * Runs a two-step client handshake plus session-scoped queries. ConnectionRequest checks that the
 * SOAID is registered and active. It then creates a random integer sequence and stores a token
 * derived from that sequence and the client's token in the SessionManager under the incoming
 * session ID. Login must come later in the same session: CheckSequence reads that stored token
 * back, encrypts it with itself as key, and compares the result with the string the client sends.
 * On a match the session is marked as logged. The other operations resolve the SOAID or database
 * name from the current session, and Logout drops it.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using BelvaTro.BusinessLayer;
using BelvaTro.Common.Logging;
using BelvaTro.Server;
using BelvaTro.Services.Beans;
using BelvaTro.Services.ServiceManager;
using BelvaTro.BusinessObjects;
using BelvaTro.Common.Business;

namespace BelvaTro.Services.Server
{
    public class Connection : IConnection
    {
        /// <summary>
        /// ConnectionRequest passes these three values to GetSequenceRequest: 22 numbers drawn
        /// between the minimum and maximum bounds.
        /// </summary>
        private const int SEQUENCELENGTH = 22;
        private const int SEQUENCEMIN = 0;
        private const int SEQUENCEMAX = 44;

        /// <summary>
        /// Cached singleton; every method here shares it, so values written in ConnectionRequest
        /// are visible to Login in a later call.
        /// </summary>
        private readonly SessionManager sessionManager;

        public Connection()
        {
            this.sessionManager = SessionManager.GetInstance();
        }

        public bool CheckNewRegistrationRequest(int SOAID)
        {
            bool result = false;
            try
            {
                ConnectionServiceManager connSM = new ConnectionServiceManager();
                result = connSM.CheckNewRegistrationRequest(SOAID);
            }
            catch (Exception ex)
            {
                Logger.Error("Errore nella verifica riregistrazione client. "+ex.Message);
                Logger.Error(ex);
                throw new FaultException(ex.Message);
            }
            return result;
        }

        /// <summary>
        /// GetRemoteClientNumber fills the ref parameters. A false return means the SOAID is
        /// unknown. An empty token means the client is not registered, and an inactive registration
        /// is also refused. Only when all three checks pass are the sequence and the derived token
        /// saved against the session.
        /// </summary>
        public int[] ConnectionRequest(int SOAID)
        {
            string clientToken = "";
            string remoteServer = "";
            int[] sequence = null;
            string tokenID = "";
            string versionServer = "";
            bool checkActiveRegistration = false;
            ConnectionServiceManager connSM = new ConnectionServiceManager();
            if (connSM.GetRemoteClientNumber(SOAID, ref clientToken, ref remoteServer, ref versionServer, ref checkActiveRegistration))
            {
                if (clientToken.Equals(""))
                {
                    Logger.Log("Il client " + SOAID.ToString() + " non è stato registrato");
                    throw new FaultException("Il client " + SOAID.ToString() + " non è stato registrato");
                }
                else
                {
                    if (!checkActiveRegistration)
                    {
                        Logger.Log("Il client " + SOAID.ToString() + " non è attivo");
                        throw new FaultException("Il client " + SOAID.ToString() + " non è attivo");
                    }
                }

                // The WCF session ID becomes the key for every value stored below. Later calls in
                // the same session find them through GetIncomingSessionID.
                tokenID = SessionManager.GetIncomingSessionID();
                sequence = Common.SysUtils.GetSequenceRequest(SEQUENCEMIN, SEQUENCEMAX, SEQUENCELENGTH);
                Logger.Log("Richiesta di accesso per il client " + SOAID.ToString() + " con il SessionID " + tokenID);
            }
            else
            {
                Logger.Log("SOAID " + SOAID.ToString() + " non trovato");
                throw new FaultException("SOAID " + SOAID.ToString() + " non trovato");
            }

            // The server keeps the token computed from the sequence. The client receives only the
            // sequence and must compute the same token on its side for Login to succeed.
            string remoteClientToken = Common.SysUtils.GetIndexedString(sequence, clientToken);
            this.sessionManager.SetClientInformation(tokenID, remoteClientToken, clientToken, remoteServer, versionServer);
            return sequence;
        }

        public LoginInfo Login(string sequence)
        {
            LoginInfo info = null;
            string sessionID = SessionManager.GetIncomingSessionID();
            // This lookup sits outside the try, so a session without client information fails here
            // and never gets a LoginInfo.
            int SOAID = sessionManager.GetSOAID(sessionID);

            try
            {
                info = CheckSequence(sessionID, sequence);
            }
            catch (Exception ex)
            {
                Logger.Error("Errore durante il log del SOAID " + SOAID.ToString() + " con il SessionID " + sessionID);
                Logger.Error(ex);
                info = new LoginInfo(false, ex.Message);
            }

            // Only a successful result marks the session as logged. A failed attempt leaves the
            // session state unchanged.
            if (info.Result)
            {
                this.sessionManager.SetLogged(sessionID);
                Logger.Log("Client " + SOAID.ToString() + " loggato correttamente");
            }

            return info;
        }

        /// <summary>
        /// Both the SOAID and the database name come from the session, so this depends on
        /// ConnectionRequest having stored client information first.
        /// </summary>
        public DBConfiguration GetDBConfiguration()
        {
            DBConfiguration cfg = null;
            try
            {
                string sessionID = SessionManager.GetIncomingSessionID();
                int SOAID = this.sessionManager.GetSOAID(sessionID);
                string dbName = SessionManager.GetInstance().GetDBName(SessionManager.GetIncomingSessionID());
                ConnectionServiceManager connSM = new ConnectionServiceManager();
                cfg = connSM.GetDBConfiguration(SOAID, dbName);
            }
            catch (Exception ex)
            {
                Logger.Error("Errore nel reperimento del DBConfiguration. "+ex.Message);
                Logger.Error(ex);
                throw new FaultException(ex.Message);
            }
            return cfg;
        }


        /// <summary>
        /// Unlike the methods above, this one and CheckWipe do not wrap exceptions in
        /// FaultException, so errors reach the WCF layer as thrown.
        /// </summary>
        public void SetClientData(ClientData dati)
        {
            string sessionID = SessionManager.GetIncomingSessionID();
            int SOAID = this.sessionManager.GetSOAID(sessionID);
            ConnectionServiceManager connSM = new ConnectionServiceManager();
            connSM.SetClientData(SOAID, dati);
        }

        /// <summary>
        /// Does no work: it returns true whenever the call reaches the service.
        /// </summary>
        public bool ChkConnection()
        {
            return true;
        }

        public bool CheckWipe()
        {
            string sessionID = SessionManager.GetIncomingSessionID();
            int SOAID = this.sessionManager.GetSOAID(sessionID);
            ConnectionServiceManager connSM = new ConnectionServiceManager();
            return connSM.CheckWipe(SOAID);
        }


        /// <summary>
        /// Two separate try blocks, so the client can tell a missing session ID apart from a
        /// session that DropSession rejects.
        /// </summary>
        public void Logout()
        {
            string sessionID = "";
            try
            {
                sessionID = SessionManager.GetIncomingSessionID();
            }
            catch (Exception ex)
            {
                Logger.Error("Nessun token id trovato");
                Logger.Error(ex);
                throw new FaultException("Nessun token id trovato");
            }

            try
            {
                SessionManager.GetInstance().DropSession(sessionID);
            }
            catch (Exception ex)
            {
                Logger.Error("Token id non valido. La connessione potrebbe essere stata già chiusa");
                Logger.Error(ex);
                throw new FaultException("Token id non valido. La connessione potrebbe essere stata già chiusa");
            }
        }
        /// <summary>
        /// Recomputes the expected code from the stored remote token, using the token as both input
        /// and key. The match is exact and case-sensitive (string ==); a null sequence from the
        /// client simply fails.
        /// </summary>
        private LoginInfo CheckSequence(string sessionID, string sequence)
        {
            LoginInfo info = null;

            bool result = true;
            string remoteClientToken = sessionManager.GetRemoteClientToken(sessionID);
            string code = BelvaTro.Common.EncryptionUtils.EncryptString(remoteClientToken, remoteClientToken);
            // The initial true above is always overwritten here.
            result = sequence == code;

            if (result)
            {
                info = new LoginInfo(true, "Connessione avvenuta con successo");
            }
            else
            {
                Logger.Log("Sequenza errata per l'utente " + sessionManager.GetSOAID(sessionID).ToString());
                info = new LoginInfo(false, "Sequenza errata");
            }

            return info;
        }
    }
}
