using System.ServiceModel;
using BelvaTro.Services.Beans;

namespace BelvaTro.Services.Server
{
    /// <summary>
    /// Servizio che esegue E0/E1 per estrazione/scrittura di dati
    /// </summary>
    [ServiceContract]
    public interface IChiusuraGiornata
    {
        /// <summary>
        /// The result is a long while localID is also a long, so a client can store the returned
        /// value against its local record.
        /// </summary>
        [OperationContract]
        long ChiudiGiornata(long localID, byte[] dati);
    }
}
