using System.ServiceModel;
using BelvaTro.Services.Beans;

namespace BelvaTro.Services.Server
{
    /// <summary>
    /// Servizio che esegue E0/E1 per estrazione/scrittura di dati
    /// </summary>
    [ServiceContract]
    public interface IRegistration
    {
        /// <summary>
        /// Takes the password as a plain string argument, so message or transport security decides
        /// how it travels.
        /// </summary>
        [OperationContract]
        void SetRegistrationCode(int SOAID, string SOAPassword, string registrationID);

        /// <summary>
        /// Imosta una registrazione direttamente senza chiederla 
        /// </summary>
        /// <param name="SOAID">Identificativo univoco SBO</param>
        /// <returns></returns>
        [OperationContract]
        void SetNewRegistrationCode(int SOAID, string registrationID);

        /// <summary>
        /// Returns an int instead of a result object, so callers can learn the outcome only from
        /// that number.
        /// </summary>
        [OperationContract]
        int RegisterUser(string user, string password, string defaultSAPDB, string whsCode, string application);

    }

}
