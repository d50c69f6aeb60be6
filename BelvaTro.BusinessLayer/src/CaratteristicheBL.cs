/*
 * Reads characteristic definitions: the active entries of PELBEVO_CARA_DESC as code-to-name pairs,
 * and the code/name rows of one numbered PELBEVO_CARA table, each mapped by the overridable
 * PopolaCaratteristica.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using BelvaTro.Common;
using BelvaTro.Common.Business;
using BelvaTro.BusinessObjects;


namespace BelvaTro.BusinessLayer
{
    public class CaratteristicheBL : BaseBL
    {
        /// <summary>
        /// Dictionary.Add throws ArgumentException on a repeated CaraCode, and ToString turns a
        /// NULL column into an empty string.
        /// </summary>
        public virtual Dictionary<string, string> GetCaratteristicheAttive()
        {
            Dictionary<string, string> retVal = new Dictionary<string, string>();

            string strsql = @"Select CaraCode, CaraName 
                           From PELBEVO_CARA_DESC
                           Where Active = 'Y' 
                           Order By Ordine";

            using (var dr = database.ExecuteReader(System.Data.CommandType.Text, strsql))
            {
                while (dr.Read())
                {
                    retVal.Add(dr[0].ToString(), dr[1].ToString());
                }
            }
            return retVal;
        }

        public virtual List<Caratteristica> GetListaCaratteristiche(Int16 numCara)
        {
            List<Caratteristica> retVal = new List<Caratteristica>();

            // The table name is built from the number padded to two digits, for example 3 becomes
            // PELBEVO_CARA03; a negative or three-digit number gives a table name that does not fit
            // the pattern.
            string strsql = @"Select Code, Name
                           From PELBEVO_CARA" + numCara.ToString().PadLeft(2, '0');

            using (var dr = database.ExecuteReader(System.Data.CommandType.Text, strsql))
            {
                while (dr.Read())
                {
                    retVal.Add(PopolaCaratteristica(dr, numCara));
                }
            }
            return retVal;
        }

        /// <summary>
        /// Protected and virtual so a subclass can change the mapping; it reads Code then Name by
        /// position and stamps each item with the number of the table it came from.
        /// </summary>
        protected virtual Caratteristica PopolaCaratteristica(System.Data.IDataReader dr, Int16 numCara)
        {
            Caratteristica retVal = new Caratteristica();

            retVal.NumCara = numCara;
            retVal.Code = dr[0].ToString();
            retVal.Name = dr[1].ToString();

            return retVal;
        }
    }
}
