/*
 * Loads the layout rows of one report code from the database into the typed layout table, through
 * the SqlConnection the caller assigns to Connection beforehand.
 */
using System.Data.SqlClient;

namespace BelvaTro.Common.DevExUtils.Report.DSReportTableAdapters
{
    /// <summary>
    /// Carica i layout di un codice report nella tabella tipizzata di DSReport.
    /// </summary>
    public class PELBEVO_REPORT_LAYOUTTableAdapter
    {
        public SqlConnection Connection { get; set; }

        /// <summary>
        /// Returns the number of rows added. SqlDataAdapter opens and closes a closed connection by
        /// itself. Because the table has a primary key, refilling the same table refreshes rows
        /// with the same id instead of duplicating them.
        /// </summary>
        public int Fill(DSReport.PELBEVO_REPORT_LAYOUTDataTable dataTable, string codeReport)
        {
            using (SqlCommand cmd = Connection.CreateCommand())
            {
                cmd.CommandText = "SELECT id, CodeReport, Descrizione, Sistema, User_Code, CardCode, Layout, Note FROM PELBEVO_REPORT_LAYOUT WHERE CodeReport = @CodeReport";
                cmd.Parameters.AddWithValue("@CodeReport", codeReport);
                return new SqlDataAdapter(cmd).Fill(dataTable);
            }
        }
    }
}
