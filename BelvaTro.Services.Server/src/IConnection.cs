using System.ServiceModel;
using BelvaTro.Server;
using BelvaTro.BusinessObjects;
using BelvaTro.Services.Beans;

namespace BelvaTro.Services.Server
{
    /// <summary>
    /// Servizio che esegue E0/E1 per estrazione/scrittura di dati
    /// </summary>
    [ServiceContract]
    public interface IConnection
    {
        /// <summary>
        /// Effettua una verifica per capire se una registrazione è stata acquista da un client
        /// </summary>
        /// <param name="SOAID">Identificativo univoco SBO</param>
        /// <returns></returns>
        [OperationContract]
        bool CheckNewRegistrationRequest(int SOAID);

        /// <summary>
        /// Esegue una richiesta di connessione al server tramite device univoco
        /// Se la registrazione non è valida ritorna null, altrimenti un array di 2 elementi:
        /// [0] = Codice registrazione
        /// [1] = Password registrazione
        /// </summary>
        /// <param name="SOAID">Identificativo univoco SBO</param>
        /// <returns></returns>
        [OperationContract]
        int[] ConnectionRequest(int SOAID);

        /// <summary>
        /// Esegue il login sul server e conseguentemente instaura la sessione.
        /// Se l'utente è fomito del privilegio di aggiorno aggiorna il DB Server, altrimenti cerca di aggiornarlo lato Client
        /// </summary>
        /// <returns></returns>
        [OperationContract]
        BelvaTro.Services.Beans.LoginInfo Login(string sequence);

        /// <summary>
        /// Esegue il logout dal Server
        /// </summary>
        [OperationContract]
        void Logout();

        /// <summary>
        /// Ritorna la stringa di connessione attuale
        /// </summary>
        /// <returns></returns>
        [OperationContract]
        DBConfiguration GetDBConfiguration();

        /// <summary>
        /// This is a void operation without IsOneWay, so the client still waits for the reply and
        /// server faults still reach it.
        /// </summary>
        [OperationContract]
        void SetClientData(ClientData dati);

        /// <summary>
        /// Returns only a bool, so any failure detail stays on the server unless it surfaces as a
        /// fault.
        /// </summary>
        [OperationContract]
        bool ChkConnection();

        /// <summary>
        /// Takes no arguments, so the answer must come from the caller's session or the server
        /// state.
        /// </summary>
        [OperationContract]
        bool CheckWipe();
    }
}
