/*
 * Reads FirmCode/FirmName rows from OMRC: the one linked to an item through OITM.FirmCode, one by
 * its code, or all of them, each mapped by PopolaBrand. Nothing here catches exceptions, so query
 * and cast errors reach the caller.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using BelvaTro.Common;
using BelvaTro.Common.Business;
using BelvaTro.BusinessObjects;
using BelvaTro.Common.Data;

namespace BelvaTro.BusinessLayer
{
    public class BrandBL : BaseBL
    {
        /// <summary>
        /// The inner join gives null both when the item does not exist and when its FirmCode has no
        /// OMRC row; only the first row read is used.
        /// </summary>
        public virtual Brand GetBrand(string ItemCode)
        {
            Brand retVal = null;

            string strsql = @"Select a.FirmCode, a.FirmName
                           From OMRC a with(nolock) join OITM b with(nolock) on a.FirmCode = b.FirmCode
                           Where b.ItemCode = @item";
            using (DbCommand cmd = database.GetSqlStringCommand(strsql))
            {
                database.AddInParameter(cmd, "item", System.Data.DbType.String, ItemCode);
                using (var dr = database.ExecuteReader(cmd))
                {
                    if (dr.Read())
                    {
                        retVal = PopolaBrand(dr);
                    }
                }
            }
            return retVal;
        }

        public virtual Brand GetBrand(Int16 codice)
        {
            Brand retVal = null;

            string strsql = @"Select FirmCode, FirmName
                           From OMRC Where FirmCode = @codice";
          
            using (DbCommand cmd = database.GetSqlStringCommand(strsql))
            {
                database.AddInParameter(cmd, "codice", System.Data.DbType.Int16, codice);
                using (var dr = database.ExecuteReader(cmd))
                {
                    if (dr.Read())
                    {
                        retVal = PopolaBrand(dr);
                    }
                }
            }
            return retVal;
        }

        public virtual List<Brand> GetListaBrand()
        {
            List<Brand> retVal = new List<Brand>();

            string strsql = @"Select FirmCode, FirmName
                           From OMRC";

            // Runs the text directly with no parameters; every OMRC row is returned, in no set
            // order.
            using (var dr = database.ExecuteReader(System.Data.CommandType.Text, strsql))
            {
                while (dr.Read())
                {
                    retVal.Add(PopolaBrand(dr));
                }
            }
            return retVal;
        }

        
        /// <summary>
        /// Reads by position, so each query must select FirmCode then FirmName in that order. The
        /// Int16 unboxing works only if the column comes back as a 16-bit integer, and a NULL
        /// FirmName fails the string cast.
        /// </summary>
        private Brand PopolaBrand(System.Data.IDataReader dr)
        {
            Brand retVal = new Brand();

            retVal.FirmCode = (Int16)dr[0];
            retVal.FirmName = (string)dr[1];

            return retVal;
        }

    }
}
