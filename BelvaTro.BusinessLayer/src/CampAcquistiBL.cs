/*
 * Looks up campaign rows in PELBEVO_CAMPACQU by date, by item, by code or as a full list, mapping
 * each row through PopolaCampAcqu. Single lookups return null when no row matches, and exceptions
 * are not caught here.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using BelvaTro.Common;
using BelvaTro.BusinessObjects;
using BelvaTro.Common.Business;
using BelvaTro.Common.Data;

namespace BelvaTro.BusinessLayer
{
    public class CampAcquistiBL : BaseBL
    {
        /// <summary>
        /// Picks a campaign whose Dal..Al range contains datadoc, with both ends inclusive, so a
        /// datadoc equal to Al still matches. If ranges overlap, the first row the reader returns
        /// is used because the query sets no order.
        /// </summary>
        public virtual CampAcq GetCampAcqu(DateTime datadoc)
        {
            CampAcq retVal = null;

            string strsql = @"SELECT * FROM PELBEVO_CAMPACQU WHERE Dal <=@data and Al >=@data ";
            using (DbCommand cmd = database.GetSqlStringCommand(strsql))
            {
                database.AddInParameter(cmd, "data", System.Data.DbType.DateTime, datadoc);
                using (var dr = database.ExecuteReader(cmd))
                {
                    if (dr.Read())
                    {
                        retVal = PopolaCampAcqu(dr);
                    }
                }
            }
            return retVal;
        }

        /// <summary>
        /// Links the item to its campaign through PELBEVO_OITM_S1.CampAcqu and returns null when no row
        /// matches; reads with nolock.
        /// </summary>
        public virtual CampAcq GetCampAcquByItem(string ItemCode)
        {
            CampAcq retVal = null;

            string strsql = @"Select a.*
                           From PELBEVO_CAMPACQU a with(nolock) join PELBEVO_OITM_S1 b with(nolock) on a.Code = b.CampAcqu
                           Where b.ItemCode = @item";
            using (DbCommand cmd = database.GetSqlStringCommand(strsql))
            {
                database.AddInParameter(cmd, "item", System.Data.DbType.String, ItemCode);
                using (var dr = database.ExecuteReader(cmd))
                {
                    if (dr.Read())
                    {
                        retVal = PopolaCampAcqu(dr);
                    }
                }
            }
            return retVal;
        }

        /// <summary>
        /// A null codice is sent as an empty string rather than as a null parameter value.
        /// </summary>
        public virtual CampAcq GetCampAcqu(string codice)
        {
            CampAcq retVal = null;

            string strsql = @"Select *
                           From PELBEVO_CAMPACQU Where Code = @codice ";

            using (DbCommand cmd = database.GetSqlStringCommand(strsql))
            {
                database.AddInParameter(cmd, "codice", System.Data.DbType.String, codice ?? string.Empty);
                using (var dr = database.ExecuteReader(cmd))
                {
                    if (dr.Read())
                    {
                        retVal = PopolaCampAcqu(dr);
                    }
                }
            }
            return retVal;
        }

        /// <summary>
        /// Loads every campaign row, unfiltered and in no set order.
        /// </summary>
        public virtual List<CampAcq> GetListaCampAcqu()
        {
            List<CampAcq> retVal = new List<CampAcq>();

            string strsql = @"Select *
                           From PELBEVO_CAMPACQU";

            using (var dr = database.ExecuteReader(System.Data.CommandType.Text, strsql))
            {
                while (dr.Read())
                {
                    retVal.Add(PopolaCampAcqu(dr));
                }
            }
            return retVal;
        }


        /// <summary>
        /// Reads columns by name, so the SELECT * queries do not depend on column order; how NULLs
        /// are converted is left to DataUtils.
        /// </summary>
        private CampAcq PopolaCampAcqu(System.Data.IDataReader dr)
        {

            var retVal = new CampAcq();

            retVal.Code = DataUtils.ReadString(dr["Code"], true);
            retVal.Name = DataUtils.ReadString(dr["Name"], true);
            retVal.Descrizione = DataUtils.ReadString(dr["Descrizione"], true);
            retVal.Anno = DataUtils.ReadInt16(dr["Anno"]);
            retVal.Periodo = DataUtils.ReadString(dr["Periodo"],true);
            retVal.Dal = DataUtils.ReadDateTime(dr["Dal"]);
            retVal.Al = DataUtils.ReadDateTime(dr["Al"]);

            return retVal;
        }
    }
}
