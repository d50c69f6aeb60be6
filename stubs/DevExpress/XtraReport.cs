// Stand-in for DevExpress XtraReports (XtraReport): keeps the layout, data source and parameters, builds text pages
// from the rows and exports them as a small PDF (PDF 1.4, Helvetica); preview and print only record that they were asked.
// Layouts are read in the XML form of .repx: the root's Landscape attribute, the Name/ValueInfo of the items under
// its Parameters element, and the fields the controls bind ([FIELD] expressions or DataMember bindings).
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Linq;

namespace DevExpress.XtraReports.UI
{
    public class XtraReport
    {
        private const float FontSize = 9f;
        private const float Leading = 12f;
        private const float Margin = 40f;

        private byte[] layout = new byte[0];

        public object DataSource { get; set; }
        public string DataMember { get; set; }
        public bool Landscape { get; set; }
        public ParameterCollection Parameters { get; } = new ParameterCollection();
        public List<Page> Pages { get; } = new List<Page>();

        // What the last preview or print of any report asked for (the printed reports are often thrown away).
        public static string LastPrintRequest { get; private set; }

        /// <summary>
        /// LoadLayout reads only the root's Landscape and DataMember attributes and the Parameters
        /// items from the XML layout. Bands, controls and formatting are not loaded, unlike
        /// DevExpress.
        /// </summary>
        public void LoadLayout(Stream stream)
        {
            using (MemoryStream copy = new MemoryStream())
            {
                stream.CopyTo(copy);
                layout = copy.ToArray();
            }
            Parameters.Clear();
            Pages.Clear();
            Landscape = false;

            XElement root = ReadLayout();
            if (root == null)
                return;
            Landscape = string.Equals((string)root.Attribute("Landscape"), "true", StringComparison.OrdinalIgnoreCase);
            DataMember = (string)root.Attribute("DataMember");
            foreach (XElement item in root.Elements("Parameters").Elements())
            {
                // Each parameter's Value stays the raw ValueInfo string. DevExpress would convert
                // it to the parameter's declared type.
                if (item.Attribute("Name") != null)
                    Parameters.Add(new Parameter { Name = (string)item.Attribute("Name"), Value = (string)item.Attribute("ValueInfo") });
            }
        }

        /// <summary>
        /// CreateDocument ignores bands, control positions and fonts, unlike DevExpress. It writes
        /// plain text lines: parameters first, then the bound column names, repeated at the top of
        /// every page, then one wrapped line per row. Line width is estimated at half the 9-point
        /// font size per character. In portrait that gives (595 - 80) / 4.5 = 114 characters per
        /// line and (842 - 80) / 12 = 63 lines per page.
        /// </summary>
        public void CreateDocument()
        {
            Pages.Clear();
            float width = Landscape ? 842f : 595f;
            float height = Landscape ? 595f : 842f;
            int maxChars = (int)((width - 2 * Margin) / (FontSize * 0.5f));
            int linesPerPage = (int)((height - 2 * Margin) / Leading);

            List<string> header = new List<string>();
            if (Parameters.Count > 0)
                header.AddRange(Wrap(Parameters.Select(p => p.Name + ": " + Format(p.Value)).ToList(), "; ", maxChars));
            DataTable table = ResolveTable();
            List<string> body = new List<string>();
            if (table != null)
            {
                List<DataColumn> columns = BoundColumns(table);
                header.AddRange(Wrap(columns.Select(c => c.ColumnName).ToList(), " | ", maxChars));
                foreach (DataRow row in table.Rows)
                    body.AddRange(Wrap(columns.Select(c => Format(row[c])).ToList(), " | ", maxChars));
            }

            int rowsPerPage = Math.Max(1, linesPerPage - header.Count);
            int start = 0;
            do
            {
                List<string> lines = new List<string>(header);
                lines.AddRange(body.Skip(start).Take(rowsPerPage));
                Pages.Add(new Page(lines, Landscape));
                start += rowsPerPage;
            }
            while (start < body.Count);
        }

