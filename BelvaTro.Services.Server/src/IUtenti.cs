using System.ServiceModel;
using BelvaTro.Services.Beans;

namespace BelvaTro.Services.Server
{
    /// <summary>
    /// Servizio utenti
    /// </summary>
    [ServiceContract]
    public interface IUtenti
    {
        /// <summary>
        /// Verifica esistenza utente:
        /// - dati è la serializzazione dell'oggetto UtenteService
        /// </summary>
        /// <param name="dati"></param>
        /// <returns></returns>
        [OperationContract]
        bool VerificaUtente(byte[] dati);

        /// <summary>
        /// Ritorna lo stato della password:
        /// 1=valida
        /// -1=non valida
        /// -2=cambio forzato
        /// </summary>
        /// <returns></returns>
        [OperationContract]
        int GetStatoPassword(string userCode);

        /// <summary>
        /// Cambia una password presente sul Database. Eventualmente rimuove il flag di cambio password.
        /// Ritorna 0 se non eseguito, 1 se cambiato, -1 se la password non è valida
        /// </summary>
        /// <param name="userCode">codice utente</param>
        /// <param name="oldPwd">Password in chiaro</param>
        /// <param name="newPwd">Password in chiaro</param>
        /// <returns></returns>
        [OperationContract]
        int CambiaPassword(string userCode, string oldPwd, string newPwd);

        /// <summary>
        /// Ritorna 0 se non eseguito, 1 se resettato, -1 se la password non è valida
        /// </summary>
        /// <param name="userCode"></param>
        /// <param name="password"></param>
        /// <returns></returns>
        [OperationContract]
        int ResetPassword(string userCode, string password);
    }
}
