/*
 * Manages client registrations in the BELVATRO_COMMON database, which is resolved once from the
 * Enterprise Library container when the manager is built. RegisterUser creates a client row in
 * PELBEVO_SYNC_T together with its user row in PELBEVO_SOA_USER. It returns the existing client
 * when the same user, company and warehouse are already registered with the same password. A
 * client is then activated by SetRegistrationCode, which checks its stored SOA password, or by
 * SetNewRegistrationCode, which needs a pending request. Both check the code first and finish in
 * SaveRegistration.
 */
using System;
using System.Data;
using System.Data.Common;
using BelvaTro.Common.Logging;
using Microsoft.Practices.EnterpriseLibrary.Common.Configuration;
using Microsoft.Practices.EnterpriseLibrary.Data;

namespace BelvaTro.Services.ServiceManager
{
    /// <summary>
    /// Registrazione e attivazione dei client (SOAID) nel database comune BELVATRO_COMMON
    /// (PELBEVO_SYNC_T, utenti in PELBEVO_SOA_USER).
    /// </summary>
    public class RegistrationBusinessManager
    {
        /// <summary>
        /// One database handle shared by every method; each call creates its own command or
        /// connection from it.
        /// </summary>
        private readonly Database coreDatabase;

        public RegistrationBusinessManager()
        {
            coreDatabase = EnterpriseLibraryContainer.Current.GetInstance<Database>("BELVATRO_COMMON");
        }

