using System;
using System.Data;
using System.Data.Common;
using BelvaTro.Common.Business;
using BelvaTro.Common.Data;

namespace BelvaTro.BusinessLayer.Server
{
    /// <summary>
    /// Riallineamenti delle giacenze dei negozi.
    /// </summary>
    public class RiallineamentiBL : BaseBL
    {
        /// <summary>
        /// Quantità di un articolo e taglia ordinata dai clienti del negozio MagazFrom e non ancora
        /// consegnata (ordini cliente aperti, RDR1 con le taglie in PELBEVO_DOCMIS) più quella già assegnata
        /// al negozio e in viaggio (richieste di trasferimento aperte verso il negozio, WTQ1). tick identifica
        /// l'elaborazione del chiamante.
        /// </summary>
        protected virtual decimal GetQtaOrdinataAssegnata(string ItemCode, int IndTag, string MagazFrom, long tick)
        {
            string sql = @"SELECT
                             ISNULL((SELECT SUM(m.Quantity * r.OpenQty / CASE WHEN r.Quantity = 0 THEN 1 ELSE r.Quantity END)
                                     FROM ORDR o JOIN RDR1 r ON r.DocEntry = o.DocEntry
                                          JOIN PELBEVO_DOCMIS m ON m.ObjType = 17 AND m.DOCENTRY = r.DocEntry AND m.LineNum = r.LineNum
                                     WHERE o.DocStatus = 'O' AND r.LineStatus = 'O' AND r.ItemCode = @itemcode AND r.WhsCode = @whscode AND m.INDTAG = @indtag), 0)
                           + ISNULL((SELECT SUM(r.OpenQty)
                                     FROM OWTQ o JOIN WTQ1 r ON r.DocEntry = o.DocEntry
                                     WHERE o.DocStatus = 'O' AND r.LineStatus = 'O' AND r.ItemCode = @itemcode AND r.WhsCode = @whscode AND r.U_INDTAG = @indtag), 0)";
            try
            {
                using (DbCommand cmd = database.GetSqlStringCommand(sql))
                {
                    database.AddInParameter(cmd, "itemcode", DbType.String, ItemCode);
                    database.AddInParameter(cmd, "whscode", DbType.String, MagazFrom);
                    database.AddInParameter(cmd, "indtag", DbType.Int32, IndTag);
                    return DataUtils.ReadDecimal(database.ExecuteScalar(cmd));
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Eccezione generata da GetQtaOrdinataAssegnata " + ex.Message);
            }
        }
    }
}
