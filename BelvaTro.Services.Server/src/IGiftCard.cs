using System;
using System.ServiceModel;
using BelvaTro.Services.Beans;
using BelvaTro.BusinessObjects;


namespace BelvaTro.Services.Server
{
    /// <summary>
    /// Servizio che esegue E0/E1 per estrazione/scrittura di dati
    /// </summary>
    [ServiceContract]
    public interface IGiftCard
    {
        /// <summary>
        /// Emette uno o più Voucher (dati = serializzazione EmettiGiftCardService)
        /// </summary>
        /// <param name="dati"></param>
        /// <returns></returns>
        [OperationContract]
        byte[] EmettiGiftCard(byte[] dati);

        /// <summary>
        /// Estrae elenco gift card in base ad una chiave (dati = serializzazione di CriteriRicercaGiftCardService)
        /// </summary>
        /// <param name="dati"></param>
        /// <returns></returns>
        [OperationContract]
        byte[] GetElencoGiftCard(byte[] dati);

        /// <summary>
        /// Estrae elenco gift card in base ad un elenco di codici ID Card BP (dati = serializzazione di long[])
        /// </summary>
        /// <param name="dati"></param>
        /// <returns></returns>
        [OperationContract]
        byte[] GetElencoGiftCardByID(byte[] dati);

        /// <summary>
        /// Estrae GiftCard in base ad un codice predefinito
        /// </summary>
        /// <param name="dati">Serializzazione String</param>
        /// <returns></returns>
        [OperationContract]
        byte[] GetGiftCardByCodPredef(byte[] dati);

        /// <summary>
        /// Estrae dettagli su Gift Card per ID (dati= Serializzazione long)
        /// </summary>
        /// <param name="dati"></param>
        /// <returns></returns>
        [OperationContract]
        byte[] GetGiftCardByID(byte[] dati);

        /// <summary>
        /// Inserisce un movimento su GiftCard
        /// </summary>
        /// <param name="dati">Serializzazione InserisciMovimentoGiftService</param>
        [OperationContract]
        byte[] InserisciMovimentoGift(byte[] dati);

        /// <summary>
        /// Registra utilizzo giftcard
        /// </summary>
        /// <param name="dati"></param>
        /// <returns></returns>
        [OperationContract]
        byte[] UsaGiftCard(byte[] dati);

        /// <summary>
        /// Recupera l'estratto conto per una card
        /// (dati=serializzazione GetEstrattoContoGiftCardService)
        /// </summary>
        /// <param name="dati"></param>
        /// <returns></returns>
        [OperationContract]
        byte[] GetEstrattoContoGiftCard(byte[] dati);

        /// <summary>
        /// Recupera l'estratto conto per una GIFT CARD identificata tramite ID DB
        /// </summary>
        /// <param name="dati"></param>
        /// <returns></returns>
        [OperationContract]
        byte[] GetEstrattoContoGiftCardByNumCard(byte[] dati);

        /// <summary>
        /// Recupera i dettagli su un movimento effettuato su una GiftCard (dati = serializzazione GetMovimentiByUIDService)
        /// </summary>
        /// <param name="dati"></param>
        /// <returns></returns>
        [OperationContract]
        byte[] GetMovimentiByUID(byte[] dati);

        /// <summary>
        /// Recupera il campo UDF per tipi GiftCard (serializza string[])
        /// </summary>
        /// <param name="dati"></param>
        /// <returns></returns>
        [OperationContract]
        byte[] GetTipiGiftCard(byte[] dati);

        /// <summary>
        /// Annulla una GiftCard identificata tramite id database server (dati=serializzazione long[])
        /// </summary>
        /// <param name="dati"></param>
        /// <returns></returns>
        [OperationContract]
        byte[] AnnullaGiftCardByID(byte[] dati);

        /// <summary>
        /// Ritorna le informazioni di una GiftCard data la sua chiave e il tipo: KeyType: 0=>SN 1=>CardCode
        /// </summary>
        /// <param name="id"></param>
        /// <param name="type"></param>
        /// <returns></returns>
        [OperationContract]
        byte[] GetGiftCardInfoById(int id, int type);

        /// <summary>
        /// The same name also exists on IVoucher; each contract is separate, so the id here refers
        /// to this service's data.
        /// </summary>
        [OperationContract]
        bool IsContabilizzata(int id);

        /// <summary>
        /// Elimina l'associazione a chi ha emesso la giftcard o chi l'ha utilizzata
        /// (Il campo userCode è passabile da una serializzazione di #TADGIFTUTILIZZO_COLUMNS
        /// </summary>
        /// <param name="dati"></param>
        /// <returns></returns>
        [OperationContract]
        bool EliminaUtilizzoGiftCardByUIDUtilizzo(byte[] dati);
        
    }
}
