using System.ServiceModel;
using BelvaTro.Services.Beans;

namespace BelvaTro.Services.Server
{
    /// <summary>
    /// Servizio che esegue E0/E1 per estrazione/scrittura di dati
    /// </summary>
    [ServiceContract]
    public interface ICardSemplified
    {

        /// <summary>
        /// This is the only operation of this contract, so an endpoint bound to it can check card
        /// IDs and nothing else.
        /// </summary>
        [OperationContract]
        bool CardIDExists(string cardID);
    }
}
