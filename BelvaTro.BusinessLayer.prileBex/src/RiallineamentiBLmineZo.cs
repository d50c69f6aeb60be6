/*
 * Returns the quantity of an item that is on order plus already assigned for one store and tag. It
 * sums two views in a warehouse database whose connection is found from the retail database's
 * catalog name.
 */
using System;
using System.Configuration;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;

using BelvaTro.BusinessObjects;
using BelvaTro.Common.Business;
using BelvaTro.Common.Data;
using BelvaTro.Common.Logging;
using BelvaTro.Common.SAP;
using BelvaTro.BusinessLayer.Server;

using Microsoft.Practices.EnterpriseLibrary.Data;
using Microsoft.Practices.EnterpriseLibrary.Data.Sql;

namespace BelvaTro.BusinessLayer._prileBex
{
    public class RiallineamentiBLmineZo : RiallineamentiBL
    {
        /// <summary>
        /// The tick argument plays no part in the result.
        /// </summary>
        protected override decimal GetQtaOrdinataAssegnata(string ItemCode, int IndTag, string MagazFrom, long tick)
        {
            #region Connessione al magazzino
            string conn_stringa = "";
            // Parses the retail connection string only to get its catalog name for the lookup key.
            SqlConnectionStringBuilder csb = new SqlConnectionStringBuilder(database.ConnectionString);
            string _retaildb = csb.InitialCatalog;
            try
            {
                // The warehouse connection is named "MINEZO" plus the retail database's catalog
                // name; if it is missing from the config file (indexing yields null and throws),
                // the same key is looked up in PELBEVO_Config.
                conn_stringa = ConfigurationManager.ConnectionStrings["MINEZO" + _retaildb].ConnectionString;
            }
            catch (Exception)
            {
                // Fallback used when the config file has no such entry.
                conn_stringa = PELBEVO_Config.GetInstance().getValue(database, "MINEZO" + _retaildb);
            }

            Database dbMagazino = new SqlDatabase(conn_stringa);
            #endregion

            decimal QtaOrdinataAssegnata = 0;
            decimal qta1 = 0;
            decimal qta2 = 0;
            string sSql = "";
            try
            {
                // The "*" text is a placeholder; the real query is assigned before each execution.
                using (DbCommand cmd = dbMagazino.GetSqlStringCommand("*"))
                {
                    sSql = "select isnull(sum(Qta), 0) as Qta \r\n" +
                            "                             from VS_RetailInOrdine  with (nolock) \r\n" +
                            "                             where ItemCode = @Itemcode and cd_negozio = @WhsCode and IndTag = @IndTag";
                    cmd.CommandText = sSql;

                    // ItemCode must be numeric; otherwise int.Parse throws and the error surfaces
                    // through the wrapper below.
                    dbMagazino.AddInParameter(cmd, "Itemcode", DbType.Int32, int.Parse(ItemCode));
                    dbMagazino.AddInParameter(cmd, "WhsCode", DbType.String, MagazFrom);
                    dbMagazino.AddInParameter(cmd, "IndTag", DbType.Int32, IndTag);
                    qta1 = (int)dbMagazino.ExecuteScalar(cmd);

                    sSql = "select isnull(sum(Qta), 0) as Qta \r\n" +
                           "                               from VS_RetailAssegnato  with (nolock) \r\n" +
                           "                               where ItemCode = @Itemcode and cd_negozio = @WhsCode and IndTag = @IndTag";
                    // The same three parameters serve the second view.
                    cmd.CommandText = sSql;

                    qta2 = (int)dbMagazino.ExecuteScalar(cmd);
                }

                // For example, 5 ordered plus 3 assigned gives 8.
                QtaOrdinataAssegnata = qta2 + qta1;
            }
            catch (Exception ex)
            {
                // Any failure in the parse or the two queries is rethrown with the method name
                // prefixed to the message.
                throw (new Exception("Eccezione generata da GetQtaOrdinataAssegnata " + ex.Message));
            }

            return QtaOrdinataAssegnata;
        }
    }
}
