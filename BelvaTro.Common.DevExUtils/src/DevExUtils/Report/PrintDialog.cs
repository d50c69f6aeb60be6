using System;
using System.Diagnostics;
using System.IO;
using DevExpress.XtraReports.UI;

namespace BelvaTro.Common.DevExUtils.Report
{
    /// <summary>
    /// Stampa di un report di etichette: apertura come PDF oppure anteprima modificabile.
    /// </summary>
    public class PrintDialog
    {
        private readonly XtraReport report;
        private readonly string formato;

        public PrintDialog(XtraReport r, string formato, string connectionString, string codcli)
            : this(r, formato, connectionString, codcli, null, false)
        {
        }

        public PrintDialog(string parametro, XtraReport r, string formato, string connectionString, string codcli)
            : this(r, formato, connectionString, codcli, null, false)
        {
        }

        public PrintDialog(XtraReport r, string formato, string connectionString, string codcli, object stampante, bool manuale)
        {
            report = r;
            this.formato = formato;
        }

        /// <summary>
        /// Esporta il report in un PDF temporaneo e lo apre con il programma associato.
        /// </summary>
        public void OpentToPDF()
        {
            string file = Path.Combine(Path.GetTempPath(), formato + "_" + DateTime.Now.Ticks + ".pdf");
            using (FileStream fs = new FileStream(file, FileMode.Create))
            {
                report.ExportToPdf(fs);
            }
            Process.Start(new ProcessStartInfo(file) { UseShellExecute = true });
        }

        public void ShowDialog()
        {
            report.ShowPreviewDialog();
        }
    }
}
