using System;
using System.Collections.Generic;
using System.Linq;
using BelvaTro.Common;
using BelvaTro.Common.Logging;
using System.Configuration;
using SAPbobsCOM;
namespace BelvaTro.Common.SAP
{
    /// <summary>
    /// Classe singleton che corrisponde al pattern multiton che va a gestire le connessioni
    /// alle aziende presenti in una companies setting verificando la disponibilità.
    /// </summary>
    public class CompanyManager
    {
        /// <summary>
        /// Pairs a DI API connection with a Guid; the Guid, not the database name, is what the pool
        /// tracks, so several beans can share one CompanyDB and still be handed out separately.
        /// </summary>
        public class CompanyBean
        {
            public CompanyBean(Company company)
            {
                this.Company = company;
                ID = Guid.NewGuid();

            }
            public Company Company { get; private set; }
            public Guid ID { get; private set; }
        }
        /// <summary>
        /// True after either Inizialize overload completes; CloseConnection resets it, and both
        /// overloads throw while it is set.
        /// </summary>
        public  bool Initialized { get; private set; }
        private static readonly CompanyManager singleton = new CompanyManager();
        /// <summary>
        /// Every configured connection, whether or not currently handed out.
        /// </summary>
        List<CompanyBean> CompanyList = null;
         
        /// <summary>
        /// Guids (as strings) of beans free to be handed out; GetCompany removes an entry and
        /// ReleaseCompany adds it back.
        /// </summary>
        List<string> availablecompany = null;
        //Istanza dell'oggetto adibito al lucchetto per la multithread
        private Object thisLock = new Object();
        #region Metodi di inizializzazione e pubblici
        private CompanyManager() { 
            CompanyList = new List<CompanyBean>();
            availablecompany = new List<string>();
        }
        /// <summary>
        /// Metodo statico per il recupero dell'istanza del CompanyManager.
        /// </summary>
        /// <returns>Istanza del CompanyManager</returns>
        public static CompanyManager GetInstance()
        {
            return singleton;
        }

        /// <summary>
        /// Not guarded by thisLock, so it must not run while another thread is inside CheckCompany
        /// or GetCompany. Both lists are replaced, so beans still held by callers are no longer
        /// tracked.
        /// </summary>
        public void CloseConnection()
        {
            foreach (CompanyBean company in CompanyList)
            {
                company.Company.Disconnect();
                Logger.Log("Disconnessa company " + company.ID.ToString());
            }
            Initialized = false;
            CompanyList = new List<CompanyBean>();
            availablecompany = new List<string>();
            Logger.Log("Company disconnesse");
        }

