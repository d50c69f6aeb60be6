/*
 * Produces PDF bytes from Crystal Reports layouts stored in the database. Every entry point
 * supplies a layout and a function that maps a parameter name to its value, then goes through
 * EsportaPDF. EsportaPDF writes the bytes to a temporary .rpt file, loads it, logs on with the
 * credentials of the database's connection string, sets each parameter the function returns a
 * non-null value for, and exports to PDF. For request-based reports, GetLayoutReport chooses the
 * layout and GetValoreRichiesta reads parameter values from the request's members.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.IO;
using System.Reflection;
using BelvaTro.BusinessObjects;
using BelvaTro.Common.Logging;
using CrystalDecisions.CrystalReports.Engine;
using CrystalDecisions.Shared;
using Microsoft.Practices.EnterpriseLibrary.Data;

namespace BelvaTro.Server
{
    /// <summary>
    /// Stampe Crystal Reports esportate in PDF: i report della Business Intelligence (le tabelle temporanee
    /// sono già riempite per ticks dalle classi report), i buoni fidelity, le etichette _STPETI e i documenti
    /// di back office. I layout dei report sono in pelbevo_layout (TipoLayout 'C'): quello scelto dal client
    /// (idlayout) oppure quello che porta il nome del report.
    /// </summary>
    public class Crystal
    {
        public byte[] CreaCrystalExportPDF(object param, Database db)
        {
            return CreaCrystalExportPDF(param, db, null);
        }

        /// <summary>
        /// Parameter values are looked up by name on the request object. A non-null whsCode
        /// overrides any member named WhsCode, matched case-insensitively; with whsCode null, that
        /// parameter also comes from the request.
        /// </summary>
        public byte[] CreaCrystalExportPDF(object rSitGiac, Database db, string whsCode)
        {
            byte[] layout = GetLayoutReport(rSitGiac, db);
            return EsportaPDF(layout, db, (nome) =>
            {
                if (whsCode != null && string.Equals(nome, "WhsCode", StringComparison.OrdinalIgnoreCase))
                {
                    return whsCode;
                }
                return GetValoreRichiesta(rSitGiac, nome);
            });
        }

        public byte[] CreaCrystalStampaGenericaPDF(int docentry, byte[] layout, Database db)
        {
            // Only DocKey@ is given a value, the document entry; this code assigns no other
            // parameter.
            return EsportaPDF(layout, db, (nome) => nome == "DocKey@" ? (object)docentry : null);
        }

        /// <summary>
        /// Works like the generic print but also passes the object type as ObjectId@.
        /// </summary>
        public byte[] CreaCrystalStampaGenericaPDFWithObjType(int docentry, string sObjtype, byte[] layout, Database db)
        {
            return EsportaPDF(layout, db, (nome) =>
            {
                if (nome == "DocKey@")
                {
                    return docentry;
                }
                return nome == "ObjectId@" ? sObjtype : null;
            });
        }

        /// <summary>
        /// Carica il layout nel motore, imposta il logon sul database dell'azienda e i parametri che il layout
        /// dichiara, ed esporta in PDF.
        /// </summary>
        private byte[] EsportaPDF(byte[] layout, Database db, Func<string, object> valoreParametro)
        {
            // A null or empty layout is rejected before any file is written.
            if (layout == null || layout.Length == 0)
            {
                throw new Exception("Nessun layout di stampa impostato");
            }

            // A GUID in the file name keeps concurrent exports from overwriting each other's
            // temporary layout.
            string fileLayout = Path.Combine(Path.GetTempPath(), "BelvaTro_" + Guid.NewGuid().ToString("N") + ".rpt");
            ReportDocument report = new ReportDocument();
            try
            {
                File.WriteAllBytes(fileLayout, layout);
                report.Load(fileLayout);

                // User, password, server and database are taken from the connection string; the
                // builder returns empty strings for the user and password when they are not set.
                SqlConnectionStringBuilder conn = new SqlConnectionStringBuilder(db.ConnectionString);
                report.SetDatabaseLogon(conn.UserID, conn.Password, conn.DataSource, conn.InitialCatalog);

                // Parameters for which the function returns null are not assigned by this loop.
                foreach (ParameterField parametro in report.ParameterFields)
                {
                    object valore = valoreParametro(parametro.Name);
                    if (valore != null)
                    {
                        report.SetParameterValue(parametro.Name, valore);
                    }
                }

                // The export stream is copied into memory so the returned bytes do not depend on
                // the report, which is closed in finally.
                using (Stream pdf = report.ExportToStream(ExportFormatType.PortableDocFormat))
                using (MemoryStream ms = new MemoryStream())
                {
                    pdf.CopyTo(ms);
                    return ms.ToArray();
                }
            }
            catch (Exception e)
            {
                // Logs the error, then rethrows the original exception to the caller.
                Logger.Error("Errore nella stampa Crystal Reports");
                Logger.Error(e);
                throw;
            }
            finally
            {
                // Runs on both success and failure: the report is closed and disposed first, then
                // its temporary layout file is removed.
                report.Close();
                report.Dispose();
                if (File.Exists(fileLayout))
                {
                    File.Delete(fileLayout);
                }
            }
        }

        /// <summary>
        /// Layout del report della richiesta: quello scelto (idlayout) o quello col nome del report.
        /// </summary>
        private byte[] GetLayoutReport(object richiesta, Database db)
        {
            string nomeReport;
            int idLayout = 0;

            // Only the first four request types carry an idlayout. The repair and fidelity
            // requests always use the layout named after the report, and labels take their report
            // name from Formato.
            if (richiesta is RichiestaSitArticoli)
            {
                nomeReport = "SituazioneArticoli";
                idLayout = ((RichiestaSitArticoli)richiesta).idlayout;
            }
            else if (richiesta is RichiestaStampaGiacenza)
            {
                nomeReport = "Giacenza";
                idLayout = ((RichiestaStampaGiacenza)richiesta).idlayout;
            }
            else if (richiesta is RichiestaStampaMovimenti)
            {
                nomeReport = "Movimenti";
                idLayout = ((RichiestaStampaMovimenti)richiesta).idlayout;
            }
            else if (richiesta is RichiestaStampaEtichette)
            {
                nomeReport = ((RichiestaStampaEtichette)richiesta).Formato;
                idLayout = ((RichiestaStampaEtichette)richiesta).idlayout;
            }
            else if (richiesta is RichiestaStampaCRiparazione)
            {
                nomeReport = "GiacenzaCRiparazione";
            }
            else if (richiesta is RichiestaAvanzamentoCRiparazione)
            {
                nomeReport = "AvanzamentoCRiparazione";
            }
            else if (richiesta is ParamBuonoFidelity)
            {
                nomeReport = "BuonoFidelity";
            }
            else
            {
                throw new Exception("Report non previsto: " + (richiesta == null ? "nessuna richiesta" : richiesta.GetType().Name));
            }

            string sql;
            // A positive id selects that exact layout; zero or below falls back to the lowest-ID
            // layout with the report's name. Both queries consider only TipoLayout 'C', so
            // idlayout 0 on a Giacenza request picks the first 'Giacenza' layout by ID.
            if (idLayout > 0)
            {
                sql = @"select Layout from pelbevo_layout where ID = @ID and TipoLayout = 'C'";
            }
            else
            {
                sql = @"select top 1 Layout from pelbevo_layout where Nome = @Nome and TipoLayout = 'C' order by ID";
            }

            byte[] layout = null;
            using (DbCommand cmd = db.GetSqlStringCommand(sql))
            {
                if (idLayout > 0)
                {
                    db.AddInParameter(cmd, "ID", DbType.Int32, idLayout);
                }
                else
                {
                    db.AddInParameter(cmd, "Nome", DbType.String, nomeReport);
                }
                using (IDataReader r = db.ExecuteReader(cmd))
                {
                    // A NULL Layout column is treated the same as no row found.
                    if (r.Read() && r["Layout"] != DBNull.Value)
                    {
                        layout = (byte[])r["Layout"];
                    }
                }
            }

            if (layout == null)
            {
                // The message names the id when one was requested, otherwise the report name.
                throw new Exception("Nessun layout di stampa impostato per il report " + (idLayout > 0 ? idLayout.ToString() : nomeReport));
            }
            return layout;
        }

        /// <summary>
        /// Valore di un parametro del report preso dal campo o dalla proprietà della richiesta con lo stesso nome.
        /// </summary>
        private static object GetValoreRichiesta(object richiesta, string nome)
        {
            // Public instance fields are checked before properties, and names match
            // case-insensitively, so a parameter 'IDLAYOUT' reads the idlayout member. A name
            // found on neither yields null, which leaves that parameter unset.
            const BindingFlags flags = BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase;
            FieldInfo campo = richiesta.GetType().GetField(nome, flags);
            if (campo != null)
            {
                return campo.GetValue(richiesta);
            }
            PropertyInfo proprieta = richiesta.GetType().GetProperty(nome, flags);
            return proprieta != null ? proprieta.GetValue(richiesta, null) : null;
        }
    }
}
