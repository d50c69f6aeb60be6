/*
 * Builds the movements report by passing filter text and ranges to the stored procedure
 * TmSp_PELBEVO_CreateRepMovimenti, which writes the rows under a tick that CreaReport returns in
 * orich.ticks. The item filter starts from ArticoliBL's query for the request filter. It is then
 * narrowed by an exact item code or, when none is given, by a reference prefix through
 * GetItemCodes. Warehouses, object types and the date range go as separate string and date
 * parameters.
 */
using System;
using System.Linq;
using System.Data;
using System.Data.Common;
using BelvaTro.Common;
using BelvaTro.Common.Business;
using BelvaTro.Common.Data;
using BelvaTro.Common.Logging;
using BelvaTro.BusinessObjects;


namespace BelvaTro.BusinessLayer.BusinessIntelligence
{
    public class ReportMovimenti: BaseBL
    {
        /// <summary>
        /// Returns true and sets orich.ticks only when ExecuteNonQuery reports affected rows. A
        /// count of zero is treated as no report.
        /// </summary>
        public virtual bool CreaReport(RichiestaStampaMovimenti orich)
        {
            bool result = false;

            BLManager mgr = BLManager.GetInstance();
            ArticoliBL olmgr = mgr.GetBusinessManager<ArticoliBL>();
            olmgr.SetDatabase(this.database);

            //Genero TICKS (il tick serve a isolare le query da quelle concorrenziali)
            Int64 ticks = DateTime.Now.Ticks;

            // The SQL fragments built below are not spliced into this text; they are sent as
            // values of @FiltroItm, @magazzini and @ObjType.
            string sql = @"EXEC [dbo].[TmSp_PELBEVO_CreateRepMovimenti]
		                    @Tick , @FiltroItm , @DataDa , @DataA , @magazzini , @ObjType ";

            string filtroitem = "";
            string magazzini = "";
            string listaObj = "";


            //Aggiungo le condizioni al filtro
            string codfiltro = olmgr.GetQueryFiltro(orich.Filtro);

            //******CONDIZIONI DATE******//
            System.DateTime dataa = System.DateTime.Today;
            System.DateTime datada = new System.DateTime(1900, 1, 1);

            //CONDIZIONI SU ITEMCODE
            if (!string.IsNullOrEmpty(orich.Itemcode))
            {
                // An exact item code takes precedence over the reference. Its quotes are doubled
                // so it stays one SQL literal.
                codfiltro = codfiltro + " and art.ItemCode in ('" + orich.Itemcode.Replace("'", "''") + "')";
            }
            else if (!string.IsNullOrEmpty(orich.Referenza))
            {
                string itemcodes = this.GetItemCodes(orich.Referenza);
                if (!string.IsNullOrEmpty(itemcodes))
                {
                    codfiltro = codfiltro + " and art.ItemCode in (" + itemcodes + ")";
                }
                else
                {
                    // When no item has that reference prefix, 1 = 0 makes the filter match nothing
                    // instead of dropping the reference condition.
                    codfiltro = codfiltro + " and 1 = 0";
                }
            }

            //CONDIZIONI SU MAGAZZINO
            if (orich.Filtro.Magazzini.Count > 0) 
            {
                // magazzini stays an empty string when no warehouse is selected.
                magazzini = olmgr.GetListaMagazzini(orich.Filtro);
            }

            //CONDIZIONI SU OGGETTI
            listaObj = StringUtils.GetLista(orich.ListaObj);

            //CONDIZIONI SU DATE
            datada = orich.Datada;
            // Both dates come directly from the request and replace the defaults set above.
            dataa = orich.Dataa;

            //CREO IL REPORT
            using (DbCommand cmd = database.GetSqlStringCommand(sql))
            {
                // The tick goes to the procedure and, on success, into orich.ticks, so the caller
                // can read back exactly this run's rows.
                database.AddInParameter(cmd, "tick", DbType.Int64, ticks);
                database.AddInParameter(cmd, "FiltroItm", DbType.String, codfiltro);
                database.AddInParameter(cmd, "DataDa", DbType.DateTime, datada);
                database.AddInParameter(cmd, "DataA", DbType.DateTime, dataa);
                database.AddInParameter(cmd, "magazzini", DbType.String, magazzini);
                database.AddInParameter(cmd, "ObjType", DbType.String, listaObj);

                if (database.ExecuteNonQuery(cmd) > 0)
                {
                    orich.ticks = ticks;
                    result = true;
                }
                else
                {
                    result = false;
                }

            }

            return result;
        }


        /// <summary>
        /// Performs the same prefix lookup as in ReportGiacenza. For example, "AB" gives a list
        /// such as 'AB01', 'AB02' with quotes doubled, or an empty string when nothing matches.
        /// </summary>
        public virtual string GetItemCodes(string referenza)
        {
            string itemcodes = "";

            string sql = @"Select ItemCode 
                           from PELBEVO_OITM_S1
                           Where referenza like @referenza";

            using (DbCommand cmd = database.GetSqlStringCommand(sql))
            {
                database.AddInParameter(cmd, "referenza", DbType.String, referenza + "%");

                using (IDataReader r = database.ExecuteReader(cmd))
                {
                    if (r.Read())
                    {
                        itemcodes = "'" + Convert.ToString(r[0]).Replace("'", "''") + "'";
                        while (r.Read())
                        {
                            itemcodes = itemcodes + ", '" + Convert.ToString(r[0]).Replace("'", "''") + "'";
                        }
                    }
                }
            }
            return itemcodes;
        }

      
    }
}
