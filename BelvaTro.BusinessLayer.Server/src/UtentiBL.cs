using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using BelvaTro.BusinessObjects.Utenti;
using BelvaTro.Common.Business;
using BelvaTro.Common.Data;
using BelvaTro.Common.Logging;

namespace BelvaTro.BusinessLayer.Server
{
    /// <summary>
    /// Utenti retail del negozio (PELBEVO_RETAIL_USER) e loro password. DataPwd è la data in cui l'utente ha scelto la
    /// password: vuota quando la password è stata data (o azzerata) dall'amministratore, e allora va cambiata.
    /// Le password sostituite restano in PELBEVO_RETAIL_USER_PWD (non si possono riusare), ogni modifica è registrata
    /// in SYS_RETAIL_USER_PWDLOG; i magazzini abilitati dell'utente sono in PELBEVO_RETAIL_WHS.
    /// </summary>
    public class UtentiBL : BaseBL
    {
        /// <summary>
        /// Verifica utente e password (una volta, ad es. l'autorizzazione di un responsabile richiesta da userUtilizzo):
        /// true se l'utente esiste, è attivo e la password è la sua.
        /// </summary>
        public bool VerificaUtente(string userCode, string password, string userUtilizzo)
        {
            DataRow utente = GetUtente(userCode);
            bool ok = utente != null && password != null && password == DataUtils.ReadString(utente["Password"]);
            if (ok)
            {
                Logger.Log("Password dell'utente " + userCode + " verificata per l'utente " + userUtilizzo);
            }
            return ok;
        }

        /// <summary>
        /// Stato della password: 1 valida, -1 non valida (utente inesistente, non attivo o senza password), -2 cambio
        /// forzato (password data dall'amministratore, mai cambiata dall'utente).
        /// </summary>
        public int GetStatoPassword(string userCode)
        {
            DataRow utente = GetUtente(userCode);
            if (utente == null || string.IsNullOrEmpty(DataUtils.ReadString(utente["Password"])))
            {
                return -1;
            }
            return utente["DataPwd"] is DBNull ? -2 : 1;
        }

        /// <summary>
        /// Cambia la password dell'utente e toglie il cambio forzato: 1 cambiata, 0 non eseguito (utente inesistente o
        /// vecchia password errata), -1 nuova password non valida.
        /// </summary>
        public int CambiaPassword(string userCode, string oldPwd, string newPwd)
        {
            return Esito(SalvaPassword(userCode, oldPwd, newPwd, true));
        }

        /// <summary>
        /// Sovrascrive la password dell'utente con una data dall'amministratore, che l'utente dovrà cambiare:
        /// 1 sovrascritta, 0 non eseguito (utente inesistente), -1 password non valida.
        /// </summary>
        public int ResetPassword(string userCode, string password)
        {
            return Esito(SalvaPassword(userCode, null, password, false));
        }

        /// <summary>
        /// Codici dei magazzini abilitati per l'utente (PELBEVO_RETAIL_WHS).
        /// </summary>
        public List<string> GetMagazziniAbilitati(string users)
        {
            List<string> magazzini = new List<string>();
            string sql = @"Select WhsCode from PELBEVO_RETAIL_WHS 
                           where UserCode = @usercode and WhsCode is not null";
            using (DbCommand cmd = database.GetSqlStringCommand(sql))
            {
                database.AddInParameter(cmd, "usercode", DbType.String, users);
                using (IDataReader dr = database.ExecuteReader(cmd))
                {
                    while (dr.Read())
                    {
                        magazzini.Add((string)dr["WhsCode"]);
                    }
                }
            }
            return magazzini;
        }

        private static int Esito(CheckPasswordEnum esito)
        {
            switch (esito)
            {
                case CheckPasswordEnum.PasswordValida:
                    return 1;
                case CheckPasswordEnum.UserNotFound:
                case CheckPasswordEnum.PasswordErrata:
                    return 0;
                default:
                    return -1;
            }
        }

