using System;
using System.ServiceModel;
using BelvaTro.Services.Beans;
using BelvaTro.BusinessObjects;

namespace BelvaTro.Services.Server
{
    /// <summary>
    /// Servizio che esegue tutte le funzioni per situazioni di Retail
    /// </summary>
    [ServiceContract]
    public interface IRetail
    {
        /// <summary>
        /// The object parameters and result need every concrete runtime type to be known to the
        /// serializer, or the call fails.
        /// </summary>
        [OperationContract]
        object CustomMethod1(object[] parametri);
        /// <summary>
        /// Same untyped shape as CustomMethod1.
        /// </summary>
        [OperationContract]
        object CustomMethod2(object[] parametri);
        /// <summary>
        /// Same untyped shape as CustomMethod1.
        /// </summary>
        [OperationContract]
        object CustomMethod3(object[] parametri);
        /// <summary>
        /// Same untyped shape as CustomMethod1.
        /// </summary>
        [OperationContract]
        object CustomMethod4(object[] parametri);


        /// <summary>
        /// Takes typed arguments, unlike the serialized inserts that follow; only a bool reports
        /// the outcome.
        /// </summary>
        [OperationContract]
        bool InsertPassaggioNegozio(long NumCard, string CodMag);

        /// <summary>
        /// Inserisce un oggetto di tipo scontrino (dati è oggetto serializzato sotto forma di array)
        /// </summary>
        /// <param name="localID">ID Sul database locale da associare</param>
        /// <param name="dati">Array di bytes relativo allo scontrino remoto</param>
        /// <returns></returns>
        [OperationContract]
        int InsertScontrino(int localID, byte[] dati);

        /// <summary>
        /// Inserisce un oggetto di tipo bolletta (dati è oggetto serializzato sotto forma di array)
        /// </summary>
        /// <param name="localID">ID Sul database locale da associare</param>
        /// <param name="dati">Array di bytes relativo allo scontrino remoto</param>
        /// <returns></returns>
        [OperationContract]
        int InsertBolletta(int localID, byte[] dati);

        /// <summary>
        /// Inserisce un oggetto di tipo fattura (dati è oggetto serializzato sotto forma di array)
        /// </summary>
        /// <param name="localID">ID Sul database locale da associare</param>
        /// <param name="dati">Array di bytes relativo allo scontrino remoto</param>
        /// <returns></returns>
        [OperationContract]
        int InsertFattura(int localID, byte[] dati);

        /// <summary>
        /// Inserisce un oggetto di tipo buono promo (dati è oggetto serializzato sotto forma di array)
        /// </summary>
        /// <param name="localID">ID Sul database locale da associare</param>
        /// <param name="dati">Array di bytes relativo alla fattura remota</param>
        /// <returns></returns>
        [OperationContract]
        int InsertBuonoPromo(int localID, byte[] dati);

        /// <summary>
        /// Inserisce un oggetto di tipo buono promo di capienza - piecemeal
        /// </summary>
        /// <param name="localID">ID Sul database locale da associare</param>
        /// <param name="dati">Array di bytes relativo alla fattura remota</param>
        /// <returns></returns>
        [OperationContract]
        bool InsertBuonoPromoDetail(int localID,  int id_T, byte[] dati);

        /// <summary>
        /// Inserisce un conto visione (dati è oggetto serializzato sotto forma di array)
        /// </summary>
        /// <param name="localID"></param>
        /// <param name="dati"></param>
        /// <returns></returns>
        [OperationContract]
        int InsertContoVisione(int localID, byte[] dati);


        /// <summary>
        /// Chiude una vendita in c/visione
        /// </summary>
        /// <param name="ID"></param>
        /// <param name="dati"></param>
        [OperationContract]
        void CloseContoVisione(int ID, byte[] dati);

        /// <summary>
        /// Inserisce una scheda cliente (dati è oggetto serializzato sotto forma di array)
        /// </summary>
        /// <param name="cardNumber"></param>
        /// <param name="dati"></param>
        /// <returns></returns>
        [OperationContract]
        int InsertCard(long cardNumber, byte[] dati);

