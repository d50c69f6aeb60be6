using System.ServiceModel;
using BelvaTro.Services.Beans;

namespace BelvaTro.Services.Server
{
    /// <summary>
    /// Servizio che esegue E0/E1 per estrazione/scrittura di dati
    /// </summary>
    [ServiceContract]
    public interface IFidelityCard
    {
        /// <summary>
        /// Estrae il contovirtuale di un cliente
        /// </summary>
        /// <param name="dati">serializzazione BpCardService</param>
        /// <returns></returns>
        [OperationContract]
        byte[] GetContoVirtuale(byte[] dati);

        /// <summary>
        /// Estrae il contovirtuale di un cliente
        /// </summary>
        /// <param name="dati">serializzazione BpCardService</param>
        /// <returns></returns>
        [OperationContract]
        byte[] GetCVSituazCard(byte[] dati);

        /// <summary>
        /// Inserisce un buono manuale (dati è serializzazione di BpCardSituazColonnaService)
        /// </summary>
        /// <param name="dati">serializzazione BpCardSituazColonnaService</param>
        /// <returns></returns>
        [OperationContract]
        bool InsertBuonoManuale(byte[] dati);

        /// <summary>
        /// Estrae la situazione della card (TADBP_CARDSITUAZ)
        /// </summary>
        /// <param name="dati"></param>
        /// <returns></returns>
        [OperationContract]
        byte[] GetSituazioneCard(byte[] dati);

        /// <summary>
        /// Estrae il dettaglio delle vendite/resi che hanno generato i punti presenti sulla TADBP_CARDSITUAZ
        /// </summary>
        /// <param name="dati"></param>
        /// <returns></returns>
        [OperationContract]
        byte[] GetDettaglioVendSituazioneCard(byte[] dati);


        /// <summary>
        /// Ritorna alcune informazioni dal file di configurazione del server (informazioni su punti, valori buoni)
        /// </summary>
        /// <returns></returns>
        [OperationContract]
        byte[] GetFidelityCfg();

        /// <summary>
        /// Ritorna il ruid della capostipite della famiglia (EXTRACT)
        /// </summary>
        /// <param name="dati"></param>
        /// <returns></returns>
        [OperationContract]
        long GetCapoFamiglia(byte[] dati);

        /// <summary>
        /// Ritorna i punti acquisiti totali della famiglia (EXTRACT)
        /// </summary>
        /// <param name="dati"></param>
        /// <returns></returns>
        [OperationContract]
        decimal GetPuntiRaggiunti(byte[] dati);

        /// <summary>
        /// Ritorna il dettaglio del buono identificato tramite codice a barre
        /// </summary>
        /// <param name="dati"></param>
        /// <returns></returns>
        [OperationContract]
        decimal GetBuonoByBarcode(byte[] dati);

        /// <summary>
        /// Ritorna un array di 2 elementi. 0=> numero di buoni emessi. 1=> importo totale
        /// </summary>
        /// <param name="dati"></param>
        /// <returns></returns>
        [OperationContract]
        long[] GetBuoniEmessi(byte[] dati);

        /// <summary>
        /// Takes a plain int sale ID, unlike most operations here, which take serialized bytes.
        /// </summary>
        [OperationContract]
        byte[] GetBuoniEmessiByVendita(int idVendita);

        /// <summary>
        /// The parameters and result are typed object, so every concrete type sent must be known to
        /// the serializer, or the call fails at serialization.
        /// </summary>
        [OperationContract]
        object CustomMethod1(object[] parametri);
        /// <summary>
        /// Same untyped shape as CustomMethod1; the known-type limits of the serializer apply.
        /// </summary>
        [OperationContract]
        object CustomMethod2(object[] parametri);
        /// <summary>
        /// Same untyped shape as CustomMethod1; the known-type limits of the serializer apply.
        /// </summary>
        [OperationContract]
        object CustomMethod3(object[] parametri);
        /// <summary>
        /// Same untyped shape as CustomMethod1; the known-type limits of the serializer apply.
        /// </summary>
        [OperationContract]
        object CustomMethod4(object[] parametri);

        /// <summary>
        /// Stampa il buono iRetail
        /// </summary>
        /// <param name="richiesta"></param>
        /// <returns></returns>
        [OperationContract]
        byte[] StampaBuonoFidelity(byte[] richiesta);

        /// <summary>
        /// This is a void operation without IsOneWay, so the client blocks until the server
        /// replies.
        /// </summary>
        [OperationContract]
        void SetBuonoStampato(byte[] dati);

    }
}
