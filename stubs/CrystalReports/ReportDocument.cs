// Stand-in for the Crystal Reports engine (ReportDocument): loads a layout file, takes parameter values and a
// database logon, reads the rows the layout names from that database (SqlClient) and exports them as a small PDF
// (PDF 1.4, Helvetica). A layout is a plain text placeholder of "Key=Value" lines:
//   Title=...                      the report title (first line of the PDF)
//   Table=TABLE                    the table or view the report reads
//   Fields=COL1,COL2,...           the columns listed, in order
//   Parameters=P1,P2,...           the parameter fields the report declares
//   Selection={TABLE.COL} = {?P1} and ...   the record selection (comparisons of a column with a parameter)
//   Order=COL1,COL2                optional sort
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using CrystalDecisions.Shared;

namespace CrystalDecisions.CrystalReports.Engine
{
    public class ReportDocument : IDisposable
    {
        private string title = "";
        private string table;
        private List<string> fields = new List<string>();
        private List<string> order = new List<string>();
        private string selection = "";
        private readonly Dictionary<string, object> values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        private string server, database, user, password;

        public ParameterFields ParameterFields { get; } = new ParameterFields();

        private bool loaded;

        /// <summary>
        /// This stub reads a plain text Key=Value layout, whereas Crystal Reports loads a compiled
        /// .rpt report file.
        /// </summary>
        public void Load(string filename)
        {
            if (!File.Exists(filename))
                throw new LoadSaveReportException("Load report failed: " + filename + " not found.");
            ParameterFields.Clear();
            values.Clear();
            foreach (string raw in File.ReadAllLines(filename, Encoding.UTF8))
            {
                string line = raw.Trim();
                int eq = line.IndexOf('=');
                if (line.Length == 0 || line.StartsWith("[") || line.StartsWith(";") || eq <= 0)
                    continue;
                string key = line.Substring(0, eq).Trim();
                string value = line.Substring(eq + 1).Trim();
                switch (key.ToLowerInvariant())
                {
                    case "title": title = value; break;
                    case "table": table = value; break;
                    case "fields": fields = List(value); break;
                    case "order": order = List(value); break;
                    case "selection": selection = value; break;
                    case "parameters":
                        foreach (string name in List(value))
                            ParameterFields.Add(new ParameterField { Name = name });
                        break;
                }
            }
            if (string.IsNullOrEmpty(table) || fields.Count == 0)
                throw new LoadSaveReportException("Load report failed: " + filename + " is not a report layout.");
            loaded = true;
        }

        public void SetParameterValue(string name, object val)
        {
            ParameterField field = ParameterFields.FirstOrDefault(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase));
            if (field == null)
                throw new ArgumentException("Invalid field name: " + name);
            values[field.Name] = val;
        }

        public void SetDatabaseLogon(string user, string password, string server, string database)
        {
            this.user = user;
            this.password = password;
            this.server = server;
            this.database = database;
        }

        public Stream ExportToStream(ExportFormatType formatType)
        {
            if (!loaded)
                throw new InvalidOperationException("Report not loaded.");
            // Only PDF is produced here; Crystal Reports also exports formats such as Word and
            // Excel, which this stub rejects with NotSupportedException.
            if (formatType != ExportFormatType.PortableDocFormat)
                throw new NotSupportedException("Only PDF export is available.");
            foreach (ParameterField p in ParameterFields)
                if (!values.ContainsKey(p.Name))
                    throw new ParameterFieldException("Missing parameter values: " + p.Name);

            // The PDF holds only plain text lines (title, parameter values, a header of field
            // names and one line per row), not the formatted report layout that Crystal Reports
            // would render.
            List<string> lines = new List<string>();
            lines.Add(title);
            if (ParameterFields.Count > 0)
                lines.Add(string.Join("; ", ParameterFields.Select(p => p.Name + ": " + Format(values[p.Name]))));
            lines.Add(string.Join(" | ", fields));
            foreach (DataRow row in ReadRows().Rows)
                lines.Add(string.Join(" | ", fields.Select(f => Format(row[f]))));
            return new MemoryStream(Pdf.Write(lines));
        }

        public void Close()
        {
            loaded = false;
        }

        public void Dispose()
        {
            Close();
        }