        /// <summary>
        /// No preview window opens here, unlike DevExpress. The method only builds the pages if
        /// there are none yet and records the page count in LastPrintRequest.
        /// </summary>
        public void ShowPreviewDialog()
        {
            if (Pages.Count == 0)
                CreateDocument();
            LastPrintRequest = "Preview of " + Pages.Count + " page(s)";
        }

        /// <summary>
        /// Nothing is sent to a printer in this stub, unlike DevExpress. Only the page count and
        /// the printer name, or "the default printer", are recorded.
        /// </summary>
        public void Print(string printerName)
        {
            if (Pages.Count == 0)
                CreateDocument();
            LastPrintRequest = "Print of " + Pages.Count + " page(s) on " + (string.IsNullOrEmpty(printerName) ? "the default printer" : printerName);
        }

        /// <summary>
        /// The PDF holds only the text lines from CreateDocument, in Helvetica, rather than the
        /// report's designed appearance.
        /// </summary>
        public void ExportToPdf(Stream stream)
        {
            if (Pages.Count == 0)
                CreateDocument();

            // Objects: 1 catalog, 2 page tree, 3 font, then a page and its content stream for each page.
            List<byte[]> objects = new List<byte[]>();
            string kids = string.Join(" ", Enumerable.Range(0, Pages.Count).Select(i => (4 + 2 * i) + " 0 R"));
            objects.Add(Ascii("<< /Type /Catalog /Pages 2 0 R >>"));
            objects.Add(Ascii("<< /Type /Pages /Kids [" + kids + "] /Count " + Pages.Count + " >>"));
            objects.Add(Ascii("<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica /Encoding /WinAnsiEncoding >>"));
            for (int i = 0; i < Pages.Count; i++)
            {
                Page page = Pages[i];
                float width = page.Landscape ? 842f : 595f;
                float height = page.Landscape ? 595f : 842f;
                StringBuilder content = new StringBuilder();
                content.Append("BT\n/F1 ").Append(Number(FontSize)).Append(" Tf\n").Append(Number(Leading)).Append(" TL\n");
                content.Append(Number(Margin)).Append(' ').Append(Number(height - Margin)).Append(" Td\n");
                foreach (string line in page.Lines)
                    content.Append('(').Append(PdfString(line)).Append(") Tj T*\n");
                content.Append("ET\n");
                byte[] data = Ascii(content.ToString());
                objects.Add(Ascii("<< /Type /Page /Parent 2 0 R /MediaBox [0 0 " + Number(width) + " " + Number(height) + "] /Resources << /Font << /F1 3 0 R >> >> /Contents " + (5 + 2 * i) + " 0 R >>"));
                objects.Add(Concat(Ascii("<< /Length " + data.Length + " >>\nstream\n"), data, Ascii("endstream")));
            }

            using (MemoryStream pdf = new MemoryStream())
            {
                Write(pdf, Ascii("%PDF-1.4\n"));
                Write(pdf, new byte[] { (byte)'%', 0xE2, 0xE3, 0xCF, 0xD3, (byte)'\n' });
                List<long> offsets = new List<long>();
                for (int i = 0; i < objects.Count; i++)
                {
                    offsets.Add(pdf.Position);
                    Write(pdf, Ascii((i + 1) + " 0 obj\n"));
                    Write(pdf, objects[i]);
                    Write(pdf, Ascii("\nendobj\n"));
                }
                long xref = pdf.Position;
                StringBuilder tail = new StringBuilder();
                tail.Append("xref\n0 ").Append(objects.Count + 1).Append("\n0000000000 65535 f \n");
                foreach (long offset in offsets)
                    tail.Append(offset.ToString("D10", CultureInfo.InvariantCulture)).Append(" 00000 n \n");
                tail.Append("trailer\n<< /Size ").Append(objects.Count + 1).Append(" /Root 1 0 R >>\nstartxref\n").Append(xref).Append("\n%%EOF\n");
                Write(pdf, Ascii(tail.ToString()));
                pdf.Position = 0;
                pdf.CopyTo(stream);
            }
        }

