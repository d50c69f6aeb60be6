using System;
using System.ServiceModel;
using BelvaTro.Services.Beans;

namespace BelvaTro.Services.Server
{
    /// <summary>
    /// Servizio che esegue E0/E1 per estrazione/scrittura di dati
    /// </summary>
    [ServiceContract]
    public interface IItems
    {
        /// <summary>
        /// Recupera i dati per la Data Table Giacenza (dati = serializzazione string[])
        /// </summary>
        /// <param name="references"></param>
        /// <returns></returns>
        [OperationContract]
        byte[] GetDTGiacenza(string[] references);

        /// <summary>
        /// Recupera i dati di giacenza per magazzino (dati = serializz di String (WhsCode))
        /// </summary>
        /// <param name="WhsCode"></param>
        /// <returns></returns>
        [OperationContract]
        byte[] GetDTGiacenzaMagazzino(byte[] WhsCode);




        /// <summary>
        /// Controlla se c'è giacenza sufficiente per la commessa
        /// </summary>
        /// <param name="artVends"></param>
        /// <returns></returns>
        [OperationContract]
        byte[] CheckGiacenzaOrdine(byte[] artVends);


        /// <summary>
        /// Recupera sitaz.stock x magazzino (dati = serializzazione string[])
        /// </summary>
        /// <returns></returns>
        [OperationContract]
        byte[] GetDTSituazStock(string itemcode, string whscode, bool ConListe);

        /// <summary>
        /// Typed parameters, with the range given by DataDa and DataA; WCF does not check that
        /// DataDa is before DataA.
        /// </summary>
        [OperationContract]
        byte[] GetDTSituazStockDate(string itemcode, string whscode, bool ConListe, DateTime DataDa, DateTime DataA);

        /// <summary>
        /// Recupera dati gestione orizzontale (dati = serializzazione string[])
        /// </summary>
        /// <param name="itemCodes"></param>
        /// <returns></returns>
        [OperationContract]
        byte[] GetDTGiacenzaArticoloOrizzontale(string[] itemCodes);


        /// <summary>
        /// Recupera dati gestione orizzontale (dati = serializzazione string[])
        /// </summary>
        /// <param name="dati"></param>
        /// <returns></returns>
        [OperationContract]
        byte[] GetDTGiacenzaArticoloOrizzontaleUsr(byte[] dati);

        /// <summary>
        /// Calcola i dati per le tutte le listeN di un elenco di articoli di diventa solo una riga per articolo
        /// </summary>
        /// <param name="dati"></param>
        /// <returns></returns>
        [OperationContract]
        byte[] GetDTDatiGiacenzaByItemListSenzaTaglie(byte[] dati);

        /// <summary>
        /// Recupera dati gestione orizzontale (dati = serializzazione string[])
        /// </summary>
        /// <param name="dati"></param>
        /// <returns></returns>
        [OperationContract]
        byte[] GetDTGiacenzaArticoloUsr(byte[] dati);


        /// <summary>
        /// Controlla se un seriale è in giacenza (dati = serializzazione di stringa e il numero di serie da controllare)
        /// </summary>
        /// <param name="dati"></param>
        /// <returns></returns>
        [OperationContract]
        bool CheckSeriale(byte[] dati);


        /// <summary>
        /// Estrae un oggetto di tipo InfoLotto dal codice a barre (dati = serializz di String e password)
        /// </summary>
        /// <param name="dati"></param>
        /// <returns></returns>
        [OperationContract]
        byte[] GetInfoLotto(byte[] dati);


        /// <summary>
        /// Estrae un oggetto di tipo InfoLotto dal codice a barre (dati = serializz di String e password)
        /// </summary>
        /// <param name="dati"></param>
        /// <returns></returns>
        [OperationContract]
        byte[] GetInfoSeriale(byte[] dati);

        /// <summary>
        /// Ritorna la giacenza richiesta passando rif di servizio e codice
        /// </summary>
        /// <param name="dati"></param>
        /// <returns></returns>
        [OperationContract]
        decimal CheckGiacenza(byte[] dati);


        /// <summary>
        /// Ritorna la giacenza  di una singola riga
        /// </summary>
        /// <param name="dati"></param>
        /// <returns></returns>
        [OperationContract]
        decimal GetGiacenza(byte[] dati);


        /// <summary>
        /// Ritorna la giacenza  di una singola riga
        /// </summary>
        /// <param name="dati"></param>
        /// <returns></returns>
        [OperationContract]
        decimal GetDisponibilita(byte[] dati);

        /// <summary>
        /// Returns only a bool for success, while the input stays serialized.
        /// </summary>
        [OperationContract]
        bool SetStatoPacchetto(byte[] dati);

    }
}