        /// <summary>
        /// Utente attivo con quel codice (UserCode, Password, DataPwd), null se non c'è.
        /// </summary>
        private DataRow GetUtente(string userCode)
        {
            string sql = @"Select UserCode, Password, DataPwd from PELBEVO_RETAIL_USER 
                           where UserCode = @usercode and IsNull(Attivo, 'Y') = 'Y'";
            DataTable tabella = new DataTable("PELBEVO_RETAIL_USER");
            using (DbCommand cmd = database.GetSqlStringCommand(sql))
            {
                database.AddInParameter(cmd, "usercode", DbType.String, userCode);
                using (IDataReader dr = database.ExecuteReader(cmd))
                {
                    tabella.Load(dr);
                }
            }
            return tabella.Rows.Count == 0 ? null : tabella.Rows[0];
        }

        /// <summary>
        /// Controlla e salva la nuova password. oldPwd null = sovrascrittura dell'amministratore, senza vecchia password.
        /// La nuova password non può essere vuota, uguale al codice utente, né una già usata dall'utente.
        /// </summary>
        private CheckPasswordEnum SalvaPassword(string userCode, string oldPwd, string newPwd, bool sceltaDallUtente)
        {
            DataRow utente = GetUtente(userCode);
            if (utente == null)
            {
                return CheckPasswordEnum.UserNotFound;
            }
            string attuale = DataUtils.ReadString(utente["Password"]);
            if (oldPwd != null && oldPwd != attuale)
            {
                return CheckPasswordEnum.PasswordErrata;
            }
            if (string.IsNullOrWhiteSpace(newPwd))
            {
                return CheckPasswordEnum.RequisitiMinimi;
            }
            if (string.Equals(newPwd, userCode, StringComparison.OrdinalIgnoreCase))
            {
                return CheckPasswordEnum.NomeUtente;
            }
            string sqlUsata = @"Select count(*) from PELBEVO_RETAIL_USER_PWD 
                                where UserCode = @usercode and Password = @password";
            using (DbCommand cmd = database.GetSqlStringCommand(sqlUsata))
            {
                database.AddInParameter(cmd, "usercode", DbType.String, userCode);
                database.AddInParameter(cmd, "password", DbType.String, newPwd);
                if (newPwd == attuale || Convert.ToInt32(database.ExecuteScalar(cmd)) > 0)
                {
                    return CheckPasswordEnum.PasswordUsata;
                }
            }

            DateTime adesso = DateTime.Now;
            using (DbConnection cn = database.CreateConnection())
            {
                cn.Open();
                using (DbTransaction tran = cn.BeginTransaction())
                {
                    if (attuale != null)
                    {
                        string sqlStorico = @"Insert into PELBEVO_RETAIL_USER_PWD(UserCode, Password, DataPwd) 
                                              Values(@usercode, @password, @datapwd)";
                        using (DbCommand cmd = database.GetSqlStringCommand(sqlStorico))
                        {
                            database.AddInParameter(cmd, "usercode", DbType.String, userCode);
                            database.AddInParameter(cmd, "password", DbType.String, attuale);
                            database.AddInParameter(cmd, "datapwd", DbType.DateTime, utente["DataPwd"]);
                            database.ExecuteNonQuery(cmd, tran);
                        }
                    }

                    string sqlUtente = @"Update PELBEVO_RETAIL_USER set Password = @password, DataPwd = @datapwd 
                                         where UserCode = @usercode";
                    using (DbCommand cmd = database.GetSqlStringCommand(sqlUtente))
                    {
                        database.AddInParameter(cmd, "password", DbType.String, newPwd);
                        database.AddInParameter(cmd, "datapwd", DbType.DateTime, sceltaDallUtente ? (object)adesso : DBNull.Value);
                        database.AddInParameter(cmd, "usercode", DbType.String, userCode);
                        database.ExecuteNonQuery(cmd, tran);
                    }

                    string sqlLog = @"Insert into SYS_RETAIL_USER_PWDLOG(UserCode, Password, DataModifica) 
                                      Values(@usercode, @password, @datamodifica)";
                    using (DbCommand cmd = database.GetSqlStringCommand(sqlLog))
                    {
                        database.AddInParameter(cmd, "usercode", DbType.String, userCode);
                        database.AddInParameter(cmd, "password", DbType.String, newPwd);
                        database.AddInParameter(cmd, "datamodifica", DbType.DateTime, adesso);
                        database.ExecuteNonQuery(cmd, tran);
                    }
                    tran.Commit();
                }
            }
            Logger.Log("Password dell'utente " + userCode + (sceltaDallUtente ? " cambiata" : " sovrascritta"));
            return CheckPasswordEnum.PasswordValida;
        }
    }
}
