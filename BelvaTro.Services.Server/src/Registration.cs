/*
 * Exposes user registration operations as a WCF service. Each operation creates a fresh
 * RegistrationBusinessManager and forwards its arguments to it. Any exception is logged twice,
 * first as a text naming the SOA id or user and then as the full exception. It is then rethrown to
 * the client as a FaultException that carries the original message.
 */
using System;
using System.ServiceModel;
using BelvaTro.Common.Logging;
using BelvaTro.Services.Beans;
namespace BelvaTro.Services.Server
{
    public class Registration : IRegistration
    {
        /// <summary>
        /// Explicit interface implementation, so callers reach it only through IRegistration. The
        /// password and registration id are passed to the manager unchanged.
        /// </summary>
        void IRegistration.SetRegistrationCode(int SOAID, string SOAPassword, string registrationID)
        {
          try
          {
            ServiceManager.RegistrationBusinessManager um = new ServiceManager.RegistrationBusinessManager();
            um.SetRegistrationCode(SOAID, SOAPassword, registrationID);
          }
          catch (Exception ex)
          {
            Logger.Error("Errore durante l'attivazione dell'utente " + SOAID.ToString());
            Logger.Error(ex);
            throw new FaultException("Errore durante l'attivazione dell'utente " + SOAID.ToString() + ". " + ex.Message);
          }
        }

      /// <summary>
      /// Follows the same flow as SetRegistrationCode but sends no password. It logs and faults
      /// with the same activation text as that method.
      /// </summary>
      void IRegistration.SetNewRegistrationCode(int SOAID, string registrationID)
    {
      try
      {
        ServiceManager.RegistrationBusinessManager um = new ServiceManager.RegistrationBusinessManager();
        um.SetNewRegistrationCode(SOAID, registrationID);
      }
      catch (Exception ex)
      {
        Logger.Error("Errore durante l'attivazione dell'utente " + SOAID.ToString());
        Logger.Error(ex);
        throw new FaultException("Errore durante l'attivazione dell'utente " + SOAID.ToString() + ". " + ex.Message);
      }
    }


    /// <summary>
    /// Returns the SOA id produced by the manager, which also receives the "Services" app setting
    /// as the service location. If that setting is missing, AppSettings.Get returns null and the
    /// null is passed on as it is.
    /// </summary>
    public int RegisterUser(string user, string password, string defaultSAPDB, string whsCode, string application)
        {
            int SOAID = 0;
          try
          {
            string serviceLocation = System.Configuration.ConfigurationManager.AppSettings.Get("Services");
            Uri Via = OperationContext.Current.RequestContext.RequestMessage.Properties.Via;

            ServiceManager.RegistrationBusinessManager um = new ServiceManager.RegistrationBusinessManager();
            SOAID = um.RegisterUser(user, password, defaultSAPDB, whsCode, application, serviceLocation);
          }
          catch (Exception ex)
          {
            Logger.Error("Errore durante la registrazione dell'utente " + user);
            Logger.Error(ex);
            throw new FaultException("Errore durante la registrazione dell'utente " + user + ". " + ex.Message);
          }
          // Reached only when no exception occurred, so the value is always the manager's result
          // and never the initial 0 from a failed call.
          return SOAID;

        }
    }
}
