// Runs T-SQL script files on a SQL Server through System.Data.SqlClient, as sqlcmd would: each file is split
// into batches at the lines holding only GO, and every batch runs with the values given by -v name=value as
// parameters @name and, as sqlcmd's scripting variables, with $(name) replaced by the value in the text (for
// names a parameter cannot give, such as a database's). -q "text" runs one batch given on the command line and prints the first column of its rows.
// Usage: RunSql "<connection string>" [-v name=value]... (file.sql | - | -q "sql")...   (- reads the standard input)
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Text.RegularExpressions;

namespace RunSql
{
    static class Program
    {
        static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.Error.WriteLine("Usage: RunSql \"<connection string>\" [-v name=value]... (file.sql | - | -q \"sql\")...");
                return 2;
            }
            var values = new Dictionary<string, string>();
            int failed = 0;
            using (var conn = new SqlConnection(args[0]))
            {
                conn.Open();
                for (int i = 1; i < args.Length; i++)
                {
                    if (args[i] == "-v" && i + 1 < args.Length)
                    {
                        string[] nv = args[++i].Split(new[] { '=' }, 2);
                        values[nv[0]] = nv.Length > 1 ? nv[1] : "";
                    }
                    else if (args[i] == "-q" && i + 1 < args.Length)
                    {
                        failed += Run(conn, args[++i], "-q", values, true);
                    }
                    else
                    {
                        string text = args[i] == "-" ? Console.In.ReadToEnd() : File.ReadAllText(args[i]);
                        text = Regex.Replace(text, @"\$\((\w+)\)", m => values.TryGetValue(m.Groups[1].Value, out string v) ? v : m.Value);
                        string[] batches = Regex.Split(text, @"^\s*GO\s*$", RegexOptions.Multiline | RegexOptions.IgnoreCase);
                        foreach (string batch in batches)
                        {
                            failed += Run(conn, batch, args[i] == "-" ? "stdin" : Path.GetFileName(args[i]), values, false);
                        }
                    }
                }
            }
            return failed == 0 ? 0 : 1;
        }

        private static int Run(SqlConnection conn, string sql, string source, Dictionary<string, string> values, bool print)
        {
            if (sql.Trim().Length == 0)
            {
                return 0;
            }
            try
            {
                using (var cmd = new SqlCommand(sql, conn) { CommandTimeout = 0 })
                {
                    foreach (KeyValuePair<string, string> v in values)
                    {
                        if (Regex.IsMatch(sql, "@" + Regex.Escape(v.Key) + @"\b", RegexOptions.IgnoreCase))
                        {
                            cmd.Parameters.AddWithValue("@" + v.Key, v.Value);
                        }
                    }
                    using (SqlDataReader reader = cmd.ExecuteReader())
                    {
                        do
                        {
                            while (reader.Read())
                            {
                                if (print)
                                {
                                    Console.WriteLine(Convert.ToString(reader.GetValue(0)));
                                }
                            }
                        } while (reader.NextResult());
                    }
                }
                return 0;
            }
            catch (SqlException ex)
            {
                string first = sql.Trim().Split('\n')[0];
                Console.Error.WriteLine(source + ": " + ex.Message + " [" + (first.Length > 80 ? first.Substring(0, 80) : first) + "]");
                return 1;
            }
        }
    }
}
