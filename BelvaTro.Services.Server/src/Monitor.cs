/*
 * Renders the server's active sessions as an HTML page by filling placeholder tokens in string
 * templates. One row template is filled for each session, with the largest last operation first.
 * The joined rows replace the body token of the table template, or a single "no client" row does
 * when there are no sessions. The page is returned as a UTF-8 stream with a text/html content
 * type.
 */
namespace BelvaTro.Services.Server
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.ServiceModel;
    using System.ServiceModel.Web;
    using System.Text;
    using BelvaTro.BusinessLayer;
    using BelvaTro.BusinessObjects;
    using BelvaTro.Common.Business;
    using BelvaTro.Common.Data;
    using BelvaTro.Common.Logging;
    using BelvaTro.Server;

    /// <summary>
    /// Implementa l'interfaccia IMonitor
    /// </summary>
    public class Monitor : IMonitor
    {
        const string RIGA = "@riga";
        const string SOAID = "@soaid";
        const string CONNESSO = "@connesso";
        const string ULTIMAOPERAZIONE = "@ultimaoperazione";
        const string DATAULTIMAOPERAZIONE = "@dataultimaoperazione";
        const string SIZEULTIMAOPERAZIONE = "@sizeultimaoperazione";
        const string DATABASE = "@database";
        const string FILEDOWNLOAD = "@filedownload";
        const string HTMLTABLE = @"<style>
	.demo {
		border:1px solid #C0C0C0;
		border-collapse:collapse;
		padding:5px;
	}
	.demo th {
		border:1px solid #C0C0C0;
		padding:5px;
		background:#F0F0F0;
	}
	.demo td {
		border:1px solid #C0C0C0;
		padding:5px;
	}
</style>
<table class=""demo"">
	<thead>
	<tr>
		<th>SOA ID</th>
		<th>Connesso</th>
		<th>Ultima operazione</th>
		<th>Data Ultima operazione</th>
		<th>Dimensione in Bytes</th>
		<th>Database</th>
		<th>File download</th>
	</tr>
	</thead>
	<tbody>
		@riga
	</tbody>
</table>";

        const string HTMLROW = @"<tr>
		<td>@soaid</td>
		<td>@connesso</td>
		<td>@ultimaoperazione</td>
		<td>@dataultimaoperazione</td>
		<td>@sizeultimaoperazione</td>
		<td>@database</td>
		<td>@filedownload</td>
	</tr>";

        /// <summary>
        /// The single row spans all seven columns and is used only when no session is active.
        /// </summary>
        const string HTMLROWNOCLIENT = @"<tr>
	<td colspan=""7"">Nessun client connesso</td>
  </tr>";

        public System.IO.Stream View()
        {
            // Sessions are sorted by the byte size of their last operation, largest first, so the
            // heaviest recent traffic is listed at the top.
            List<SessionManager.SessionInformation> sessioni = SessionManager.GetInstance().GetActiveSessions().OrderByDescending(o => o.LastOperationSize).ToList<SessionManager.SessionInformation>();

            string html = HTMLTABLE;
            if (sessioni.Count == 0)
            {
                html = html.Replace(RIGA, HTMLROWNOCLIENT);
            }
            else
            {
                StringBuilder sb = new StringBuilder();

                foreach (SessionManager.SessionInformation session in sessioni)
                {
                    string row = HTMLROW;
                    row = row.Replace(SOAID, session.SOAID.ToString());
                    row = row.Replace(CONNESSO, session.Logged.ToString());
                    row = row.Replace(ULTIMAOPERAZIONE, session.LastOperation.ToString());
                    // Dates are written day first with a two-digit year.
                    row = row.Replace(DATAULTIMAOPERAZIONE, session.LastOperationDate.ToString("dd/MM/yy hh:mm:ss"));
                    row = row.Replace(SIZEULTIMAOPERAZIONE, session.LastOperationSize.ToString());
                    row = row.Replace(DATABASE, session.DefaultSAPDB);
                    // Only the keys of the session's Properties are shown, each followed by <br>;
                    // the values are ignored and an empty collection leaves the cell blank.
                    string files = "";
                    foreach (System.Collections.Generic.KeyValuePair<string, Object> kvp in session.Properties)
                    {
                        files += kvp.Key + "<br>";
                    }
                    row = row.Replace(FILEDOWNLOAD, files);
                    sb.Append(row);
                }

                html = html.Replace(RIGA, sb.ToString());
            }

            byte[] ret = Encoding.UTF8.GetBytes(html);
            // The content type is set on the current web response so a browser renders the stream
            // as HTML rather than as raw bytes.
            WebOperationContext.Current.OutgoingResponse.ContentType = "text/html";
            System.IO.Stream s = new System.IO.MemoryStream(ret);
            return s;
        }
    }
}
