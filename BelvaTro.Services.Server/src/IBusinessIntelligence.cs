/*
 * Declares the WCF service contract for warehouse and repair reports. Each print operation takes
 * its request as a serialized byte array and returns its result the same way, so client and server
 * must agree on both encodings.
 */
using System.ServiceModel;
using BelvaTro.Services.Beans;

namespace BelvaTro.Services.Server
{
    /// <summary>
    /// Servizio che esegue E0/E1 per estrazione/scrittura di dati
    /// </summary>
    [ServiceContract]
    public interface IBusinessIntelligence
    {
        [OperationContract]
        byte[] StampaSituazioneArticoli(byte[] richiesta);

        /// <summary>
        /// Unlike the print operations, the list lookups take no request data.
        /// </summary>
        [OperationContract]
        byte[] GetListaMagazzini();

        [OperationContract]
        byte[] GetListaLayout();

        [OperationContract]
        byte[] StampaGiacenza(byte[] richiesta);

        [OperationContract]
        byte[] StampaMovimenti(byte[] richiesta);

        [OperationContract]
        byte[] StampaEtichette(byte[] richiesta);

        [OperationContract]
        byte[] StampaGiacenzaCRiparazione(byte[] richiesta);

        [OperationContract]
        byte[] StampaAvanzamentoCRiparazione(byte[] richiesta);

    }
}
