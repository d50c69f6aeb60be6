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
    public interface IVoucher
    {
        /// <summary>
        /// Emette uno o più Voucher (dati = serializzazione EmettiVoucherService)
        /// </summary>
        /// <param name="dati"></param>
        /// <returns></returns>
        [OperationContract]
        byte[] EmettiVoucher(byte[] dati);

        /// <summary>
        /// Estrae elenco voucher in base ad una chiave (dati = serializzazione di CriteriRicercaVoucherService)
        /// </summary>
        /// <param name="dati"></param>
        /// <returns></returns>
        [OperationContract]
        byte[] GetElencoVoucher(byte[] dati);

        /// <summary>
        /// Estrae elenco voucher in base ad un elenco di codici ID Card BP (dati = serializzazione di long[])
        /// </summary>
        /// <param name="dati"></param>
        /// <returns></returns>
        [OperationContract]
        byte[] GetElencoVoucherByID(byte[] dati);

        /// <summary>
        /// Estrae i Voucher sospesi di una certa carta fidelus/codici bp (dati = serializzazione di int)
        /// </summary>
        /// <param name="dati"></param>
        /// <returns></returns>
        [OperationContract]
        byte[] GetElencoVoucherBySospeso(byte[] dati);

        /// <summary>
        /// dati = serializzazione CheckExtServ
        /// </summary>
        /// <param name="dati"></param>
        /// <returns></returns>
        [OperationContract]
        byte[] CheckExtByCod(byte[] dati);

        /// <summary>
        /// dati = serializzazione CheckExtCodEmServ
        /// </summary>
        /// <param name="dati"></param>
        /// <returns></returns>
        [OperationContract]
        byte[] CheckExtByCodEmissione(byte[] dati);

        /// <summary>
        /// dati = serializzazione EmettiVoucherService
        /// </summary>
        /// <param name="dati"></param>
        /// <returns></returns>
        [OperationContract]
        byte[] BurnExtByCod(byte[] dati);


        /// <summary>
        /// dati = serializzazione EmettiVoucherService
        /// </summary>
        /// <param name="dati"></param>
        /// <returns></returns>
        [OperationContract]
        byte[] BurnExtByMovs(byte[] dati);


        /// <summary>
        /// Estrae Voucher in base ad un codice predefinito
        /// </summary>
        /// <param name="dati">Serializzazione String</param>
        /// <returns></returns>
        [OperationContract]
        byte[] GetVoucherByCodPredef(byte[] dati);

        /// <summary>
        /// Estrae dettagli su Voucher per ID (dati= Serializzazione long)
        /// </summary>
        /// <param name="dati"></param>
        /// <returns></returns>
        [OperationContract]
        byte[] GetVoucherByID(byte[] dati);

        /// <summary>
        /// Inserisce un movimento su Voucher
        /// </summary>
        /// <param name="dati">Serializzazione InserisciMovimentoVoucherService</param>
        [OperationContract]
        byte[] InserisciMovimentoVoucher(byte[] dati);

        /// <summary>
        /// Registra utilizzo voucher
        /// </summary>
        /// <param name="dati"></param>
        [OperationContract]
        byte[] UsaVoucher(byte[] dati);

        /// <summary>
        /// Recupera l'estratto conto per una card
        /// (dati=serializzazione GetEstrattoContoVoucherService)
        /// </summary>
        /// <param name="dati"></param>
        /// <returns></returns>
        [OperationContract]
        byte[] GetEstrattoContoVoucher(byte[] dati);

        /// <summary>
        /// Recupera l'estratto conto per una VOUCHER identificata tramite ID DB
        /// </summary>
        /// <param name="dati"></param>
        /// <returns></returns>
        [OperationContract]
        byte[] GetEstrattoContoVoucherByNumCard(byte[] dati);

        /// <summary>
        /// Recupera i dettagli su un movimento effettuato su un Voucher (dati = serializzazione GetMovimentiByUIDService)
        /// </summary>
        /// <param name="dati"></param>
        /// <returns></returns>
        [OperationContract]
        byte[] GetMovimentiByUID(byte[] dati);

        /// <summary>
        /// Recupera il campo codice per codici Voucher (serializza string[])
        /// </summary>
        /// <param name="dati"></param>
        /// <returns></returns>
        [OperationContract]
        byte[] GetCodiciVoucher(byte[] dati);

        /// <summary>
        /// Annulla un Voucher identificato tramite id database server (dati=serializzazione long[])
        /// </summary>
        /// <param name="dati"></param>
        /// <returns></returns>
        [OperationContract]
        byte[] AnnullaVoucherByID(byte[] dati);

        /// <summary>
        /// Ritorna le informazioni di un Voucher data la sua chiave e il tipo: KeyType: 0=>Codice 1=>Seriale 2=>BarCode
        /// </summary>
        /// <param name="id"></param>
        /// <param name="type"></param>
        /// <returns></returns>
        [OperationContract]
        byte[] GetVoucherInfoById(int id, int type);

        /// <summary>
        /// This is a void operation without IsOneWay, so only a fault tells the caller that the
        /// call failed.
        /// </summary>
        [OperationContract]
        void AssociaAccontoASospeso(byte[] dati);

        /// <summary>
        /// The same name exists on IGiftCard; each contract is separate, so the id here refers to
        /// this service's data.
        /// </summary>
        [OperationContract]
        bool IsContabilizzata(int id);

        /// <summary>
        /// Elimina l'associazione a chi ha emesso il voucher o chi l'ha utilizzata
        /// (Il campo userCode è passabile da una serializzazione di #TADVOUCHUTILIZZO_COLUMNS
        /// </summary>
        /// <param name="dati"></param>
        /// <returns></returns>
        [OperationContract]
        bool EliminaUtilizzoVoucherByUIDUtilizzo(byte[] dati);
    }
}
