using System.ServiceModel;
using BelvaTro.Services.Beans;
using BelvaTro.BusinessObjects;

namespace BelvaTro.Services.Server
{
    /// <summary>
    /// Servizio Promozioni
    /// </summary>
    [ServiceContract]
    public interface IPromozioni
    {
        /// <summary>
        ///  Dato un codice a barre, estra il dettaglio di un buono promozionale (OTDC_TRDC_TRANSACTIONS)
        /// </summary>
        /// <param name="dati"></param>
        /// <returns></returns>
        [OperationContract]
        byte[] GetBuonoByBarcode(byte[] dati);

        /// <summary>
        /// Dato un codice card estra un elenco di codici buono validi (OTDC_TRDC_TRANSACTIONS)
        /// </summary>
        /// <param name="dati"></param>
        /// <returns></returns>
        [OperationContract]
        byte[] GetBuoniUtilizzabiliByID(byte[] dati);
    }
}
