/*
 * Declares the WCF contract for software and database updates. The operations that take IDUpdate
 * all refer to one update record.
 */
using System;
using System.ServiceModel;
using BelvaTro.Services.Beans;

namespace BelvaTro.Services.Server
{
    /// <summary>
    /// Servizio che esegue E0/E1 per estrazione/scrittura di dati
    /// </summary>
    [ServiceContract]
    public interface IUpdates
    {
        [OperationContract]
        PackUpdate[] GetUpdates();

        [OperationContract]
        PackUpdate GetSwUpdates();

        /// <summary>
        /// startPos and buffer select a slice of the update's content, so a large package can be
        /// fetched over several calls.
        /// </summary>
        [OperationContract]
        PartialUpdate GetPartialUpdate(int IDUpdate, int startPos, int buffer);

        [OperationContract]
        void UpdateDownloaded(int IDUpdate);

        [OperationContract]
        void UpdateApplied(int IDUpdate, DateTime Data);

        [OperationContract]
        void UpdateFault(int IDUpdate, DateTime Data, string errorDescription);

        [OperationContract]
        CreateSwUpdateResult CreateSwUpdate(string dbName);
    }
}