        // SELECT of the layout's fields from its table, with the selection's comparisons as SQL parameters.
        private DataTable ReadRows()
        {
            if (string.IsNullOrEmpty(server) || string.IsNullOrEmpty(database))
                throw new LogOnException("Logon failed: no database logon.");
            SqlConnectionStringBuilder b = new SqlConnectionStringBuilder { DataSource = server, InitialCatalog = database, UserID = user ?? "", Password = password ?? "" };
            using (SqlConnection conn = new SqlConnection(b.ConnectionString))
            using (SqlCommand cmd = conn.CreateCommand())
            {
                StringBuilder sql = new StringBuilder("SELECT " + string.Join(", ", fields.Select(Quote)) + " FROM " + Quote(table));
                List<string> where = new List<string>();
                foreach (Match m in Regex.Matches(selection, @"\{(?:[^.}]+\.)?([^}]+)\}\s*(=|<>|<=|>=|<|>)\s*\{\?([^}]+)\}"))
                {
                    string pname = "@p" + where.Count;
                    where.Add(Quote(m.Groups[1].Value) + " " + m.Groups[2].Value + " " + pname);
                    string param = m.Groups[3].Value;
                    if (!values.ContainsKey(param))
                        throw new ParameterFieldException("The selection uses an unknown parameter: " + param);
                    cmd.Parameters.AddWithValue(pname, values[param] ?? DBNull.Value);
                }
                if (where.Count > 0)
                    sql.Append(" WHERE ").Append(string.Join(" AND ", where));
                if (order.Count > 0)
                    sql.Append(" ORDER BY ").Append(string.Join(", ", order.Select(Quote)));
                cmd.CommandText = sql.ToString();
                conn.Open();
                DataTable rows = new DataTable();
                using (SqlDataReader r = cmd.ExecuteReader())
                    rows.Load(r);
                return rows;
            }
        }

        private static List<string> List(string value)
        {
            return value.Split(',').Select(s => s.Trim()).Where(s => s.Length > 0).ToList();
        }

        private static string Quote(string name)
        {
            return "[" + name.Replace("]", "]]") + "]";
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
                case decimal m:
                    return m.ToString("0.##", CultureInfo.InvariantCulture);
                case IFormattable f:
                    return f.ToString(null, CultureInfo.InvariantCulture);
                default:
                    return value.ToString();
            }
        }
    }

    public class LoadSaveReportException : Exception
    {
        public LoadSaveReportException(string message) : base(message) { }
    }

    public class ParameterFieldException : Exception
    {
        public ParameterFieldException(string message) : base(message) { }
    }

    public class LogOnException : Exception
    {
        public LogOnException(string message) : base(message) { }
    }

    // Text lines on A4 pages, as a PDF 1.4 with the standard Helvetica font.
    internal static class Pdf
    {
        private const float FontSize = 9f, Leading = 12f, Margin = 40f, Width = 595f, Height = 842f;

        public static byte[] Write(List<string> text)
        {
            int perPage = (int)((Height - 2 * Margin) / Leading);
            List<List<string>> pages = new List<List<string>>();
            for (int i = 0; i < text.Count || pages.Count == 0; i += perPage)
                pages.Add(text.Skip(i).Take(perPage).ToList());

            List<byte[]> objects = new List<byte[]>();
            objects.Add(Ascii("<< /Type /Catalog /Pages 2 0 R >>"));
            objects.Add(Ascii("<< /Type /Pages /Kids [" + string.Join(" ", pages.Select((p, i) => (4 + 2 * i) + " 0 R")) + "] /Count " + pages.Count + " >>"));
            objects.Add(Ascii("<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica /Encoding /WinAnsiEncoding >>"));
            for (int i = 0; i < pages.Count; i++)
            {
                StringBuilder c = new StringBuilder("BT\n/F1 9 Tf\n12 TL\n40 802 Td\n");
                foreach (string line in pages[i])
                    c.Append('(').Append(Escape(line)).Append(") Tj T*\n");
                c.Append("ET\n");
                byte[] data = Ascii(c.ToString());
                objects.Add(Ascii("<< /Type /Page /Parent 2 0 R /MediaBox [0 0 595 842] /Resources << /Font << /F1 3 0 R >> >> /Contents " + (5 + 2 * i) + " 0 R >>"));
                objects.Add(Ascii("<< /Length " + data.Length + " >>\nstream\n").Concat(data).Concat(Ascii("endstream")).ToArray());
            }

            using (MemoryStream pdf = new MemoryStream())
            {
                Put(pdf, Ascii("%PDF-1.4\n"));
                List<long> offsets = new List<long>();
                for (int i = 0; i < objects.Count; i++)
                {
                    offsets.Add(pdf.Position);
                    Put(pdf, Ascii((i + 1) + " 0 obj\n"));
                    Put(pdf, objects[i]);
                    Put(pdf, Ascii("\nendobj\n"));
                }
                long xref = pdf.Position;
                StringBuilder tail = new StringBuilder("xref\n0 " + (objects.Count + 1) + "\n0000000000 65535 f \n");
                foreach (long o in offsets)
                    tail.Append(o.ToString("D10", CultureInfo.InvariantCulture)).Append(" 00000 n \n");
                tail.Append("trailer\n<< /Size " + (objects.Count + 1) + " /Root 1 0 R >>\nstartxref\n" + xref + "\n%%EOF\n");
                Put(pdf, Ascii(tail.ToString()));
                return pdf.ToArray();
            }
        }

        private static string Escape(string text)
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

        private static byte[] Ascii(string s) { return Encoding.ASCII.GetBytes(s); }

        private static void Put(Stream s, byte[] b) { s.Write(b, 0, b.Length); }
    }
}

namespace CrystalDecisions.Shared
{
    public enum ExportFormatType
    {
        PortableDocFormat = 5,
    }

    public class ParameterField
    {
        public string Name { get; set; }
    }

    public class ParameterFields : Collection<ParameterField>
    {
    }
}
