using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using BelvaTro.Common.Business;
using BelvaTro.Common.Data;

namespace BelvaTro.BusinessLayer.Server
{
    /// <summary>
    /// Utenti del negozio: magazzini abilitati.
    /// </summary>
    public partial class UtentiBL : BaseBL
    {
        /// <summary>
        /// Magazzini a cui l'utente è abilitato (PELBEVO_RETAIL_WHS).
        /// </summary>
        public List<string> GetMagazziniAbilitati(string users)
        {
            var magazzini = new List<string>();
            using (DbCommand cmd = database.GetSqlStringCommand("SELECT DISTINCT WhsCode FROM PELBEVO_RETAIL_WHS WITH (NOLOCK) WHERE UserCode = @user ORDER BY WhsCode"))
            {
                database.AddInParameter(cmd, "user", DbType.String, users);
                using (IDataReader dr = database.ExecuteReader(cmd))
                {
                    while (dr.Read())
                    {
                        magazzini.Add(DataUtils.ReadString(dr["WhsCode"]));
                    }
                }
            }
            return magazzini;
        }
    }
}
