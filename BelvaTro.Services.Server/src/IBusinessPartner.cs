using System.ServiceModel;
using BelvaTro.Services.Beans;

namespace BelvaTro.Services.Server
{
    /// <summary>
    /// Servizio che esegue E0/E1 per estrazione/scrittura di dati
    /// </summary>
    [ServiceContract]
    public interface IBusinessPartner
    {

        /// <summary>
        /// Recupera gli indirizzi per BP
        /// </summary>
        /// <param name="cardCode">CardCode BP</param>
        /// <returns></returns>
        [OperationContract]
        byte[] GetIndirizzi(string cardCode, char addressType);

        /// <summary>
        /// Individua un BP
        /// </summary>
        /// <param name="cardCode">CardCode BP</param>
        /// <returns></returns>
        [OperationContract]
        byte[] GetBP(string cardCode);

        /// <summary>
        /// Estrae il valore del fido associato ad una carta
        /// </summary>
        /// <returns></returns>
        [OperationContract]
        decimal GetFidoCard(long dati);

        /// <summary>
        /// Estrae lo sconto raggiunto dalla card (TADSC130_CARDSCONTI)
        /// </summary>
        /// <param name="dati"></param>
        /// <returns></returns>
        [OperationContract]
        decimal GetScontoRaggiuntoCard(long dati);

        /// <summary>
        /// Estrae l'oggetto BPCard identificato tramite il numero carta
        /// </summary>
        /// <param name="dati">ID Carta</param>
        /// <returns></returns>
        [OperationContract]
        byte[] GetTesseraSconto(long dati);

        /// <summary>
        /// Estrae l'oggetto BPCard identificato tramite barcode
        /// </summary>
        /// <param name="dati">Barcode</param>
        /// <returns></returns>
        [OperationContract]
        byte[] GetTesseraScontoByBarcode(string dati);

        /// <summary>
        /// Indica se la tessera è valida (ovvero non risulta associata ad alcun BP)
        /// </summary>
        /// <param name="dati">CodiceCard</param>
        /// <returns></returns>
        [OperationContract]
        bool IsTesseraValida(string dati);

        /// <summary>
        /// Dato un codice BP ed un codice Card, la assegna al cliente (aggiornandone il dati aziendali per la relativa condizione di pagamento)
        /// </summary>
        /// <param name="barcode">Barcode Card (per citazioni)</param>
        /// <param name="numcard">NumCard (su TADBP_BPCARD)</param>
        /// <returns></returns>
        [OperationContract]
        bool AssociaTessera(string barcode, long numcard);

        /// <summary>
        /// The two extra strings travel alongside the serialized payload, so they are not part of
        /// the bytes in dati.
        /// </summary>
        [OperationContract]
        bool AggiornaFido(byte[] dati, string CassCode, string CassName);

        /// <summary>
        /// Returns the value as a string rather than the decimal that GetFidoCard returns, so
        /// callers must parse it themselves.
        /// </summary>
        [OperationContract]
        string GetFidoStandard(long dati);

        /// <summary>
        /// Input and output are both opaque bytes whose types are not declared in the contract.
        /// </summary>
        [OperationContract]
        byte[] GetStoricoFidi(byte[] dati);

        /// <summary>
        /// Despite the Is prefix this returns bytes, not a bool, so callers must deserialize the
        /// answer.
        /// </summary>
        [OperationContract]
        byte[] IsBpValid(byte[] dati);

        /// <summary>
        /// Returns a decimal directly, while the input stays serialized.
        /// </summary>
        [OperationContract]
        decimal GetSaldo(byte[] dati);

        /// <summary>
        /// The same operation name also appears on ICardSemplified; the two are separate contracts,
        /// so each endpoint exposes its own copy.
        /// </summary>
        [OperationContract]
        bool CardIDExists(string cardID);
    }
}
