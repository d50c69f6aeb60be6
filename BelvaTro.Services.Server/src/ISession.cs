using System.ServiceModel;
using BelvaTro.Services.Beans;

namespace BelvaTro.Services.Server
{
    /// <summary>
    /// Servizio che esegue E0/E1 per estrazione/scrittura di dati
    /// </summary>
    [ServiceContract]
    public interface ISession
    {
        /// <summary>
        /// Apre una sessione e ritorna un SessionID che il client può reiterare
        /// </summary>
        /// <param name="SOAID"></param>
        /// <returns></returns>
        [OperationContract]
        string OpenSession(int SOAID);

    }
}