        /// <summary>
        /// Inizializza la connessione all'azienda configurata nel file INI indicato.
        /// </summary>
        public void Inizialize(string FileINIname)
        {

            // Calling twice without CloseConnection would otherwise add a second bean set to the
            // pool.
            if (Initialized)
            {
                throw new Exception("L'oggetto CompanyManager è già stato inizializzato");
            }

            string Server = IniUtils.ReadIniData(@"PELBEVO_DI_SERVER", "SQLSERVER", FileINIname).Trim();
            // When SAPLICENSE is empty this is still ":" plus the port, so the check below only
            // skips it if SAPPORT is also empty.
            string LicenseServer = IniUtils.ReadIniData(@"PELBEVO_DI_SERVER", "SAPLICENSE", FileINIname).Trim() + ":" + IniUtils.ReadIniData(@"PELBEVO_DI_SERVER", "SAPPORT", FileINIname);
            string UserName = IniUtils.ReadIniData(@"PELBEVO_DI_SERVER", "SAPUSER", FileINIname).Trim();
            string DbUserName = IniUtils.ReadIniData(@"PELBEVO_DI_SERVER", "SQLUSER", FileINIname).Trim();
            string CompanyDb = IniUtils.ReadIniData(@"PELBEVO_DI_SERVER", "SAP_COMPANY", FileINIname).Trim();
            string DbPassword = IniUtils.ReadIniData(@"PELBEVO_DI_SERVER", "SQLPASS", FileINIname).Trim();
            string Password = IniUtils.ReadIniData(@"PELBEVO_DI_SERVER", "SAPPASSW", FileINIname).Trim();

            // Passwords are deliberately left out of the logged values.
            Logger.Log("Server: '" + Server + "' LicenseServer: '" + LicenseServer + "' UserName: '" + UserName + "' DbUserName: '" + DbUserName + "' CompanyDb: '" + CompanyDb+"'");


            Company company = new CompanyClass();
            //Connessione all'utente sap
            company.Server = Server;
            if (!LicenseServer.Trim().Equals(""))
                company.LicenseServer = LicenseServer;
            //Imposta la lingua della connessione sull'italiano
            company.language = BoSuppLangs.ln_Italian;
            //Imposta il tipo di database
             company.DbServerType = BoDataServerTypes.dst_MSSQL2005;
            //Imposta le credenziali del database sap

            company.DbUserName = DbUserName;
            company.DbPassword = DbPassword;
            //Imposta il database di riferimento per la connessione
            company.CompanyDB = CompanyDb;

            company.UserName = UserName;
            company.Password = Password;

            // This overload connects immediately and throws on failure, leaving Initialized false;
            // the configuration overload defers connecting to CheckCompany or GetCompany.
            int retVal = company.Connect();
            if (retVal != 0)
            {
                int errCode;
                string errMsg;
                company.GetLastError(out errCode, out errMsg);
                throw new Exception("Errore di connessione alla company " + CompanyDb + " " + errMsg);
            }
            CompanyBean bean = new CompanyBean(company);
            CompanyList.Add(bean);
            availablecompany.Add(bean.ID.ToString());
            Logger.Log("Connesso con la company: " + CompanyDb);
            Initialized = true;
        }


        /// <summary>
        /// Inizializza le connessioni alle aziende raccolte in un setting di tipo CompanyItemSettings.
        /// </summary>
        public void Inizialize()
        {

            if (Initialized)
            {
                throw new Exception("L'oggetto CompanyManager è già stato inizializzato");
            }

            // Throws NullReferenceException below if the CompanyItemSettings section is missing,
            // since GetConfig then returns null.
            BelvaTro.Common.SAP.Configuration.CompanyItemSettings connectionSettings = (BelvaTro.Common.SAP.Configuration.CompanyItemSettings)
                ConfigurationSettings.GetConfig(@"CompanyItemSettings");

            Company company = null;
            
            foreach (BelvaTro.Common.SAP.Configuration.CompanyItem connection in connectionSettings.CompanyItems)
            {
                Logger.Log("Server: '" + connection.Server + "' LicenseServer: '" + connection.LicenseServer + "' UserName: '" + connection.UserName + "' DbUserName: '" + connection.DbUserName + "' CompanyDb: '" + connection.CompanyDb +"' DbServerType: '" + connection.DbServerType +"'");
                company = new CompanyClass();
                //Connessione all'utente sap
                company.Server = connection.Server;
                // Only the host is configured; the https scheme is always prefixed here.
                if (!connection.LicenseServer.Trim().Equals(""))
                    company.SLDServer = "https://" + connection.LicenseServer;
                //Imposta la lingua della connessione sull'inglese
                company.language = BoSuppLangs.ln_English;
                //Imposta il tipo di database
                if (connection.DbServerType == "1")
                {
                    company.DbServerType = BoDataServerTypes.dst_MSSQL2008;
                }
                else if (connection.DbServerType == "2")
                {
                    company.DbServerType = BoDataServerTypes.dst_MSSQL2012;
                }
                else if (connection.DbServerType == "3")
                {
                    company.DbServerType = BoDataServerTypes.dst_MSSQL2014;
                }
                else if (connection.DbServerType == "4")
                {
                    company.DbServerType = BoDataServerTypes.dst_MSSQL2016;
                }
                else if (connection.DbServerType == "5")
                {
                    company.DbServerType = BoDataServerTypes.dst_MSSQL2017;
                }
                else if (connection.DbServerType == "6")
                {
                    company.DbServerType = BoDataServerTypes.dst_MSSQL2019;
                }
                else
                {
                    company.DbServerType = BoDataServerTypes.dst_MSSQL2005;
                }

                //Imposta le credenziali del database sap

                company.DbUserName = connection.DbUserName;
                company.DbPassword = connection.DbPassword;
                //Imposta il database di riferimento per la connessione
                company.CompanyDB = connection.CompanyDb;

                company.UserName = connection.UserName;
                company.Password = connection.Password;

                // No Connect happens here, so this log line does not mean the connection
                // succeeded.
                CompanyBean bean = new CompanyBean(company);
                CompanyList.Add(bean);
                availablecompany.Add(bean.ID.ToString());
                Logger.Log("Connesso con la company:" + connection.CompanyDb+" ID:"+bean.ID.ToString());
                
            }

            Initialized = true;


        }