        /// <summary>
        /// Inserisce una scheda cliente (dati è oggetto serializzato sotto forma di array)
        /// </summary>
        /// <param name="dati"></param>
        /// <returns></returns>
        [OperationContract]
        byte[] InsertCardExt(byte[] dati);

        /// <summary>
        /// Ritorna i dettagli di un bpcard identificata tramite campo CardCode
        /// </summary>
        /// <param name="cardcode"></param>
        /// <returns></returns>
        [OperationContract]
        byte[] GetCardByCardCode(string cardcode);

        /// <summary>
        /// Inserisce una scheda cliente completa di pagamenti in attesa (dati è oggetto serializzato sotto forma di array)
        /// </summary>
        /// <param name="dati"></param>
        /// <returns></returns>
        [OperationContract]
        byte[] InsertCardExtended(byte[] dati);

        /// <summary>
        /// Aggiorna un bp card
        /// </summary>
        /// <param name="cardNumber"></param>
        /// <param name="dati"></param>
        /// <returns></returns>
        [OperationContract]
        bool UpdateCardExtended(long cardNumber, byte[] dati);

        /// <summary>
        /// Aggiorna una scheda cliente (dati è oggetto serializzato sotto forma di array)
        /// </summary>
        /// <param name="cardNumber"></param>
        /// <param name="dati"></param>
        /// <returns></returns>
        [OperationContract]
        void UpdateCard(long cardNumber, byte[] dati);

        /// <summary>
        /// Aggiorna una vendita (dati è oggetto serializzato sotto forma di array). Se la vendita esiste già ed è uguale,
        /// non viene toccata.
        /// </summary>
        /// <param name="dati"></param>
        /// <returns></returns>
        [OperationContract]
        BoolServiceResult UpdateVendita(byte[] dati);

        /// <summary>
        /// Indica se la vendita è già stata riversata in contabilità
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        [OperationContract]
        bool IsVenditaContabilizzata(int id);


        /// <summary>
        /// Indica se esiste uno sconto per compleanno nel mese attuale
        /// </summary>
        /// <param name="numcard"></param>
        /// <returns></returns>
        [OperationContract]
        bool IsScontoCompleannoApplicato(long numcard);

        /// <summary>
        /// Indica se la vendita è già stata riversata in contabilità corrisp
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        [OperationContract]
        bool IsVenditaContabilizzataCorrisp(int id);

        /// <summary>
        /// Data una nuova codifica, restituisce una vecchia codifica, modificando la struttura interna del rivenditore. Cruciale per evitare mappatura per DB, per codifiche diverse
        /// </summary>
        /// <param name="newcode"></param>
        /// <returns></returns>
        [OperationContract]
        string WhsChangeCode(string newcode);

        /// <summary>
        /// Returns BoolServiceResult rather than a bare bool, so the result can carry more than the
        /// flag.
        /// </summary>
        [OperationContract]
        BoolServiceResult CambiaStatoPagamento(byte[] dati);


        /// <summary>
        /// The three int keys together identify the sale, so a client must send all three.
        /// </summary>
        [OperationContract]
        byte[] GetVenditaIC(int idWhsIntercompany, int idLocale, int cassa);

        /// <summary>
        /// Estrae il dettaglio di una TADR_TRHEAD corredata dei dettagli
        /// </summary>
        /// <param name="dati"></param>
        /// <returns></returns>
        [OperationContract]
        byte[] GetDettaglioVendite(byte[] dati);


        /// <summary>
        /// Ritorna il saldo da zero per dati block account di sospesi associato ad un'attività
        /// </summary>
        /// <param name="dati"></param>
        /// <returns></returns>
        [OperationContract]
        byte[] GetAcconto(byte[] dati);


        /// <summary>
        /// Ritorna il saldo da zero per dati block account di sospesi associato ad un'attività
        /// </summary>
        /// <param name="dati"></param>
        /// <returns></returns>
        [OperationContract]
        bool ChiudiAcconto(byte[] dati);


    }
}