        private XElement ReadLayout()
        {
            if (layout.Length == 0)
                return null;
            try
            {
                using (MemoryStream ms = new MemoryStream(layout))
                    return XDocument.Load(ms).Root;
            }
            catch (XmlException)
            {
                return null;
            }
        }

        private DataTable ResolveTable()
        {
            if (DataSource is DataTable table)
                return table;
            if (DataSource is DataSet set && set.Tables.Count > 0)
                return !string.IsNullOrEmpty(DataMember) && set.Tables.Contains(DataMember) ? set.Tables[DataMember] : set.Tables[0];
            if (DataSource is DataView view)
                return view.ToTable();
            return null;
        }

        // The columns the layout binds, in layout order; with none, every column except binary ones.
        private List<DataColumn> BoundColumns(DataTable table)
        {
            List<DataColumn> columns = new List<DataColumn>();
            string text = Encoding.UTF8.GetString(layout);
            foreach (Match m in Regex.Matches(text, @"\[(\w+)\]|DataMember=""(?:[^""]*\.)?(\w+)"""))
            {
                string name = m.Groups[1].Success ? m.Groups[1].Value : m.Groups[2].Value;
                if (table.Columns.Contains(name) && !columns.Contains(table.Columns[name]))
                    columns.Add(table.Columns[name]);
            }
            if (columns.Count == 0)
                columns.AddRange(table.Columns.Cast<DataColumn>().Where(c => c.DataType != typeof(byte[])));
            return columns;
        }

        private static List<string> Wrap(List<string> values, string separator, int maxChars)
        {
            List<string> lines = new List<string>();
            StringBuilder line = new StringBuilder();
            for (int i = 0; i < values.Count; i++)
            {
                string piece = i < values.Count - 1 ? values[i] + separator : values[i];
                if (line.Length > 0 && line.Length + piece.Length > maxChars)
                {
                    lines.Add(line.ToString().TrimEnd());
                    line.Clear().Append("    ");
                }
                line.Append(piece);
            }
            lines.Add(line.ToString().TrimEnd());
            return lines;
        }

        private static string Format(object value)
        {
            switch (value)
            {
                case null:
                case DBNull _:
                    return "";
                case DateTime d:
                    return d.TimeOfDay == TimeSpan.Zero ? d.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) : d.ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture);
                case byte[] b:
                    return "(" + b.Length + " bytes)";
                case IFormattable f:
                    return f.ToString(null, CultureInfo.InvariantCulture);
                default:
                    return value.ToString();
            }
        }

        // A PDF literal string in WinAnsi: ( ) \ escaped, bytes outside printable ASCII written as octal.
        private static string PdfString(string text)
        {
            StringBuilder sb = new StringBuilder();
            foreach (byte b in Encoding.GetEncoding(1252).GetBytes(text))
            {
                if (b == '(' || b == ')' || b == '\\')
                    sb.Append('\\').Append((char)b);
                else if (b < 32 || b > 126)
                    sb.Append('\\').Append(Convert.ToString(b, 8).PadLeft(3, '0'));
                else
                    sb.Append((char)b);
            }
            return sb.ToString();
        }

        private static string Number(float value)
        {
            return value.ToString("0.##", CultureInfo.InvariantCulture);
        }

        private static byte[] Ascii(string text)
        {
            return Encoding.ASCII.GetBytes(text);
        }

        private static byte[] Concat(params byte[][] parts)
        {
            return parts.SelectMany(p => p).ToArray();
        }

        private static void Write(Stream stream, byte[] bytes)
        {
            stream.Write(bytes, 0, bytes.Length);
        }
    }

    public class Parameter
    {
        public string Name { get; set; }
        public object Value { get; set; }
    }

    public class ParameterCollection : Collection<Parameter>
    {
        public Parameter this[string name]
        {
            get { return this.FirstOrDefault(p => p.Name == name); }
        }
    }

    // One rendered page: the text lines it shows and its orientation.
    public class Page
    {
        public Page(IList<string> lines, bool landscape)
        {
            Lines = new ReadOnlyCollection<string>(lines);
            Landscape = landscape;
        }

        public ReadOnlyCollection<string> Lines { get; }
        public bool Landscape { get; }
    }
}
