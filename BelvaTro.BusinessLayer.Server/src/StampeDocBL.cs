using System;
using System.Data;
using System.Data.Common;
using BelvaTro.BusinessObjects;
using BelvaTro.Common.Business;
using BelvaTro.Common.Logging;

namespace BelvaTro.BusinessLayer.Server
{
    /// <summary>
    /// Layout Crystal Reports delle stampe dei documenti di back office (pelbevo_layout, TipoLayout 'C'):
    /// il layout scelto per ID, quello del tipo di documento (tipo = nome del TypeBackOffice) e quelli intercompany.
    /// </summary>
    public class StampeDocBL : BaseBL
    {
        /// <summary>
        /// Layout standard con l'ID dato; null se non c'è.
        /// </summary>
        public byte[] GetCRStandard(string idlayout)
        {
            byte[] layout = null;
            string sql = @"select Layout from pelbevo_layout where ID = @ID and TipoLayout = 'C'";

            using (DbCommand cmd = database.GetSqlStringCommand(sql))
            {
                database.AddInParameter(cmd, "ID", DbType.Int32, Convert.ToInt32(idlayout));
                using (IDataReader r = database.ExecuteReader(cmd))
                {
                    if (r.Read() && r["Layout"] != DBNull.Value)
                    {
                        layout = (byte[])r["Layout"];
                    }
                }
            }
            return layout;
        }

        /// <summary>
        /// Layout del documento di back office del tipo dato (consegne interne, trasferimenti, riscontri...).
        /// Senza layout per il tipo, Layout resta null.
        /// </summary>
        public ObjStampeDoc GetLayoutConsInterno(string whscode, TypeBackOffice tipo, int docentry)
        {
            return GetLayoutTipo(tipo.ToString(), whscode, docentry);
        }

        /// <summary>
        /// Layout della bozza intercompany verso il magazzino boddestcode: fattura intercompany per le bozze di
        /// fattura (ObjType 13), consegna intercompany per le altre.
        /// </summary>
        public ObjStampeDoc GetLayoutIntercompany(string whscode, string boddestcode, int docentry, string sObjtype)
        {
            TypeBackOffice tipo = sObjtype == "13" ? TypeBackOffice.FATTINTER : TypeBackOffice.CONSINTER;
            return GetLayoutTipo(tipo.ToString(), whscode + " -> " + boddestcode, docentry);
        }

        private ObjStampeDoc GetLayoutTipo(string tipo, string magazzino, int docentry)
        {
            ObjStampeDoc result = new ObjStampeDoc();
            string sql = @"select top 1 Layout 
                             from pelbevo_layout 
                             where tipo = @tipo and TipoLayout = 'C' 
                             order by ID";

            using (DbCommand cmd = database.GetSqlStringCommand(sql))
            {
                database.AddInParameter(cmd, "tipo", DbType.String, tipo);
                using (IDataReader r = database.ExecuteReader(cmd))
                {
                    if (r.Read() && r["Layout"] != DBNull.Value)
                    {
                        result.Layout = (byte[])r["Layout"];
                        result.result = true;
                    }
                }
            }

            if (!result.result)
            {
                Logger.Log("Nessun layout di stampa per " + tipo + " (magazzino " + magazzino + ", documento " + docentry.ToString() + ")");
            }
            return result;
        }
    }
}
