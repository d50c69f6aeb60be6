using System;
using System.Data;
using System.Data.Common;

namespace BelvaTro.BusinessLayer
{
    public partial class ArticoliBL
    {
        /// <summary>
        /// Giacenza SAP (OITW.OnHand) dell'articolo nel magazzino; la giacenza per taglia è del layer cliente.
        /// consideraListeEM: toglie i pezzi già assegnati alle liste di prelievo aperte del magazzino.
        /// </summary>
        public virtual decimal GetGiazenzaByItem(string itemcode, int indtag, string whscode, bool consideraListeEM)
        {
            string query = "SELECT ISNULL(SUM(OnHand" + (consideraListeEM ? " - ISNULL(IsCommited, 0)" : "") + "), 0) FROM OITW WHERE ItemCode = @itemcode AND WhsCode = @whscode";
            using (DbCommand cmd = database.GetSqlStringCommand(query))
            {
                database.AddInParameter(cmd, "itemcode", DbType.String, itemcode);
                database.AddInParameter(cmd, "whscode", DbType.String, whscode);
                return Convert.ToDecimal(database.ExecuteScalar(cmd));
            }
        }
    }
}
