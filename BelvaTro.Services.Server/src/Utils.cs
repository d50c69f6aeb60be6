/*
 * Builds database access per company: GetDataBase points the configured WCFConnectionString at the
 * company's catalog, and GetAddOnType reads the company's add-on type from the shared
 * BELVATRO_COMMON database, with no state kept between calls.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using BelvaTro.BusinessObjects;
using Microsoft.Practices.EnterpriseLibrary.Common.Configuration;
using Microsoft.Practices.EnterpriseLibrary.Data;
using Microsoft.Practices.EnterpriseLibrary.Data.Sql;

namespace BelvaTro.Server
{
    public static class Utils
    {
        /// <summary>
        /// Database dell'azienda: la stringa di connessione WCFConnectionString con il catalogo dbName.
        /// </summary>
        public static Database GetDataBase(string dbName)
        {
            // A null or empty name, as for a session with no company, fails here before any
            // connection is built.
            if (string.IsNullOrEmpty(dbName))
            {
                throw new Exception("Nessuna azienda associata alla sessione");
            }
            SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder(BelvaTro.Services.Server.Properties.Settings.Default.WCFConnectionString);
            // Only the catalog changes; server, credentials and other settings come from the
            // configured string.
            builder.InitialCatalog = dbName;
            return new SqlDatabase(builder.ConnectionString);
        }

        /// <summary>
        /// Tipo di add-on dell'azienda (PELBEVO_SYNC_AZIENDA.SuitAddOnType in BELVATRO_COMMON);
        /// un'azienda senza riga o senza valore vale 0.
        /// </summary>
        public static AddOnType GetAddOnType(string azienda)
        {
            Database coreDatabase = EnterpriseLibraryContainer.Current.GetInstance<Database>("BELVATRO_COMMON");
            string sql = @"Select IsNull(SuitAddOnType, 0) as SuitAddOnType 
                           from PELBEVO_SYNC_AZIENDA 
                           where Azienda = @azienda";
            using (DbCommand cmd = coreDatabase.GetSqlStringCommand(sql))
            {
                coreDatabase.AddInParameter(cmd, "azienda", DbType.String, azienda);
                object result = coreDatabase.ExecuteScalar(cmd);
                // ExecuteScalar gives null when no row matches, so a missing company becomes 0; a
                // stored 2 becomes (AddOnType)2.
                return result == null || result == DBNull.Value ? (AddOnType)0 : (AddOnType)Convert.ToInt32(result);
            }
        }
    }
}
