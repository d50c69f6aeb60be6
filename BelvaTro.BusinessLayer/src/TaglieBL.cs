/*
 * Reads size definitions from the database and turns them into business objects: universal sizes,
 * made of pelbevo_tag_tes headers and pelbevo_tag_rig rows keyed by code and nation, and
 * operational sizes, made of PELBEVO_TAG_OPT headers and PELBEVO_TAGLIE rows keyed by operational
 * code. It also offers lookups between an item's measure and its size index. Each public method
 * builds its SQL and runs it through the inherited database object or a base command. It then maps
 * every reader row through a mapping method for that row shape, most of them protected virtual.
 * Nothing is cached between calls. A call with no matching row gives null, an empty list, -1 or an
 * empty string, depending on its return type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using BelvaTro.Common.Business;
using BelvaTro.BusinessObjects;
using Microsoft.Practices.EnterpriseLibrary.Data;
using BelvaTro.Common.Data;
using System.Data.Common;

namespace BelvaTro.BusinessLayer
{
    /// <summary>
    /// The database object and GetDbCommand come from BaseBL. Every method is virtual except
    /// GetIndTag, GetMisura and the private popolaMisura, so a subclass can replace queries or
    /// mappings.
    /// </summary>
    public class TaglieBL : BaseBL
    {
        /// <summary>
        /// With includiRighe, the header is read from the join with its rows. A header that has no
        /// rows therefore produces no joined row, and the method returns null exactly as it does
        /// for an unknown id.
        /// </summary>
        public virtual TagliaUniversale GetTagliaUniversale(int idTaglia, bool includiRighe)
        {
            TagliaUniversale  taglia = null;
            string select = "";
            if (!includiRighe)
            {
                // The id is an int, so its text is only digits with an optional minus sign; for
                // example, 5 gives "where idtag = 5".
                select = "Select * from pelbevo_tag_tes where idtag = " + idTaglia.ToString();
            }
            else
            {
                // The header's code and nation columns are selected first under their own names,
                // so the lookups for CodTag and CodNaz find them before the copies from t.* and
                // r.*. The join condition makes all these copies equal in any case.
                select = "Select t.codtag as codtag, t.codnaz as codnaz, t.*, r.* from pelbevo_tag_tes t JOIN pelbevo_tag_rig r on t.codtag = r.codtag and t.codnaz = r.codnaz where t.idtag = " + idTaglia.ToString();
            }
            using (IDataReader dr = database.ExecuteReader(CommandType.Text, select))
            {
                if (dr.Read())
                {
                    // Every joined row repeats the header columns, so the header is mapped only
                    // once, from the first row.
                    taglia = popolaTagliaUniversale(dr);
                    if (includiRighe)
                    {
                        // The first row also carries the first size row. For a header with three
                        // rows, this line adds row one and the loop adds rows two and three.
                        taglia.Righe.Add(popolaRigaTagliaUniversale(dr));
                        while (dr.Read())
                        {
                            taglia.Righe.Add(popolaRigaTagliaUniversale(dr));
                        }
                    }
                }
            }
            return taglia;
        }

        /// <summary>
        /// Returns null when no PELBEVO_TAG_OPT row has this code. Only the first matching header is
        /// used.
        /// </summary>
        public virtual TagliaOperativa GetTagliaOperativa(string codiceTaglia, bool includiRighe)
        {
            TagliaOperativa taglia = null;
            string select = "Select * from PELBEVO_TAG_OPT where CODTAGOPE = @codtag";
            using (DbCommand dbCommand = database.GetSqlStringCommand(select))
            {
                database.AddInParameter(dbCommand, "codtag", DbType.String, codiceTaglia);
                using (IDataReader dr = database.ExecuteReader(dbCommand))
                {
                    if (dr.Read())
                    {
                        taglia = popolaTagliaOperativa(dr);
                        if (includiRighe)
                        {
                            // Rows are loaded by a separate PELBEVO_TAGLIE query on the same code,
                            // and that query has no ordering.
                            taglia.Righe = GetRigheTagliaOperativa(codiceTaglia);
                        }
                    }
                }
            }
            return taglia;
        }

        public virtual List<RigaTagliaOperativa> GetRigheTagliaOperativa(string codiceTaglia)
        {
            List<RigaTagliaOperativa> righe = new List<RigaTagliaOperativa>();
            // With no Order By, rows come back in whatever order the database chooses;
            // GetMisureView is the variant that sorts by IndTag.
            string select = "Select * from PELBEVO_TAGLIE Where codtagope = @codtag";
            using (DbCommand dbCommand = database.GetSqlStringCommand(select))
            {
                database.AddInParameter(dbCommand, "codtag", DbType.String, codiceTaglia);
                using (IDataReader dr = database.ExecuteReader(dbCommand))
                {
                    while (dr.Read()) righe.Add(popolaRigaTagliaOperativa(dr));
                }
            }
            return righe;
        }

        /// <summary>
        /// Reads the same PELBEVO_TAGLIE rows as GetRigheTagliaOperativa but maps them to MisuraView,
        /// which also carries the universal measure columns.
        /// </summary>
        public virtual List<MisuraView> GetMisureView(string codiceTaglia)
        {
            List<MisuraView> misure = new List<MisuraView>();
            // Sorting by IndTag returns the measures in index order, so list position follows the
            // size index.
            string select = "Select * from PELBEVO_TAGLIE Where codtagope = @codtag Order By IndTag";
            using (DbCommand dbCommand = database.GetSqlStringCommand(select))
            {
                database.AddInParameter(dbCommand, "codtag", DbType.String, codiceTaglia);
                using (IDataReader dr = database.ExecuteReader(dbCommand))
                {
                    while (dr.Read()) misure.Add(popolaMisura(dr));
                }
            }
            return misure;
        }

        /// <summary>
        /// Maps one PELBEVO_TAGLIE row into the view with both codes and all three measure columns.
        /// Unlike the protected mappers, it passes false as the second argument to ReadString.
        /// </summary>
        private MisuraView popolaMisura(IDataReader dr)
        {
            MisuraView misura = new MisuraView();
            misura.CodTag = DataUtils.ReadString(dr["CodTag"], false);
            misura.CodTagOpe = DataUtils.ReadString(dr["CodTagOpe"], false);
            misura.IndTag = DataUtils.ReadInt(dr["IndTag"]);
            misura.Misura = DataUtils.ReadString(dr["Misura"], false);
            misura.MisuraOpe = DataUtils.ReadString(dr["MisuraOpe"], false);
            misura.MisuraUni = DataUtils.ReadString(dr["MisuraUni"], false);
            return misura;
        }

        /// <summary>
        /// Works like the id overload but filters by code and nation through parameters. The
        /// command comes from the base class, and the reader is opened on the command itself rather
        /// than through database.
        /// </summary>
        public virtual TagliaUniversale GetTagliaUniversale(string codiceTaglia, string codiceNazione, bool includiRighe)
        {
            TagliaUniversale taglia = null;
            string select = "";
            if (!includiRighe)
            {
                select = "Select * from pelbevo_tag_tes where codtag = @codtag and codnaz = @codnaz";
            }
            else
            {
                // This uses the same column aliasing and inner join as the id overload, so a
                // header without rows also returns null here.
                select = "Select t.codtag as codtag, t.codnaz as codnaz, t.*, r.* from pelbevo_tag_tes t JOIN pelbevo_tag_rig r on t.codtag = r.codtag and t.codnaz = r.codnaz where t.codtag = @codtag and t.codnaz = @codnaz";
            }
            using (DbCommand cmd = base.GetDbCommand(select))
            {
                database.AddInParameter(cmd, "codtag", DbType.String, codiceTaglia);
                database.AddInParameter(cmd, "codnaz", DbType.String, codiceNazione);
                using (DbDataReader dr = cmd.ExecuteReader())
                {
                    if (dr.Read())
                    {
                        taglia = popolaTagliaUniversale(dr);
                        if (includiRighe)
                        {
                            taglia.Righe.Add(popolaRigaTagliaUniversale(dr));
                            while (dr.Read())
                            {
                                taglia.Righe.Add(popolaRigaTagliaUniversale(dr));
                            }
                        }
                    }
                }
            }
            return taglia;
        }

        public virtual List<RigaTagliaUniversale> GetRigheTagliaUniversale(string codiceTaglia, string codiceNazione)
        {
            List<RigaTagliaUniversale> righe = new List<RigaTagliaUniversale>();
            string select = "Select * from pelbevo_tag_rig where codtag = @codtag and codnaz = @codnaz";
            using (DbCommand cmd = base.GetDbCommand(select))
            {
                database.AddInParameter(cmd, "codtag", DbType.String, codiceTaglia);
                database.AddInParameter(cmd, "codnaz", DbType.String, codiceNazione);
                using (DbDataReader dr = cmd.ExecuteReader())
                {
                    // The if followed by the inner while reads every row, just as a single while
                    // loop would; when nothing matches, the list stays empty.
                    if (dr.Read())
                    {
                        righe.Add(popolaRigaTagliaUniversale(dr));
                        while (dr.Read())
                        {
                            righe.Add(popolaRigaTagliaUniversale(dr));
                        }
                    }
                }
            }
            return righe;
        }

        protected virtual TagliaOperativa popolaTagliaOperativa(IDataReader dr)
        {
            TagliaOperativa taglia = new TagliaOperativa();
            taglia.CodTag = DataUtils.ReadString(dr["CodTag"]);
            taglia.CodNaz = DataUtils.ReadString(dr["CodNaz"]);
            taglia.DesTagOpe = DataUtils.ReadString(dr["DesTagOpe"]);
            taglia.CodTagOpe = DataUtils.ReadString(dr["CodTagOpe"]);
            taglia.DatCre = DataUtils.ReadDateTime(dr["DatCre"]);
            return taglia;
        }
        /// <summary>
        /// IDTag and LunTag are turned into text before ReadInt, which uses its string overload,
        /// while the row mappers pass IndTag as the raw value.
        /// </summary>
        protected virtual TagliaUniversale popolaTagliaUniversale(IDataReader dr)
        {
            TagliaUniversale tag = new TagliaUniversale();
            tag.CodNaz = DataUtils.ReadString(dr["CodNaz"]);
            tag.CodTag = DataUtils.ReadString(dr["CodTag"]);
            tag.DesTag = DataUtils.ReadString(dr["DesTag"]);
            tag.IDTag = DataUtils.ReadInt(dr["IDTag"].ToString());
            tag.LunTag = DataUtils.ReadInt(dr["LunTag"].ToString());
            tag.TagTrad = DataUtils.ReadString(dr["TagTrad"]);
            tag.TipTag = DataUtils.ReadString(dr["TipTag"]);
            return tag;
        }

        /// <summary>
        /// Reads only the key and the measure at one index. It serves both the join queries of
        /// GetTagliaUniversale and the plain row query of GetRigheTagliaUniversale, because both
        /// expose these column names.
        /// </summary>
        protected virtual RigaTagliaUniversale popolaRigaTagliaUniversale(IDataReader dr)
        {
            RigaTagliaUniversale riga = new RigaTagliaUniversale();
            riga.CodNaz = DataUtils.ReadString(dr["Codnaz"]);
            riga.CodTag = DataUtils.ReadString(dr["CodTag"]);
            riga.IndTag = DataUtils.ReadInt(dr["IndTag"]);
            riga.Misura = DataUtils.ReadString(dr["Misura"]);
            return riga;
        }

        /// <summary>
        /// DatCre and DatUpd are read here, so this mapper needs the full PELBEVO_TAGLIE row that
        /// Select * provides.
        /// </summary>
        protected virtual RigaTagliaOperativa popolaRigaTagliaOperativa(IDataReader dr)
        {
            RigaTagliaOperativa riga = new RigaTagliaOperativa();
            riga.CodNaz = DataUtils.ReadString(dr["Codnaz"]);
            riga.CodTagOpe = DataUtils.ReadString(dr["CodTagOpe"]);
            riga.DatCre = DataUtils.ReadDateTime(dr["DatCre"]);
            riga.DatUpd = DataUtils.ReadDateTime(dr["DatUpd"]);
            riga.IndTag = DataUtils.ReadInt(dr["IndTag"]);
            riga.MisuraOpe = DataUtils.ReadString(dr["MisuraOpe"]);
            return riga;
        }

        /// <summary>
        /// Maps an item's measure to its size index through the item's operational size code in
        /// PELBEVO_OITM_S1.
        /// </summary>
        public int GetIndTag(string itemCode, string misura)
        {
            // -1 means that either the item has no operational size or none of that size's rows
            // carries this measure.
            int result = -1;

            // The item and measure filters sit in the inner join's ON clause, so they act like a
            // WHERE. Only PELBEVO_TAGLIE rows that share the item's operational code and match the
            // measure are returned.
            string selectStr = @"select INDTAG 
                            from PELBEVO_TAGLIE tg
                            join PELBEVO_OITM_S1 s1 on s1.CODTAGOPE = tg.CODTAGOPE
                            and s1.ItemCode = @itemcode and tg.Misura = @misura";

            using (DbCommand dbCommand = database.GetSqlStringCommand(selectStr))
            {

                database.AddInParameter(dbCommand, "itemcode", DbType.String, itemCode);
                database.AddInParameter(dbCommand, "misura", DbType.String, misura);


                using (IDataReader dr = database.ExecuteReader(dbCommand))
                {

                    if (dr.Read())
                    {
                        // Only the first row counts. A NULL INDTAG becomes an empty string, which
                        // int.Parse rejects with a FormatException.
                        result = int.Parse(dr[0].ToString());
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Does the reverse of GetIndTag: it finds the measure stored at the given index within the
        /// item's operational size.
        /// </summary>
        public string GetMisura(string itemCode, int indTag)
        {
            string misura = string.Empty;

            string selectStr = @" select tg.Misura 
                            from PELBEVO_TAGLIE tg
                            join PELBEVO_OITM_S1 s1 on s1.CODTAGOPE = tg.CODTAGOPE
                            and s1.ItemCode = @itemcode and tg.INDTAG = @INDTAG";

            using (DbCommand dbCommand = database.GetSqlStringCommand(selectStr))
            {

                database.AddInParameter(dbCommand, "itemcode", DbType.String, itemCode);
                database.AddInParameter(dbCommand, "INDTAG", DbType.Int32, indTag);


                using (IDataReader dr = database.ExecuteReader(dbCommand))
                {

                    if (dr.Read())
                    {
                        // An empty result means either no match or a NULL Misura, because DBNull's
                        // ToString also returns an empty string.
                        misura = dr[0].ToString();
                    }
                }
            }

            return misura;
        }



        /// <summary>
        /// Returns every operational size header without loading its rows, so Righe stays as the
        /// constructor left it. GetRigheTagliaOperativa loads the rows for one code.
        /// </summary>
        public virtual List<TagliaOperativa> GetTaglieOperative()
        {
            List<TagliaOperativa> taglie = new List<TagliaOperativa>();
            string select = "Select * from PELBEVO_TAG_OPT";
            using (DbCommand dbCommand = database.GetSqlStringCommand(select))
            {
                using (IDataReader dr = database.ExecuteReader(dbCommand))
                {
                    while (dr.Read()) taglie.Add(popolaTagliaOperativa(dr));
                }
            }
            return taglie;
        }







    }
}
