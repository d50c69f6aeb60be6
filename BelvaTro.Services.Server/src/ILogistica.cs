using System.ServiceModel;
using BelvaTro.Services.Beans;


namespace BelvaTro.Services.Server
{
    /// <summary>
    /// Servizio che esegue E0/E1 per estrazione/scrittura di dati
    /// </summary>
    [ServiceContract]
    public interface ILogistica
    {

        /// <summary>
        /// ILogistica and IWarehouse both declare GetCausali; they are separate contracts, so the
        /// name does not clash.
        /// </summary>
        [OperationContract]
        byte[] GetCausali();

        /// <summary>
        /// Takes no arguments, so the list depends only on server-side data.
        /// </summary>
        [OperationContract]
        byte[] GetVettori();
    }
}
