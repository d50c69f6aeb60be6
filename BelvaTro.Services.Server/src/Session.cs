/*
 * Opens client sessions and checks every incoming WCF request against them. OpenSession registers
 * a new GUID in the SessionManager singleton, and the client then sends that GUID in the SOAP
 * header "token", namespace "ns". SessionServiceBehavior, usable as a configuration behavior
 * extension, attaches a SessionDispatchMessageInspector to each endpoint, which runs before every
 * operation. The inspector initializes BLManager and CompanyManager when they are not yet
 * initialized and rejects requests without a token or, for most operations, without a logged-in
 * session. It also records the session's last operation, and any rejection reaches the client as a
 * FaultException.
 */
using System;
using BelvaTro.Common.Business;
using BelvaTro.Common.SAP;
using BelvaTro.Common;
using BelvaTro.Common.Logging;
using BelvaTro.Server;
using System.ServiceModel.Dispatcher;
using System.ServiceModel.Channels;
using System.ServiceModel;
using System.ServiceModel.Configuration;
using System.ServiceModel.Description;
using System.Collections.ObjectModel;
using System.ServiceModel.Web;
using BelvaTro.Common.Data;
using System.Xml.XPath;
using BelvaTro.Services.Beans;

namespace BelvaTro.Services.Server
{
    public class Session : ISession
    {
        public string OpenSession(int SOAID)
        {
            // Logged stays false until SetLogged is called for this ID, so until then the
            // inspector lets through only the operations it exempts from the login check.
            string sessionID = Guid.NewGuid().ToString();
            SessionManager sm = SessionManager.GetInstance();
            sm.StartSession(sessionID, SOAID);
            return sessionID;
        }
    }

    public class SessionDispatchMessageInspector : IDispatchMessageInspector
    {
        public object AfterReceiveRequest(ref Message request, IClientChannel channel, InstanceContext instanceContext)
        {
            SessionManager sm = SessionManager.GetInstance();
            // Checked on every request, so BLManager is set up by the first request that finds it
            // uninitialized, with the blDefault and blDefaultServer app settings as providers.
            if (!BLManager.GetInstance().Inizialized)
            {
                Logger.Log("Inizializzazione BLManager");
                String[] providers = new string[2];
                providers[0] = System.Configuration.ConfigurationManager.AppSettings.Get("blDefault");
                providers[1] = System.Configuration.ConfigurationManager.AppSettings.Get("blDefaultServer");
                try
                {
                    string customBl = System.Configuration.ConfigurationManager.AppSettings.Get("blCustom");
                    // A missing or unloadable custom assembly is only logged, and initialization
                    // goes on with the default providers.
                    BLManager.GetInstance().SetCustomAssembly(customBl);
                }
                catch (Exception)
                {
                    Logger.Error("Nessuna BL custom o file non trovato");
                }
                BLManager.GetInstance().Initialize(providers, "BelvaTro.Server", "*");
            }
            try
            {
                if (!CompanyManager.GetInstance().Initialized)
                {
                    Logger.Log("Inizializzazione CompanyManager");
                    CompanyManager.GetInstance().Inizialize();
                }
            }
            catch (Exception ex)
            {
                // A CompanyManager failure is logged but does not stop the request.
                Logger.Error("Impossibile inizializzare CompanyManager: " + ex.Message);
                Logger.Error(ex);
            }
            
            try
            {
                string SessionID = "";
                bool updateSession = false;
                // Matching is a case-insensitive substring test on the path or SOAP action.
                // Monitor paths, CardIDExists and CreateSwUpdate may arrive without a token; any
                // other request without the header makes GetHeader throw, reported as "Nessun
                // session ID assegnato".
                if (!request.Headers.To.AbsolutePath.ToLower().Contains("/monitor/")
                    && !request.Headers.Action.ToLower().Contains("icardsemplified/cardidexists")
                    && !request.Headers.Action.ToLower().Contains("iupdates/createswupdate")
                    )
                {
                    try
                    {
                        SessionID = request.Headers.GetHeader<string>("token", "ns");
                        updateSession = true;
                    }
                    catch (Exception)
                    {
                        throw new Exception("Nessun session ID assegnato");
                    }
                }

                //Controllo comunque su operazioni che richiedono autenticazione
                if (!request.Headers.To.AbsolutePath.ToLower().Contains("/monitor/")
                    && !request.Headers.Action.ToLower().Contains("iconnection/connectionrequest")
                    && !request.Headers.Action.ToLower().Contains("iconnection/login")
                    && !request.Headers.Action.ToLower().Contains("iconnection/logout")
                    && !request.Headers.Action.ToLower().Contains("iregistration/setregistrationcode")
                    && !request.Headers.Action.ToLower().Contains("iconnection/checknewregistrationrequest")
                    && !request.Headers.Action.ToLower().Contains("iregistration/setnewregistrationcode")
                    && !request.Headers.Action.ToLower().Contains("icardsemplified/cardidexists")
                    && !request.Headers.Action.ToLower().Contains("iupdates/createswupdate")
                    )
                {
                    // Connection, login, logout and registration calls need only the token;
                    // everything else also needs a session marked logged. SessionID is empty only
                    // for the token-free operations, which this list also exempts, so IsLogged
                    // never sees an empty ID.
                    if (!sm.IsLogged(SessionID))
                    {
                        throw new Exception("Utente non loggato");
                    }
                }

                if (updateSession)
                {
                    int DataLength = 0;
                    try
                    {
                        // When the HTTP request property or its Content-Length header is missing,
                        // the cast or ToString throws, the catch swallows it, and DataLength stays
                        // 0.
                        int.TryParse(((HttpRequestMessageProperty)OperationContext.Current.IncomingMessageProperties["httpRequest"]).Headers["Content-Length"].ToString(), out DataLength);
                    }
                    catch (Exception) { }
                    sm.UpdateLastOperation(SessionID, request.Headers.Action.ToLower(), DataLength);
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                // Every failed check above, including a missing token or a session not logged in,
                // is logged first, and the client receives the original message appended to the
                // fault text.
                throw new FaultException("Errore durante la richiesta del servizio: " + ex.Message); // This will create a new SOAP Fault in the response
            }
            // No correlation state is returned because BeforeSendReply does nothing with the
            // reply.
            return null;
        }

        public void BeforeSendReply(ref Message reply, object correlationState)
        {
        }
    }

    public class SessionServiceBehavior : BehaviorExtensionElement, IServiceBehavior
    {
        public void AddBindingParameters(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase, Collection<ServiceEndpoint> endpoints, BindingParameterCollection bindingParameters)
        {

        }

        public void ApplyDispatchBehavior(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
        {

            foreach (ChannelDispatcher disp in serviceHostBase.ChannelDispatchers)
            {
                foreach (EndpointDispatcher endPointDisp in disp.Endpoints)
                {
                    // Every endpoint of every channel dispatcher gets its own inspector instance,
                    // so all operations of the service pass through the session checks.
                    endPointDisp.DispatchRuntime.MessageInspectors.Add(new SessionDispatchMessageInspector());
                }
            }
        }

        public void Validate(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
        {
        }

        public override System.Type BehaviorType
        {
            get { return this.GetType(); }
        }

        /// <summary>
        /// Together with BehaviorType, this lets WCF configuration build the behavior: the element
        /// simply returns a new instance of its own class.
        /// </summary>
        protected override object CreateBehavior()
        {
            return new SessionServiceBehavior();
        }
    }
}
