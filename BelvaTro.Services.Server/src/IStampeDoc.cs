using System.ServiceModel;
using BelvaTro.Services.Beans;

namespace BelvaTro.Services.Server
{
    /// <summary>
    /// Servizio che esegue E0/E1 per estrazione/scrittura di dati
    /// </summary>
    [ServiceContract]
    public interface IStampeDoc
    {
        /// <summary>
        /// Stampa un documento (rich = serializzazione di StampaDocServRic)
        /// </summary>
        /// <param name="rich"></param>
        [OperationContract]
        byte[] StampaDoc(byte[] rich);
    }
}
