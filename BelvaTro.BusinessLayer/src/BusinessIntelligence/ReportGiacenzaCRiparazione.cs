/*
 * Builds the repair stock report by calling the stored procedure TmSp_SYS_REPGIACRIPARAZIONE with
 * a fresh tick and the request's warehouse, then reading an error code and description from its
 * first result row. A zero code, or no row at all, counts as success and puts the tick in
 * orich.ticks. Any other code is logged together with the tick and warehouse, and the method
 * returns false.
 */
using System;
using System.Data;
using System.Data.Common;
using BelvaTro.Common;
using BelvaTro.Common.Business;
using BelvaTro.Common.Data;
using BelvaTro.Common.Logging;
using BelvaTro.BusinessObjects;

namespace BelvaTro.BusinessLayer.BusinessIntelligence
{
    public class ReportGiacenzaCRiparazione : BaseBL
    {
        /// <summary>
        /// orich is passed by ref, but only its ticks field is written.
        /// </summary>
        public virtual bool CreaReport(ref RichiestaStampaCRiparazione orich)
        {
            bool result = false;

            BLManager mgr = BLManager.GetInstance();

            string sql = @"EXEC [dbo].[TmSp_SYS_REPGIACRIPARAZIONE] @tick, @WhsCode";


            int errcode = 0;
            string errmsg = "Ok";

            //Genero TICKS (il tick serve a isolare le query da quelle concorrenziali)
            Int64 ticks = DateTime.Now.Ticks;

            using (DbCommand cmd = database.GetSqlStringCommand(sql))
            {
                database.AddInParameter(cmd, "tick", DbType.Int64, ticks);
                database.AddInParameter(cmd, "WhsCode", DbType.String, orich.Magazzino);

                using (IDataReader r = database.ExecuteReader(cmd))
                {
                    // Only the first row is read; any later rows are ignored.
                    if (r.Read())
                    {
                        errcode = DataUtils.ReadInt(r["ErrorCode"]);
                        errmsg = DataUtils.ReadString(r["ErrorDescription"], true);
                    }
                }
            }

            if (errcode == 0)
            {
                orich.ticks = ticks;
                result = true;
            }
            else
            {
                Logger.Log("TmSp_SYS_REPGIACRIPARAZIONE tick: " + ticks.ToString() + " WhsCode: " + orich.Magazzino + " Result: " + errcode.ToString() + " - " + errmsg);
                result = false;
            }

            return result;
        }
        

    }
}
