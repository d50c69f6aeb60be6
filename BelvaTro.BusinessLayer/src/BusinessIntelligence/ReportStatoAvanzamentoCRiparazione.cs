/*
 * Runs the stored procedure TmSp_SYS_REPSTATOAVANZAMENTO with a fresh tick, a warehouse and a card
 * number. It reads an error code from the first result row, then either stores the tick on the
 * request or logs the failure.
 */
namespace BelvaTro.BusinessLayer.BusinessIntelligence
{
  using Microsoft.Practices.EnterpriseLibrary.Data;
  using System;
  using System.Data;
  using System.Data.Common;
  using BelvaTro.Common.Business;
  using BelvaTro.BusinessObjects;
  using BelvaTro.Common.Logging;
  using BelvaTro.Common.Data;

  public class ReportStatoAvanzamentoCRiparazione : BaseBL
  {
    /// <summary>
    /// Returns true and sets orich.ticks only when ErrorCode is 0. If the procedure returns no row,
    /// ErrorCode keeps its initial 0 and the call counts as a success.
    /// </summary>
    virtual public bool CreaReport(ref RichiestaAvanzamentoCRiparazione orich)
    {
      bool bln_return = false;
      BLManager blManager = BLManager.GetInstance();

      string cmdText = "EXEC [dbo].[TmSp_SYS_REPSTATOAVANZAMENTO] @tick, @WhsCode, @NumCard ";
      int ErrorCode = 0;
      string ErrorDescription = "Ok";


   
        long ticks = System.DateTime.Now.Ticks;

        using (DbCommand cm = this.database.GetSqlStringCommand(cmdText))
        {
          this.database.AddInParameter(cm, "tick", System.Data.DbType.Int64, ticks);
          this.database.AddInParameter(cm, "WhsCode", System.Data.DbType.String, orich.Magazzino);
          this.database.AddInParameter(cm, "NumCard", System.Data.DbType.Int64, orich.NumCard);

          using (IDataReader idr = this.database.ExecuteReader(cm))
          {
            if(idr.Read())
            {
              ErrorCode = DataUtils.ReadInt(idr["ErrorCode"]);
              ErrorDescription = DataUtils.ReadString(idr["ErrorDescription"], true);
            }
          }

          if (ErrorCode == 0)
          {
            orich.ticks = ticks;
            bln_return = true;
          }
          else
          {
            // The log line carries the tick and both inputs, so a failing run can be traced.
            Logger.Log("TmSp_SYS_REPSTATOAVANZAMENTO tick: " + ticks.ToString() +
              " WhsCode: " + orich.Magazzino +" NumCard: " + orich.NumCard.ToString()+
              " Result: " + ErrorCode.ToString() + " - " + ErrorDescription);
            bln_return = false;
          }
        }
      

      return bln_return;

    }

  }
}