        /// <summary>
        /// Always reloads from configuration, even if the pool was built from an INI file.
        /// </summary>
        public void RefreshCompany()
        {
            CloseConnection();
            Inizialize();

            
        }

        
        /// <summary>
        /// Connects the first bean whose CompanyDB matches, ignoring whether it is handed out, and
        /// does not reserve it. Returns false for an empty pool or unknown name; a failed Connect
        /// throws instead.
        /// </summary>
        public bool CheckCompany(string azienda)
        {
            bool isavailable = false;
            lock (thisLock)
            {
             if(CompanyList.Count>0){

            foreach (CompanyBean bean in CompanyList)
            {

                if (bean.Company.CompanyDB == azienda)
                {
                    int retVal = 0;

                    if (!bean.Company.Connected)
                    {
                        retVal = bean.Company.Connect();
                    }

                    if (retVal != 0)
                    {
                        int errCode;
                        string errMsg;
                        bean.Company.GetLastError(out errCode, out errMsg);
                        throw new Exception("Errore di connessione alla company " + bean.Company.CompanyDB + " " + errMsg);
                    }


                    isavailable = true;
                    break;



                }

            }
            }
            }
            if (!isavailable)
            {
                Logger.Log(@"ERRORE Company non disponibile:" + azienda);
            }
            return isavailable;

        }
        /// <summary>
        /// Reserves a free bean for azienda, trying up to 4 passes with a 1 second pause after each
        /// empty pass, so a miss blocks about 4 seconds. The lock is released while waiting, so
        /// other callers can proceed. Returns null if none frees up.
        /// </summary>
        public CompanyBean GetCompany(string azienda)
        {

            CompanyBean retValue = null;
            lock (thisLock)
            {
                if (CompanyList.Count > 0 )
                {
                // Only a ReleaseCompany call, which takes the lock while it is released here, can
                // free a bean during these waits.
                for (int i = 1; i <= 4 ; i++)
                {
                foreach (CompanyBean bean in CompanyList)
                {
                   
                    if (bean.Company.CompanyDB == azienda && availablecompany.Contains(bean.ID.ToString()))
                    {
                        int retVal = 0;

                        if (!bean.Company.Connected)
                        {
                            retVal = bean.Company.Connect();
                        }

                        // A failed Connect throws while the bean is still marked available.
                        if (retVal != 0)
                        {
                            int errCode;
                            string errMsg;
                            bean.Company.GetLastError(out errCode, out errMsg);
                            throw new Exception("Errore di connessione alla company " + bean.Company.CompanyDB + " " + errMsg);
                        }


                        retValue = bean;
                        availablecompany.Remove(bean.ID.ToString());
                        break;



                    }

                    }
                   

                    if (retValue != null)
                        break;
                   System.Threading.Monitor.Wait(thisLock, 1000);
                
                }
                
                }
            }
            if (retValue == null)
            {
                Logger.Log(@"ERRORE Company non disponibile:" + azienda);
            }
            return retValue;
        }

        /// <summary>
        /// Makes the bean available again under the lock but without checking it was taken, so
        /// releasing twice lists its Guid twice and lets two callers get it at once. Always returns
        /// true.
        /// </summary>
        public bool ReleaseCompany(CompanyBean company)
        {
            lock (thisLock)
            {
                availablecompany.Add(company.ID.ToString());
            }
            Logger.Log(@"MESSAGGIO Rilasciata company:" + company.Company.CompanyName +" ID:" + company.ID.ToString());
             return true;
        }
     }
        #endregion
}
