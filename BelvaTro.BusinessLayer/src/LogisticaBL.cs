/*
 * Reads logistics lookup data: carrier business partners for a PDV, document reasons (causali) and
 * package types. Each method runs a query and either maps the rows to objects or loads them into a
 * DataTable. GetVettori depends on GetGruppoVettori to learn which partner group holds the
 * carriers for the given PDV.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Microsoft.Practices.EnterpriseLibrary.Data;
using BelvaTro.Common.Business;
using BelvaTro.Common.Data;
using BelvaTro.BusinessObjects;
using System.Data.Common;

namespace BelvaTro.BusinessLayer
{
    public class LogisticaBL : BaseBL
    {

        /// <summary>
        /// Resolves the carrier group first. When the PDV has no configuration the group is -1, and
        /// the query then returns only partners whose GroupCode is -1. The result is a DataTable
        /// named "FORNITORI" with CardCode and CardName columns.
        /// </summary>
        public virtual DataTable GetVettori(string PDV)
        {
            int grpVettori = GetGruppoVettori(PDV);

            DataTable fornitoriVett = new DataTable();

            // The group is an int, so it is appended to the query as text rather than passed as a
            // parameter.
            string query = "select CardCode, CardName from ocrd where GroupCode = " + grpVettori.ToString();
            using (IDataReader idr = database.ExecuteReader(CommandType.Text, query))
            {
                DataTable dt = new DataTable();
                dt.TableName = "FORNITORI";
                // Load reads every row before the using block disposes the reader.
                dt.Load(idr);
                fornitoriVett = dt;
            }

            return fornitoriVett;
        }

        /// <summary>
        /// Returns every row of the reasons table; select * must include the columns PopolaCausale
        /// reads.
        /// </summary>
        public virtual List<Causale> GetCausali()
        {
            List<Causale> ret = new List<Causale>();
            string query = "Select * from PELBEVO_CAUSALI_DOC";

            using (IDataReader idr = database.ExecuteReader(CommandType.Text, query))
            {
                while (idr.Read())
                {
                    ret.Add(PopolaCausale(idr));
                }
            }
            return ret;
        }

        /// <summary>
        /// ISNULL covers only a NULL column. If no configuration row exists for the PDV,
        /// ExecuteScalar returns null and the -1 default is returned.
        /// </summary>
        public virtual int GetGruppoVettori(string PDV)
        {
            int grpVett = -1;

            string query = @" SELECT isnull(grpvet, -1) as grpvet FROM PELBEVO_RIPARAZIONI_CFG where PDV = @PDV ";

            using (DbCommand dbCommGVett = database.GetSqlStringCommand(query))
            {
                database.AddInParameter(dbCommGVett, "PDV", DbType.String, PDV);
                object res = database.ExecuteScalar(dbCommGVett);
                // The unboxing cast needs grpvet to arrive as a SQL int; any other column type
                // makes the cast throw InvalidCastException.
                if (res != null) grpVett = (int)res;
            }

            return grpVett;
        }

        /// <summary>
        /// Returns the reason whose causalecod matches, taking the first row read, or null when
        /// none does.
        /// </summary>
        public virtual Causale GetCausale(string codice)
        {
            Causale ret = null;
            string query = @"Select * from pelbevo_causali_doc
                           where causalecod = @codice";

            using (DbCommand dbCausale = database.GetSqlStringCommand(query))
            {
                database.AddInParameter(dbCausale, "codice", DbType.String, codice);
                using (IDataReader idrCausale = database.ExecuteReader(dbCausale))
                {
                    if (idrCausale.Read()) ret = PopolaCausale(idrCausale);
                }
            }

            return ret;
        }

        /// <summary>
        /// Reads CausaleCod, CausaleDes, CONTO, CENTRODICOSTO and IMPONI by name, so every query
        /// feeding it must return those columns.
        /// </summary>
        protected virtual Causale PopolaCausale(IDataReader dr)
        {
            Causale ret = new Causale();
            ret.CausaleCod = dr["CausaleCod"].ToString();
            ret.CausaleDes = dr["CausaleDes"].ToString();
            ret.ContoCoGe = DataUtils.ReadString(dr["CONTO"], true);
            ret.CentroDiCosto = DataUtils.ReadString(dr["CENTRODICOSTO"], true);
            ret.ImponiSuDoc = DataUtils.ReadString(dr["IMPONI"], true);
            // An empty IMPONI value defaults to "N".
            if (ret.ImponiSuDoc.Equals("")) ret.ImponiSuDoc = "N";
            return ret;
        }

        /// <summary>
        /// The int code is appended to the query text. Returns null when no package type has that
        /// code.
        /// </summary>
        public virtual TipoImballaggio GetTipoImballaggio(int pkgCode)
        {
            TipoImballaggio ret = null;
            string query = @"SELECT PkgCode, PkgType, Length1, Len1Unit, 
                           Width1, Wdth1Unit, Height1, Hght1Unit, Weight1
                           FROM OPKG WHERE PkgCode = " + pkgCode.ToString();
            using (IDataReader idr = database.ExecuteReader(CommandType.Text, query))
            {
                if (idr.Read()) ret = PopolaTipoImballaggio(idr);
            }
            return ret;
        }

        /// <summary>
        /// Lists every package type, using the same columns and mapping as GetTipoImballaggio.
        /// </summary>
        public virtual List<TipoImballaggio> GetListaTipoImballaggio()
        {
            List<TipoImballaggio> lst = new List<TipoImballaggio>();
            string query = @"SELECT PkgCode, PkgType, Length1, Len1Unit, 
                           Width1, Wdth1Unit, Height1, Hght1Unit, Weight1
                           FROM OPKG";
            using (IDataReader idr = database.ExecuteReader(CommandType.Text, query))
            {
                while (idr.Read()) lst.Add(PopolaTipoImballaggio(idr));
            }
            return lst;
        }

        /// <summary>
        /// Each column goes through the DataUtils reader for its property type: decimals for the
        /// three dimensions and the weight, 16-bit values for the unit columns.
        /// </summary>
        private TipoImballaggio PopolaTipoImballaggio(IDataReader dr)
        {
            TipoImballaggio ret = new TipoImballaggio();
            ret.PkgCode = DataUtils.ReadInt(dr["PkgCode"]);
            ret.PkgType = DataUtils.ReadString(dr["PkgType"], false);
            ret.Length1 = DataUtils.ReadDecimal(dr["Length1"]);
            ret.Len1Unit = DataUtils.ReadInt16(dr["Len1Unit"]);
            ret.Width1 = DataUtils.ReadDecimal(dr["Width1"]);
            ret.Wdth1Unit = DataUtils.ReadInt16(dr["Wdth1Unit"]);
            ret.Height1 = DataUtils.ReadDecimal(dr["Height1"]);
            ret.Hght1Unit = DataUtils.ReadInt16(dr["Hght1Unit"]);
            ret.Weight1 = DataUtils.ReadDecimal(dr["Weight1"]);
            return ret;
        }

    }
}
