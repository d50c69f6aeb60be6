using System;
using System.Data;
using System.Data.Common;
using BelvaTro.Common.Logging;
using BelvaTro.Services.Beans;
using Microsoft.Practices.EnterpriseLibrary.Common.Configuration;
using Microsoft.Practices.EnterpriseLibrary.Data;

namespace BelvaTro.Services.ServiceManager
{
    /// <summary>
    /// Dati dei client (SOAID) nel database comune BELVATRO_COMMON, tabella PELBEVO_SYNC_T: codice di
    /// registrazione, stato di attivazione, azienda, magazzino, richiesta di cancellazione remota.
    /// </summary>
    public class ConnectionServiceManager
    {
        private readonly Database coreDatabase;

        public ConnectionServiceManager()
        {
            coreDatabase = EnterpriseLibraryContainer.Current.GetInstance<Database>("BELVATRO_COMMON");
        }

        /// <summary>
        /// Legge il client: false se il SOAID non esiste. clientToken è il codice di registrazione
        /// ("" se il client non si è mai registrato), remoteServer l'azienda (database SAP) del client,
        /// versionServer la versione di questo server, checkActiveRegistration se il client è attivo.
        /// </summary>
        public bool GetRemoteClientNumber(int SOAID, ref string clientToken, ref string remoteServer, ref string versionServer, ref bool checkActiveRegistration)
        {
            string sql = @"Select IsNull(RegistrationID, '') as RegistrationID, IsNull(Azienda, '') as Azienda, IsNull(Attivo, 'N') as Attivo 
                           from PELBEVO_SYNC_T 
                           where SOA_ID = @soaid";
            using (DbCommand cmd = coreDatabase.GetSqlStringCommand(sql))
            {
                coreDatabase.AddInParameter(cmd, "soaid", DbType.Int32, SOAID);
                using (IDataReader reader = coreDatabase.ExecuteReader(cmd))
                {
                    if (!reader.Read())
                    {
                        return false;
                    }
                    clientToken = (string)reader["RegistrationID"];
                    remoteServer = (string)reader["Azienda"];
                    checkActiveRegistration = ((string)reader["Attivo"]) == "Y";
                }
            }
            versionServer = typeof(ConnectionServiceManager).Assembly.GetName().Version.ToString();
            return true;
        }

        /// <summary>
        /// True quando per il client è stata chiesta una nuova registrazione: il client è attivo, era
        /// già registrato (DataRegistrazione) e l'amministratore ne ha azzerato il codice di
        /// registrazione; può allora registrarsi di nuovo con SetNewRegistrationCode senza password SOA.
        /// </summary>
        public bool CheckNewRegistrationRequest(int SOAID)
        {
            string sql = @"Select count(*) 
                           from PELBEVO_SYNC_T 
                           where SOA_ID = @soaid and IsNull(Attivo, 'N') = 'Y' and IsNull(RegistrationID, '') = '' 
                           and DataRegistrazione is not null";
            using (DbCommand cmd = coreDatabase.GetSqlStringCommand(sql))
            {
                coreDatabase.AddInParameter(cmd, "soaid", DbType.Int32, SOAID);
                return Convert.ToInt32(coreDatabase.ExecuteScalar(cmd)) > 0;
            }
        }

        /// <summary>
        /// Configurazione del client sull'azienda dbName. AccettaDati e ModificaCard si leggono dalla
        /// riga del client in BELVATRO_COMMON (se non valorizzati valgono "Y").
        /// </summary>
        public DBConfiguration GetDBConfiguration(int SOAID, string dbName)
        {
            DBConfiguration cfg = null;
            string sql = @"Select Magazzino, IsNull(AccettaDati, 'Y') as AccettaDati, IsNull(ModificaCard, 'Y') as ModificaCard 
                           from PELBEVO_SYNC_T 
                           where SOA_ID = @soaid";
            using (DbCommand cmd = coreDatabase.GetSqlStringCommand(sql))
            {
                coreDatabase.AddInParameter(cmd, "soaid", DbType.Int32, SOAID);
                using (IDataReader reader = coreDatabase.ExecuteReader(cmd))
                {
                    if (!reader.Read())
                    {
                        throw new Exception("SOAID " + SOAID.ToString() + " non trovato");
                    }
                    cfg = new DBConfiguration();
                    cfg.SOAID = SOAID;
                    cfg.Azienda = dbName;
                    cfg.Magazzino = reader["Magazzino"] == DBNull.Value ? "" : (string)reader["Magazzino"];
                    cfg.AccettaDati = (string)reader["AccettaDati"] == "Y";
                    cfg.ModificaCard = (string)reader["ModificaCard"];
                }
            }
            return cfg;
        }

        /// <summary>
        /// Registra l'ultimo accesso del client e i dati che comunica.
        /// </summary>
        public void SetClientData(int SOAID, ClientData dati)
        {
            string sql = @"Update PELBEVO_SYNC_T set UltimoAccesso = @ultimoaccesso 
                           where SOA_ID = @soaid";
            using (DbCommand cmd = coreDatabase.GetSqlStringCommand(sql))
            {
                coreDatabase.AddInParameter(cmd, "ultimoaccesso", DbType.DateTime, DateTime.Now);
                coreDatabase.AddInParameter(cmd, "soaid", DbType.Int32, SOAID);
                if (coreDatabase.ExecuteNonQuery(cmd) == 0)
                {
                    throw new Exception("SOAID " + SOAID.ToString() + " non trovato");
                }
            }
            if (dati != null)
            {
                Logger.Log("Client " + SOAID.ToString() + ": host " + dati.HostName + ", versione " + dati.Version);
            }
        }

        /// <summary>
        /// True quando è stata chiesta la cancellazione dei dati del client (Wipe = 'Y').
        /// </summary>
        public bool CheckWipe(int SOAID)
        {
            string sql = @"Select count(*) 
                           from PELBEVO_SYNC_T 
                           where SOA_ID = @soaid and IsNull(Wipe, 'N') = 'Y'";
            using (DbCommand cmd = coreDatabase.GetSqlStringCommand(sql))
            {
                coreDatabase.AddInParameter(cmd, "soaid", DbType.Int32, SOAID);
                return Convert.ToInt32(coreDatabase.ExecuteScalar(cmd)) > 0;
            }
        }
    }
}
