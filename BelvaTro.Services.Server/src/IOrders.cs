using System;
using System.ServiceModel;
using BelvaTro.Services.Beans;

namespace BelvaTro.Services.Server
{
    /// <summary>
    /// Servizio che esegue E0/E1 per estrazione/scrittura di dati
    /// </summary>
    [ServiceContract]
    public interface IOrders

    {
        /// <summary>
        /// Inserisce un ordine (dati = oggetto serializzato sotto forma di array)
        /// </summary>
        /// <param name="dati">Serializzazione di BelvaTro.BusineesLayer.DocumentBatch</param>
        /// <returns></returns>
        [OperationContract]
        int InsertOrderQueue(Guid uniqueRecordID, byte[] dati);

        /// <summary>
        /// Ritorna l'oggetto come aggiornato sul DB (l'oggetto SyncReturn ha NumSAP a -1 se non è ancora stato eseguito)
        /// </summary>
        /// <param name="orderID"></param>
        /// <returns></returns>
        [OperationContract]
        SyncReturn GetInsertedOrder(int orderID);


    }
}
