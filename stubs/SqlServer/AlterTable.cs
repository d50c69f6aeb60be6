// Stand-in for Microsoft SQL Server: ALTER TABLE as InitDB writes it (ADD col ... ADD CONSTRAINT DF DEFAULT ... WITH VALUES,
// ALTER COLUMN, ADD/DROP CONSTRAINT for defaults, keys and foreign keys), read from the text since ScriptDom rejects some of it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace SqlServerStandIn
{
    partial class Translator
    {
        const string Ident = @"(?:\[[^\]]+\]|`[^`]+`|""[^""]+""|[\w#@$]+)";

        /// <summary>Start offsets of the keyword matches that sit outside parentheses and quotes.</summary>
        static List<Match> SplitTop(string text, string keyword)
        {
            var re = new Regex(@"\G(?<![\w\]])" + keyword + @"(?![\w])", RegexOptions.IgnoreCase);
            var l = new List<Match>();
            int depth = 0;
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                if (c == '\'') { i = text.IndexOf('\'', i + 1); if (i < 0) break; continue; }
                if (c == '[') { i = text.IndexOf(']', i + 1); if (i < 0) break; continue; }
                if (c == '(') depth++;
                else if (c == ')') depth--;
                else if (depth == 0 && char.IsLetter(c) && (i == 0 || !char.IsLetterOrDigit(text[i - 1])))
                {
                    var m = re.Match(text, i);
                    if (m.Success) { l.Add(m); i += m.Length - 1; }
                }
            }
            return l;
        }

        static List<(string key, string body)> Pieces(string text, string keyword)
        {
            var ms = SplitTop(text, keyword);
            var l = new List<(string, string)>();
            for (int i = 0; i < ms.Count; i++)
            {
                int start = ms[i].Index + ms[i].Length, end = i + 1 < ms.Count ? ms[i + 1].Index : text.Length;
                l.Add((Regex.Replace(ms[i].Value.ToUpperInvariant(), @"\s+", " "), text.Substring(start, end - start).Trim().TrimEnd(';').Trim()));
            }
            return l;
        }

        static string Unq(string id) { id = id.Trim(); return id.Length > 1 && (id[0] == '[' || id[0] == '`' || id[0] == '"') ? id.Substring(1, id.Length - 2) : id; }

        /// <summary>One column definition given as T-SQL text → MariaDB column text (and its default-constraint bookkeeping).</summary>
        (string sql, string name, List<Step> after) ColumnFromText(string table, string def)
        {
            var t = new Translator(s);
            t.src = "CREATE TABLE x (" + def + ")";
            var frag = new TSql160Parser(true).Parse(new StringReader(t.src), out var errors);
            if (errors.Count > 0) throw new SqlError(102, "Incorrect syntax in column definition '" + def + "': " + errors[0].Message);
            t.tokens = frag.ScriptTokenStream;
            t.Collect(frag);
            var ct = (CreateTableStatement)((TSqlScript)frag).Batches[0].Statements[0];
            var cd = ct.Definition.ColumnDefinitions[0];
            var after = new List<Step>();
            bool id = false;
            return (t.ColumnSql(cd, after, table, ref id), cd.ColumnIdentifier.Value, after);
        }

        string ExprFromText(string expr)
        {
            var t = new Translator(s);
            t.src = "SELECT " + expr;
            var frag = new TSql160Parser(true).Parse(new StringReader(t.src), out var errors);
            if (errors.Count > 0) return expr;
            t.tokens = frag.ScriptTokenStream;
            t.Collect(frag);
            var qs = (QuerySpecification)((SelectStatement)((TSqlScript)frag).Batches[0].Statements[0]).QueryExpression;
            return t.R(((SelectScalarExpression)qs.SelectElements[0]).Expression);
        }

        List<Step> AlterTable(string text)
        {
            var steps = new List<Step>();
            foreach (var (_, stmt) in Pieces(text, @"ALTER\s+TABLE"))
            {
                var m = Regex.Match(stmt, @"^(" + Ident + @"(?:\s*\.\s*" + Ident + @")*)\s*(.*)$", RegexOptions.Singleline);
                if (!m.Success) throw new SqlError(102, "Incorrect syntax near 'ALTER TABLE'.");
                // The database and schema parts of the name are dropped and only the last part is
                // kept, so the statement always acts on a table of the current database, whereas
                // SQL Server resolves a database.schema.table name to that database.
                string table = Unq(Regex.Split(m.Groups[1].Value, @"\s*\.\s*").Last()), tq = Q(table), tl = table.ToLowerInvariant();
                // WITH CHECK and WITH NOCHECK are stripped and have no effect here; on SQL Server
                // they decide whether rows already in the table are validated against a newly
                // added foreign key or check constraint.
                string rest = Regex.Replace(m.Groups[2].Value, @"^WITH\s+(NO)?CHECK\s+", "", RegexOptions.IgnoreCase);
                string lastColumn = null;
                // CHECK CONSTRAINT and NOCHECK CONSTRAINT pieces are split off, but the switch
                // below has no case for them, so they do nothing here, whereas SQL Server enables
                // or disables the named constraints.
                foreach (var (key, body) in Pieces(rest, @"(ADD|DROP|ALTER\s+COLUMN|CHECK\s+CONSTRAINT|NOCHECK\s+CONSTRAINT)"))
                {
                    switch (key)
                    {
                        case "ADD": steps.AddRange(AlterAdd(table, tq, tl, body, ref lastColumn)); break;
                        case "DROP": steps.AddRange(AlterDrop(table, tq, tl, body)); break;
                        case "ALTER COLUMN":
                            {
                                var (sql, name, _) = ColumnFromText(table, body);
                                steps.Add(new DynStep
                                {
                                    Make = se =>
                                    {
                                        var def = se.Scalar("SELECT definition FROM belvatro_sys.cons WHERE db = DATABASE() AND tbl = @a0 AND col = @a1 AND type = 'D' LIMIT 1", tl, name) as string;
                                        var ai = se.Scalar("SELECT COUNT(*) FROM information_schema.COLUMNS WHERE TABLE_SCHEMA = DATABASE() AND TABLE_NAME = @a0 AND COLUMN_NAME = @a1 AND EXTRA LIKE '%auto_increment%'", tl, name);
                                        string extra = (System.Convert.ToInt64(ai) > 0 ? " AUTO_INCREMENT" : "") + (def != null ? " DEFAULT (" + ExprFromText(def) + ")" : "");
                                        return new List<Step> { Sql("ALTER TABLE " + tq + " MODIFY COLUMN " + sql + extra) };
                                    }
                                });
                                break;
                            }
                    }
                }
            }
            return steps;
        }

        List<Step> AlterAdd(string table, string tq, string tl, string body, ref string lastColumn)
        {
            var l = new List<Step>();
            string cname = null;
            var cm = Regex.Match(body, @"^CONSTRAINT\s+(" + Ident + @")\s*(.*)$", RegexOptions.Singleline | RegexOptions.IgnoreCase);
            if (cm.Success) { cname = Unq(cm.Groups[1].Value); body = cm.Groups[2].Value; }
            Match k;
            if ((k = Regex.Match(body, @"^DEFAULT\s+(.*?)(?:\s+FOR\s+(" + Ident + @"))?(\s+WITH\s+VALUES)?\s*$", RegexOptions.Singleline | RegexOptions.IgnoreCase)).Success)
            {
                string col = k.Groups[2].Success ? Unq(k.Groups[2].Value) : lastColumn;
                string def = k.Groups[1].Value.Trim(), expr = ExprFromText(def);
                // An unnamed default gets the plain name DF__table__column here, while SQL
                // Server's system-generated default names shorten those parts and add a generated
                // hex suffix.
                cname ??= "DF__" + table + "__" + col;
                l.Add(Sql("ALTER TABLE " + tq + " ALTER COLUMN " + Q(col) + " SET DEFAULT (" + expr + ")"));
                l.Add(Sql("REPLACE INTO belvatro_sys.cons (db, tbl, name, type, col, definition) VALUES (DATABASE(), " + Lit(tl) + ", " + Lit(cname) + ", 'D', " + Lit(col) + ", " + Lit(def.StartsWith("(") ? def : "(" + def + ")") + ")"));
                if (k.Groups[3].Success) l.Add(Sql("UPDATE " + tq + " SET " + Q(col) + " = (" + expr + ") WHERE " + Q(col) + " IS NULL", true));
            }
            else if ((k = Regex.Match(body, @"^PRIMARY\s+KEY\s+(?:NON)?(?:CLUSTERED\s*)?\((.*?)\)", RegexOptions.Singleline | RegexOptions.IgnoreCase)).Success)
            {
                // CLUSTERED or NONCLUSTERED is matched by the pattern and then dropped, so the key
                // always becomes a plain MariaDB primary key, while SQL Server builds the index
                // kind that was asked for.
                l.Add(Sql("ALTER TABLE " + tq + " ADD PRIMARY KEY (" + ColList(k.Groups[1].Value) + ")"));
                l.Add(PkName(table, cname));
            }
            else if ((k = Regex.Match(body, @"^UNIQUE\s+(?:NON)?(?:CLUSTERED\s*)?\((.*?)\)", RegexOptions.Singleline | RegexOptions.IgnoreCase)).Success)
                l.Add(Sql("ALTER TABLE " + tq + " ADD " + (cname != null ? "CONSTRAINT " + Q(cname) + " " : "") + "UNIQUE (" + ColList(k.Groups[1].Value) + ")"));
            else if ((k = Regex.Match(body, @"^FOREIGN\s+KEY\s*\((.*?)\)\s*REFERENCES\s+(" + Ident + @"(?:\s*\.\s*" + Ident + @")*)\s*\((.*?)\)(.*)$", RegexOptions.Singleline | RegexOptions.IgnoreCase)).Success)
                l.Add(Sql("ALTER TABLE " + tq + " ADD " + (cname != null ? "CONSTRAINT " + Q(cname) + " " : "") + "FOREIGN KEY (" + ColList(k.Groups[1].Value) + ") REFERENCES "
                    + Q(Unq(Regex.Split(k.Groups[2].Value, @"\s*\.\s*").Last())) + " (" + ColList(k.Groups[3].Value) + ")" + Regex.Replace(k.Groups[4].Value, @"\bNOT\s+FOR\s+REPLICATION\b", "", RegexOptions.IgnoreCase)));
            else if ((k = Regex.Match(body, @"^CHECK\s*(\(.*\))\s*$", RegexOptions.Singleline | RegexOptions.IgnoreCase)).Success)
                l.Add(Sql("ALTER TABLE " + tq + " ADD " + (cname != null ? "CONSTRAINT " + Q(cname) + " " : "") + "CHECK " + ExprFromText(k.Groups[1].Value)));
            else
            {
                var defs = SplitList(body);
                foreach (var d in defs)
                {
                    // "col type NOT NULL WITH VALUES" style: WITH VALUES belongs to an inline default
                    var (sql, name, after) = ColumnFromText(table, Regex.Replace(d, @"\s+WITH\s+VALUES\s*$", "", RegexOptions.IgnoreCase));
                    l.Add(Sql("ALTER TABLE " + tq + " ADD COLUMN " + sql));
                    l.AddRange(after);
                    lastColumn = name;
                }
            }
            return l;
        }

        static List<string> SplitList(string body)
        {
            var l = new List<string>();
            int depth = 0, start = 0;
            for (int i = 0; i < body.Length; i++)
            {
                char c = body[i];
                if (c == '\'') { i = body.IndexOf('\'', i + 1); if (i < 0) break; continue; }
                if (c == '(') depth++; else if (c == ')') depth--;
                else if (c == ',' && depth == 0) { l.Add(body.Substring(start, i - start).Trim()); start = i + 1; }
            }
            l.Add(body.Substring(start).Trim());
            return l.Where(x => x.Length > 0).ToList();
        }

        /// <summary>
        /// ASC and DESC after a key column are stripped, so every key column ends up ascending,
        /// while SQL Server keeps a DESC key column in descending order.
        /// </summary>
        static string ColList(string cols) => string.Join(", ", SplitList(cols).Select(c => Q(Unq(Regex.Replace(c, @"\s+(ASC|DESC)\s*$", "", RegexOptions.IgnoreCase)))));

        List<Step> AlterDrop(string table, string tq, string tl, string body)
        {
            var l = new List<Step>();
            var cm = Regex.Match(body, @"^COLUMN\s+(?:IF\s+EXISTS\s+)?(.*)$", RegexOptions.Singleline | RegexOptions.IgnoreCase);
            if (cm.Success)
            {
                foreach (var c in SplitList(cm.Groups[1].Value))
                {
                    // The column is dropped together with its recorded default constraints,
                    // whereas SQL Server refuses to drop a column while a default constraint still
                    // depends on it.
                    l.Add(Sql("ALTER TABLE " + tq + " DROP COLUMN " + Q(Unq(c))));
                    l.Add(Sql("DELETE FROM belvatro_sys.cons WHERE db = DATABASE() AND tbl = " + Lit(tl) + " AND col = " + Lit(Unq(c))));
                }
                return l;
            }
            bool ifExists = Regex.IsMatch(body, @"^(CONSTRAINT\s+)?IF\s+EXISTS\b", RegexOptions.IgnoreCase);
            body = Regex.Replace(body, @"^(CONSTRAINT\s+)?(IF\s+EXISTS\s+)?", "", RegexOptions.IgnoreCase);
            foreach (var c in SplitList(body))
            {
                string name = Unq(c);
                l.Add(new DynStep
                {
                    Make = se =>
                    {
                        var row = se.Rows("SELECT type, col FROM belvatro_sys.cons WHERE db = DATABASE() AND tbl = @a0 AND name = @a1", tl, name).FirstOrDefault();
                        string kind = row?[0]?.ToString();
                        if (kind == null)
                        {
                            var r2 = se.Rows("SELECT CONSTRAINT_TYPE FROM information_schema.TABLE_CONSTRAINTS WHERE CONSTRAINT_SCHEMA = DATABASE() AND TABLE_NAME = @a0 AND CONSTRAINT_NAME = @a1", tl, name).FirstOrDefault();
                            kind = r2?[0]?.ToString();
                            if (kind == null && name.Equals("PK_" + table, StringComparison.OrdinalIgnoreCase)
                                && se.Rows("SELECT 1 FROM information_schema.TABLE_CONSTRAINTS WHERE CONSTRAINT_SCHEMA = DATABASE() AND TABLE_NAME = @a0 AND CONSTRAINT_TYPE = 'PRIMARY KEY'", tl).Count > 0) kind = "PK";
                        }
                        var res = new List<Step>();
                        switch (kind)
                        {
                            case "D":
                                res.Add(Sql("ALTER TABLE " + tq + " ALTER COLUMN " + Q(row[1].ToString()) + " DROP DEFAULT"));
                                break;
                            case "PK": case "PRIMARY KEY":
                                var ai = se.Scalar("SELECT COLUMN_NAME FROM information_schema.COLUMNS WHERE TABLE_SCHEMA = DATABASE() AND TABLE_NAME = @a0 AND EXTRA LIKE '%auto_increment%'", tl) as string;
                                bool hasAi = ai != null && se.Rows("SELECT 1 FROM information_schema.STATISTICS WHERE TABLE_SCHEMA = DATABASE() AND TABLE_NAME = @a0 AND INDEX_NAME = 'bel_ai'", tl).Count > 0;
                                res.Add(Sql("ALTER TABLE " + tq + " DROP PRIMARY KEY" + (ai != null && !hasAi ? ", ADD KEY `bel_ai` (" + Q(ai) + ")" : "")));
                                break;
                            case "FOREIGN KEY": res.Add(Sql("ALTER TABLE " + tq + " DROP FOREIGN KEY " + Q(name))); break;
                            case "UNIQUE": res.Add(Sql("ALTER TABLE " + tq + " DROP INDEX " + Q(name))); break;
                            case "CHECK": res.Add(Sql("ALTER TABLE " + tq + " DROP CONSTRAINT " + Q(name))); break;
                            default:
                                if (!ifExists) res.Add(new ErrorStep { Number = 3728, Message = "'" + name + "' is not a constraint." });
                                return res;
                        }
                        res.Add(Sql("DELETE FROM belvatro_sys.cons WHERE db = DATABASE() AND tbl = " + Lit(tl) + " AND name = " + Lit(name)));
                        return res;
                    }
                });
            }
            return l;
        }
    }
}