        /// <summary>
        /// Attiva il client: la password SOA deve essere quella registrata per il SOAID; il codice di
        /// registrazione del client diventa il suo token di accesso. Lo stato Attivo resta quello
        /// deciso dall'amministratore.
        /// </summary>
        public void SetRegistrationCode(int SOAID, string SOAPassword, string registrationID)
        {
            // The code is checked before any query, so an empty code fails without touching the
            // database.
            CheckRegistrationID(registrationID);
            string sql = @"Select SOAPassword 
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
                    // A NULL stored password never matches, even when the given password is null.
                    // The comparison is exact and case-sensitive.
                    if (reader["SOAPassword"] == DBNull.Value || (string)reader["SOAPassword"] != SOAPassword)
                    {
                        throw new Exception("Password SOA errata");
                    }
                }
            }
            // The reader is already closed when the update runs, and saving happens only after
            // both checks pass.
            SaveRegistration(SOAID, registrationID);
            Logger.Log("Client " + SOAID.ToString() + " attivato");
        }

        /// <summary>
        /// Registra di nuovo il client senza password SOA: ammesso solo quando è stata chiesta una
        /// nuova registrazione (vedi ConnectionServiceManager.CheckNewRegistrationRequest).
        /// </summary>
        public void SetNewRegistrationCode(int SOAID, string registrationID)
        {
            CheckRegistrationID(registrationID);
            // Without a pending request the registration is refused and nothing is written.
            if (!new ConnectionServiceManager().CheckNewRegistrationRequest(SOAID))
            {
                throw new Exception("Nessuna nuova registrazione richiesta per il client " + SOAID.ToString());
            }
            SaveRegistration(SOAID, registrationID);
            Logger.Log("Client " + SOAID.ToString() + " registrato di nuovo");
        }

        /// <summary>
        /// Crea un nuovo client (SOAID) dell'azienda defaultSAPDB sul magazzino whsCode con il suo
        /// utente; la password dell'utente è la password SOA con cui il client si attiverà. Se l'utente
        /// esiste già per la stessa azienda e magazzino con la stessa password, ritorna il suo SOAID.
        /// </summary>
        public int RegisterUser(string user, string password, string defaultSAPDB, string whsCode, string application, string serviceLocation)
        {
            // A null or empty user or password is rejected before any query runs.
            if (string.IsNullOrEmpty(user) || string.IsNullOrEmpty(password))
            {
                throw new Exception("Utente e password sono obbligatori");
            }

            // Looks for the same user already registered on a client for the same company and
            // warehouse; the first row read decides the outcome.
            string sqlFind = @"Select u.SOA_ID, u.Password 
                               from PELBEVO_SOA_USER u 
                               inner join PELBEVO_SYNC_T t on t.SOA_ID = u.SOA_ID 
                               where u.UserCode = @user and t.Azienda = @azienda and t.Magazzino = @magazzino";
            using (DbCommand cmd = coreDatabase.GetSqlStringCommand(sqlFind))
            {
                coreDatabase.AddInParameter(cmd, "user", DbType.String, user);
                coreDatabase.AddInParameter(cmd, "azienda", DbType.String, defaultSAPDB);
                coreDatabase.AddInParameter(cmd, "magazzino", DbType.String, whsCode);
                using (IDataReader reader = coreDatabase.ExecuteReader(cmd))
                {
                    if (reader.Read())
                    {
                        // An existing user with a different or NULL password is refused instead of
                        // getting a second client. With the same password its SOA_ID is returned
                        // and nothing is inserted.
                        if (reader["Password"] == DBNull.Value || (string)reader["Password"] != password)
                        {
                            throw new Exception("Utente " + user + " già registrato con un'altra password");
                        }
                        return (int)reader["SOA_ID"];
                    }
                }
            }

            int SOAID;
            // The new id and both inserts share one connection and one transaction. If either
            // insert fails, neither row remains, because disposing an uncommitted transaction
            // rolls it back.
            using (DbConnection connection = coreDatabase.CreateConnection())
            {
                connection.Open();
                using (DbTransaction trans = connection.BeginTransaction())
                {
                    // The new SOA_ID is one above the current maximum, or 1 on an empty table;
                    // with ids 1, 2 and 5 the next is 6.
                    using (DbCommand cmd = coreDatabase.GetSqlStringCommand("Select IsNull(max(SOA_ID), 0) + 1 from PELBEVO_SYNC_T"))
                    {
                        SOAID = Convert.ToInt32(coreDatabase.ExecuteScalar(cmd, trans));
                    }

                    // New clients start active ('Y') with Wipe 'N'. The stored SOA password is the
                    // user's password, which SetRegistrationCode later checks.
                    string sqlClient = @"Insert into PELBEVO_SYNC_T(SOA_ID, Descrizione, SOAPassword, Azienda, Magazzino, Attivo, Wipe) 
                                         Values(@soaid, @descrizione, @soapassword, @azienda, @magazzino, 'Y', 'N')";
                    using (DbCommand cmd = coreDatabase.GetSqlStringCommand(sqlClient))
                    {
                        coreDatabase.AddInParameter(cmd, "soaid", DbType.Int32, SOAID);
                        coreDatabase.AddInParameter(cmd, "descrizione", DbType.String, application);
                        coreDatabase.AddInParameter(cmd, "soapassword", DbType.String, password);
                        coreDatabase.AddInParameter(cmd, "azienda", DbType.String, defaultSAPDB);
                        coreDatabase.AddInParameter(cmd, "magazzino", DbType.String, whsCode);
                        coreDatabase.ExecuteNonQuery(cmd, trans);
                    }

                    string sqlUser = @"Insert into PELBEVO_SOA_USER(SOA_ID, UserCode, Password, Attivo, DataCreazione) 
                                       Values(@soaid, @user, @password, 'Y', @datacreazione)";
                    using (DbCommand cmd = coreDatabase.GetSqlStringCommand(sqlUser))
                    {
                        coreDatabase.AddInParameter(cmd, "soaid", DbType.Int32, SOAID);
                        coreDatabase.AddInParameter(cmd, "user", DbType.String, user);
                        coreDatabase.AddInParameter(cmd, "password", DbType.String, password);
                        // DataCreazione uses the server's local time.
                        coreDatabase.AddInParameter(cmd, "datacreazione", DbType.DateTime, DateTime.Now);
                        coreDatabase.ExecuteNonQuery(cmd, trans);
                    }
                    trans.Commit();
                }
            }
            // application is stored as the client description, while serviceLocation appears only
            // in this log line.
            Logger.Log("Registrato il client " + SOAID.ToString() + " per l'utente " + user + " (" + application + ", servizi " + serviceLocation + ")");
            return SOAID;
        }

        private static void CheckRegistrationID(string registrationID)
        {
            if (string.IsNullOrEmpty(registrationID))
            {
                throw new Exception("Codice di registrazione vuoto");
            }
        }

        private void SaveRegistration(int SOAID, string registrationID)
        {
            // Overwrites any earlier registration code and records the current local time. An
            // unknown SOAID updates no row and raises no error.
            string sql = @"Update PELBEVO_SYNC_T set RegistrationID = @registrationid, DataRegistrazione = @dataregistrazione 
                           where SOA_ID = @soaid";
            using (DbCommand cmd = coreDatabase.GetSqlStringCommand(sql))
            {
                coreDatabase.AddInParameter(cmd, "registrationid", DbType.String, registrationID);
                coreDatabase.AddInParameter(cmd, "dataregistrazione", DbType.DateTime, DateTime.Now);
                coreDatabase.AddInParameter(cmd, "soaid", DbType.Int32, SOAID);
                coreDatabase.ExecuteNonQuery(cmd);
            }
        }
    }
}
