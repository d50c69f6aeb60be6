// Stand-in for Microsoft SQL Server: translates the T-SQL the project sends into MariaDB statements (ScriptDom parses,
// the text is rewritten by fragment offsets, everything not listed here is kept as written).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace SqlServerStandIn
{
    partial class Translator
    {
        readonly Session s;
        string src;
        IList<TSqlParserToken> tokens;
        readonly List<Edit> edits = new();
        readonly HashSet<QuerySpecification> unionParts = new();
        readonly HashSet<QueryExpression> listSubqueries = new();
        Dictionary<string, string> tableAliases = new(StringComparer.OrdinalIgnoreCase);
        bool routine; // translating a procedure/function/trigger body: @x are local variables
        public bool Scoped; // translating a procedure's body or dynamic SQL the stand-in runs itself: RETURN ends it
        readonly List<(int start, int end)> routineRanges = new();
        bool InRoutine(TSqlFragment f) => routineRanges.Any(r => f.StartOffset >= r.start && f.StartOffset < r.end);

        class Edit { public int Start, End; public Func<string> Text; }

        public Translator(Session session) { s = session; }

        static readonly Regex Hints = new(@"\bWITH\s*\(\s*(NOLOCK|READUNCOMMITTED|ROWLOCK|UPDLOCK|HOLDLOCK|READPAST|TABLOCK|TABLOCKX|PAGLOCK|XLOCK|NOWAIT|READCOMMITTED|SERIALIZABLE|REPEATABLEREAD)(\s*,\s*(NOLOCK|READUNCOMMITTED|ROWLOCK|UPDLOCK|HOLDLOCK|READPAST|TABLOCK|TABLOCKX|PAGLOCK|XLOCK|NOWAIT|READCOMMITTED|SERIALIZABLE|REPEATABLEREAD))*\s*\)|(?<=[\]\w`])\s*\(\s*NOLOCK\s*\)", RegexOptions.IgnoreCase);
        static readonly Regex Collate = new(@"\s+COLLATE\s+[A-Za-z0-9_]+", RegexOptions.IgnoreCase);
        static readonly Regex SetFlag = new(@"\bSET\s+(FMTONLY|NO_BROWSETABLE)\s+(ON|OFF)\s*;?", RegexOptions.IgnoreCase);
        static readonly Regex AlterTableStart = new(@"^\s*ALTER\s+TABLE\b", RegexOptions.IgnoreCase);

        public static bool IsQuery(string sql) => Regex.IsMatch(sql, @"^\s*(\(?\s*SELECT|WITH|SHOW|CALL)\b", RegexOptions.IgnoreCase);

        public List<Step> Translate(string text)
        {
            var steps = new List<Step>();
            int pos = 0;
            foreach (Match m in SetFlag.Matches(text))
            {
                steps.AddRange(TranslatePiece(text.Substring(pos, m.Index - pos)));
                steps.Add(new FlagStep { Flag = m.Groups[1].Value.ToUpperInvariant(), On = m.Groups[2].Value.Equals("ON", StringComparison.OrdinalIgnoreCase) });
                pos = m.Index + m.Length;
            }
            steps.AddRange(TranslatePiece(text.Substring(pos)));
            return steps;
        }

        List<Step> TranslatePiece(string text)
        {
            // Table hints and COLLATE clauses are cut from the text before parsing, so they have
            // no effect here, while SQL Server applies them.
            text = Collate.Replace(Hints.Replace(text, ""), "");
            if (text.Trim().Trim(';').Length == 0) return new List<Step>();
            var parser = new TSql160Parser(true);
            var frag = parser.Parse(new StringReader(text), out var errors);
            if (errors.Count > 0)
            {
                if (AlterTableStart.IsMatch(text)) return AlterTable(text);
                var e = errors[0];
                // Every parse error comes out as number 102, while SQL Server raises other numbers
                // for some kinds of syntax error.
                throw new SqlError(102, "Incorrect syntax near '" + NearText(text, e.Offset) + "' (line " + e.Line + "): " + e.Message);
            }
            src = text;
            tokens = frag.ScriptTokenStream;
            Collect(frag);
            var steps = new List<Step>();
            foreach (var b in ((TSqlScript)frag).Batches)
                foreach (var st in b.Statements) steps.AddRange(Statement(st));
            return steps;
        }

        static string NearText(string t, int off) { off = Math.Max(0, Math.Min(off, t.Length)); var m = Regex.Match(t.Substring(off), @"^\s*(\S{1,30})"); return m.Success ? m.Groups[1].Value : ""; }

        // ------------------------------------------------------------ rendering

        string R(TSqlFragment f, Edit skip = null) => f == null ? "" : R(f.StartOffset, f.StartOffset + f.FragmentLength, skip);

        string R(int start, int end, Edit skip = null)
        {
            var list = edits.Where(e => e != skip && e.Start >= start && e.End <= end && !(e.Start == start && e.End == end && skip == null && false))
                .OrderBy(e => e.Start).ThenByDescending(e => e.End - e.Start).ToList();
            var sb = new StringBuilder();
            int cur = start;
            foreach (var e in list)
            {
                if (e.Start < cur) continue;
                sb.Append(src, cur, e.Start - cur);
                sb.Append(e.Text());
                cur = e.End;
            }
            sb.Append(src, cur, end - cur);
            return sb.ToString();
        }

        void Add(TSqlFragment f, Func<string> text) => edits.Add(new Edit { Start = f.StartOffset, End = f.StartOffset + f.FragmentLength, Text = text });
        void AddSelf(TSqlFragment f, Func<Edit, string> text) { var e = new Edit { Start = f.StartOffset, End = f.StartOffset + f.FragmentLength }; e.Text = () => text(e); edits.Add(e); }

        public static string Q(string id) => "`" + id.Replace("`", "``") + "`";
        public static string PlainName(string n)
        {
            var parts = n.Split('.').Select(p => p.Trim().Trim('[', ']', '`', '"')).Where(p => p.Length > 0).ToArray();
            return parts.Length == 0 ? n : parts[^1];
        }

        string Name(SchemaObjectName n)
        {
            if (n == null) return "";
            string b = n.BaseIdentifier.Value, schema = n.SchemaIdentifier?.Value, db = n.DatabaseIdentifier?.Value;
            if (schema != null && (schema.Equals("sys", StringComparison.OrdinalIgnoreCase) || schema.Equals("INFORMATION_SCHEMA", StringComparison.OrdinalIgnoreCase)))
                return "belvatro_sys." + Q((schema.Equals("sys", StringComparison.OrdinalIgnoreCase) ? "sys_" : "is_") + b.ToLowerInvariant());
            if (db != null && db.Equals("master", StringComparison.OrdinalIgnoreCase) && b.Equals("spt_values", StringComparison.OrdinalIgnoreCase)) return "belvatro_sys.spt_values";
            if (b.StartsWith("#") || db == null || db.Equals("tempdb", StringComparison.OrdinalIgnoreCase)) return Q(b);
            return Q(db) + "." + Q(b);
        }

        // ------------------------------------------------------------ expression rules

        void Collect(TSqlFragment root)
        {
            // token level: [x] and "x" → `x`, #t → `#t`, N'..' → '..', -- comments dropped
            for (int i = 0; i < tokens.Count; i++)
            {
                var t = tokens[i];
                string rep = null;
                if (t.TokenType == TSqlTokenType.QuotedIdentifier)
                {
                    string inner = t.Text.StartsWith("[") ? t.Text.Substring(1, t.Text.Length - 2).Replace("]]", "]") : t.Text.Substring(1, t.Text.Length - 2).Replace("\"\"", "\"");
                    rep = Q(inner);
                }
                else if (t.TokenType == TSqlTokenType.Identifier && t.Text.StartsWith("#")) rep = Q(t.Text);
                else if (t.TokenType == TSqlTokenType.UnicodeStringLiteral) rep = t.Text.Substring(1);
                // "--x" is a comment in T-SQL; MariaDB wants a blank after "--"
                else if (t.TokenType == TSqlTokenType.SingleLineComment) rep = " ";
                if (rep != null) { var r = rep; edits.Add(new Edit { Start = t.Offset, End = t.Offset + t.Text.Length, Text = () => r }); }
            }
            root.Accept(new Collector(this));
        }

        class Collector : TSqlFragmentVisitor
        {
            readonly Translator t;
            public Collector(Translator tr) { t = tr; }
            public override void Visit(TSqlFragment node) => t.Rule(node);
        }

        void Rule(TSqlFragment node)
        {
            switch (node)
            {
                case ProcedureStatementBody or FunctionStatementBody or TriggerStatementBody:
                    routineRanges.Add((node.StartOffset, node.StartOffset + node.FragmentLength));
                    if (node is ProcedureStatementBody pb) foreach (var p in pb.Parameters) Declared[p.VariableName.Value] = TypeWord(p.DataType);
                    if (node is FunctionStatementBody fb) foreach (var p in fb.Parameters) Declared[p.VariableName.Value] = TypeWord(p.DataType);
                    break;
                case DeclareVariableElement dve: Declared[dve.VariableName.Value] = TypeWord(dve.DataType); break;
                // TOP ... PERCENT is removed, so the query returns all its rows, while SQL Server
                // returns only that share of them.
                case TopRowFilter tf when tf.Percent: Add(tf, () => ""); break;
                case BinaryQueryExpression bq:
                    if (bq.FirstQueryExpression is QuerySpecification q1) unionParts.Add(q1);
                    if (bq.SecondQueryExpression is QuerySpecification q2) unionParts.Add(q2);
                    break;
                case InPredicate ip when ip.Subquery != null: listSubqueries.Add(ip.Subquery.QueryExpression); break;
                case SubqueryComparisonPredicate sp when sp.Subquery != null && sp.SubqueryComparisonPredicateType != SubqueryComparisonPredicateType.None:
                    listSubqueries.Add(sp.Subquery.QueryExpression); break;
                case NamedTableReference nt:
                    if (nt.Alias != null) tableAliases[nt.Alias.Value] = Name(nt.SchemaObject);
                    else tableAliases[nt.SchemaObject.BaseIdentifier.Value] = Name(nt.SchemaObject);
                    {
                        var sch = nt.SchemaObject.SchemaIdentifier?.Value;
                        bool sys = sch != null && (sch.Equals("sys", StringComparison.OrdinalIgnoreCase) || sch.Equals("INFORMATION_SCHEMA", StringComparison.OrdinalIgnoreCase));
                        Add(nt, () => Name(nt.SchemaObject) + (nt.Alias != null ? " AS " + Q(nt.Alias.Value) : sys ? " AS " + Q(nt.SchemaObject.BaseIdentifier.Value) : ""));
                    }
                    break;
                // SQL Server ignores the qualifier of a column in an INSERT column list
                case InsertSpecification ins:
                    foreach (var c in ins.Columns.Where(c => c.MultiPartIdentifier != null && c.MultiPartIdentifier.Count > 1))
                        Add(c, () => Q(c.MultiPartIdentifier.Identifiers.Last().Value));
                    break;
                case ColumnReferenceExpression cr when cr.MultiPartIdentifier != null && cr.MultiPartIdentifier.Count >= 3:
                    {
                        var ids = cr.MultiPartIdentifier.Identifiers;
                        Add(cr, () => (ids.Count >= 4 ? Q(ids[ids.Count - 4].Value) + "." : "") + Q(ids[ids.Count - 2].Value) + "." + Q(ids[ids.Count - 1].Value));
                    }
                    break;
                case QuerySpecification qs when qs.TopRowFilter != null && !qs.TopRowFilter.Percent:
                    Add(qs.TopRowFilter, () => "");
                    AddSelf(qs, e =>
                    {
                        string lim = R(qs.TopRowFilter.Expression);
                        if (qs.ForClause != null) return R(qs, e);
                        string body = R(qs, e) + " LIMIT " + lim.Trim().TrimStart('(').TrimEnd(')');
                        // MariaDB refuses LIMIT in an IN/ANY/ALL subquery, not in a derived table
                        if (listSubqueries.Contains(qs)) return "SELECT * FROM (" + body + ") AS `__top`";
                        return unionParts.Contains(qs) ? "(" + body + ")" : body;
                    });
                    break;
                case SelectScalarExpression se when se.ColumnName != null && se.ColumnName.StartOffset < se.Expression.StartOffset:
                    Add(se, () => R(se.Expression) + " AS " + ColumnAlias(se.ColumnName));
                    break;
                case SelectSetVariable sv:
                    if (!InRoutine(sv)) Add(sv, () => R(sv.Variable) + " := " + R(sv.Expression));
                    break;
                case GlobalVariableExpression gv:
                    {
                        string n = gv.Name.ToUpperInvariant();
                        // @@ERROR is always 0 and @@TRANCOUNT follows in_transaction, which is
                        // only 0 or 1, while SQL Server gives the last error number and counts
                        // nested BEGIN TRANSACTION; @@SERVERNAME gives the host name rather than
                        // the SQL Server instance name.
                        string r = n switch { "@@IDENTITY" => "LAST_INSERT_ID()", "@@ROWCOUNT" => "ROW_COUNT()", "@@TRANCOUNT" => "@@in_transaction", "@@VERSION" => "VERSION()", "@@SPID" => "CONNECTION_ID()", "@@ERROR" => "0", "@@SERVERNAME" => "@@hostname", _ => null };
                        if (r != null) Add(gv, () => r);
                    }
                    break;
                case VariableReference vr when InRoutine(vr):
                    Add(vr, () => Q(vr.Name));
                    break;
                case FunctionCall fc: FunctionRule(fc); break;
                case CastCall cc: Add(cc, () => "CAST(" + R(cc.Parameter) + " AS " + CastType(cc.DataType) + ")"); break;
                case ConvertCall cv: Add(cv, () => Convert(cv)); break;
                case IIfCall ii: Add(ii, () => "IF(" + R(ii.Predicate) + ", " + R(ii.ThenExpression) + ", " + R(ii.ElseExpression) + ")"); break;
                case BinaryExpression be when be.BinaryExpressionType == BinaryExpressionType.Add || be.BinaryExpressionType == BinaryExpressionType.Subtract:
                    if (be.BinaryExpressionType == BinaryExpressionType.Add && (IsString(be.FirstExpression) || IsString(be.SecondExpression)))
                        Add(be, () => "CONCAT(" + string.Join(", ", Flatten(be).Select(x => R(x))) + ")");
                    else if (IsDate(be.FirstExpression) && IsNumber(be.SecondExpression))
                        Add(be, () => "(" + R(be.FirstExpression) + (be.BinaryExpressionType == BinaryExpressionType.Add ? " + " : " - ") + "INTERVAL (" + R(be.SecondExpression) + ") DAY)");
                    break;
                case BinaryExpression bd when bd.BinaryExpressionType == BinaryExpressionType.Divide && IsInteger(bd.FirstExpression) && IsInteger(bd.SecondExpression):
                    Add(bd, () => R(bd.FirstExpression) + " DIV " + R(bd.SecondExpression));
                    break;
            }
        }

        static string TypeWord(DataTypeReference d) => d is SqlDataTypeReference t ? t.SqlDataTypeOption.ToString() : IsCharType(d) ? "string" : "other";

        string ColumnAlias(IdentifierOrValueExpression c) => c.Identifier != null ? Q(c.Identifier.Value) : R(c);

        IEnumerable<ScalarExpression> Flatten(ScalarExpression e)
        {
            if (e is BinaryExpression b && b.BinaryExpressionType == BinaryExpressionType.Add && (IsString(b.FirstExpression) || IsString(b.SecondExpression)))
                return Flatten(b.FirstExpression).Concat(Flatten(b.SecondExpression));
            return new[] { e };
        }

        static readonly HashSet<string> StringFunctions = new(StringComparer.OrdinalIgnoreCase)
        { "ltrim", "rtrim", "trim", "upper", "lower", "substring", "replace", "stuff", "char", "nchar", "replicate", "space", "col_name", "object_name", "db_name", "schema_name", "format", "concat", "str", "reverse", "quotename", "user_name", "suser_sname", "host_name", "newid" };

        bool IsString(ScalarExpression e) => e switch
        {
            StringLiteral => true,
            ParenthesisExpression p => IsString(p.Expression),
            CastCall c => IsCharType(c.DataType),
            ConvertCall c => IsCharType(c.DataType),
            LeftFunctionCall or RightFunctionCall => true,
            FunctionCall f => StringFunctions.Contains(f.FunctionName.Value) || (f.FunctionName.Value.Equals("isnull", StringComparison.OrdinalIgnoreCase) && f.Parameters.Any(IsString)),
            CoalesceExpression co => co.Expressions.Any(IsString),
            NullIfExpression ni => IsString(ni.FirstExpression),
            SearchedCaseExpression sc => sc.WhenClauses.Any(w => IsString(w.ThenExpression)) || (sc.ElseExpression != null && IsString(sc.ElseExpression)),
            SimpleCaseExpression sc => sc.WhenClauses.Any(w => IsString(w.ThenExpression)) || (sc.ElseExpression != null && IsString(sc.ElseExpression)),
            BinaryExpression b => b.BinaryExpressionType == BinaryExpressionType.Add && (IsString(b.FirstExpression) || IsString(b.SecondExpression)),
            VariableReference v => VarType(v.Name) is string t && Regex.IsMatch(t, "char|text|string", RegexOptions.IgnoreCase),
            ColumnReferenceExpression cr => ColumnType(cr) is string t && Regex.IsMatch(t, "char|text|enum", RegexOptions.IgnoreCase),
            ScalarSubquery sq => sq.QueryExpression is QuerySpecification qs && qs.SelectElements.Count == 1 && qs.SelectElements[0] is SelectScalarExpression sse && IsString(sse.Expression),
            _ => false
        };

        bool IsDate(ScalarExpression e) => e switch
        {
            ParenthesisExpression p => IsDate(p.Expression),
            FunctionCall f => Regex.IsMatch(f.FunctionName.Value, "^(getdate|getutcdate|sysdatetime|dateadd)$", RegexOptions.IgnoreCase),
            CastCall c => c.DataType is SqlDataTypeReference t && t.SqlDataTypeOption.ToString().StartsWith("Date") || false,
            ColumnReferenceExpression cr => ColumnType(cr) is string t && t.StartsWith("date"),
            VariableReference v => VarType(v.Name) is string t && t.StartsWith("date"),
            _ => false
        };

        static bool IsNumber(ScalarExpression e) => e is IntegerLiteral || e is NumericLiteral || (e is ParenthesisExpression p && IsNumber(p.Expression)) || (e is UnaryExpression u && IsNumber(u.Expression));
        static bool IsInteger(ScalarExpression e) => e is IntegerLiteral || (e is ParenthesisExpression p && IsInteger(p.Expression));

        public readonly Dictionary<string, string> Declared = new(StringComparer.OrdinalIgnoreCase);
        string VarType(string name) => Declared.TryGetValue(name, out var t) ? t : s.ParamTypes.TryGetValue(name, out var pt) ? pt : null;

        string ColumnType(ColumnReferenceExpression cr)
        {
            if (cr.MultiPartIdentifier == null || cr.ColumnType != Microsoft.SqlServer.TransactSql.ScriptDom.ColumnType.Regular) return null;
            var ids = cr.MultiPartIdentifier.Identifiers;
            string col = ids[^1].Value;
            IEnumerable<string> tables = ids.Count >= 2
                ? (tableAliases.TryGetValue(ids[^2].Value, out var tn) ? new[] { tn } : new[] { Q(ids[^2].Value) })
                : tableAliases.Values.Distinct();
            foreach (var t in tables)
                if (!t.StartsWith("belvatro_sys.") && s.Columns(t).TryGetValue(col, out var type)) return type;
            return null;
        }

        static bool IsCharType(DataTypeReference d) => d is SqlDataTypeReference t && (t.SqlDataTypeOption is SqlDataTypeOption.NVarChar or SqlDataTypeOption.VarChar or SqlDataTypeOption.Char or SqlDataTypeOption.NChar or SqlDataTypeOption.NText or SqlDataTypeOption.Text) || d is UserDataTypeReference u && u.Name.BaseIdentifier.Value.Equals("sysname", StringComparison.OrdinalIgnoreCase);

        static int? Param(SqlDataTypeReference t, int i) => t.Parameters.Count > i && t.Parameters[i] is IntegerLiteral l ? int.Parse(l.Value) : null;
        static bool IsMax(SqlDataTypeReference t) => t.Parameters.Count > 0 && t.Parameters[0] is MaxLiteral;

        static string CastType(DataTypeReference d)
        {
            if (d is not SqlDataTypeReference t) return "CHAR";
            switch (t.SqlDataTypeOption)
            {
                // Integer targets all become SIGNED, so a value outside the int, smallint or
                // tinyint range does not raise the overflow error SQL Server gives; bit becomes
                // UNSIGNED, which keeps a nonzero number as it is where SQL Server turns it into
                // 1.
                case SqlDataTypeOption.Int: case SqlDataTypeOption.BigInt: case SqlDataTypeOption.SmallInt: case SqlDataTypeOption.TinyInt: return "SIGNED";
                case SqlDataTypeOption.Bit: return "UNSIGNED";
                case SqlDataTypeOption.NVarChar: case SqlDataTypeOption.VarChar: case SqlDataTypeOption.NChar: case SqlDataTypeOption.Char: case SqlDataTypeOption.NText: case SqlDataTypeOption.Text:
                    return Param(t, 0) is int n ? "CHAR(" + n + ")" : IsMax(t) || t.Parameters.Count == 0 && (t.SqlDataTypeOption == SqlDataTypeOption.NText || t.SqlDataTypeOption == SqlDataTypeOption.Text) ? "CHAR" : "CHAR(30)";
                case SqlDataTypeOption.Date: return "DATE";
                case SqlDataTypeOption.DateTime: case SqlDataTypeOption.SmallDateTime: case SqlDataTypeOption.DateTime2: return "DATETIME(3)";
                case SqlDataTypeOption.Time: return "TIME";
                case SqlDataTypeOption.Decimal: case SqlDataTypeOption.Numeric: return "DECIMAL(" + (Param(t, 0) ?? 18) + "," + (Param(t, 1) ?? 0) + ")";
                case SqlDataTypeOption.Money: return "DECIMAL(19,4)";
                case SqlDataTypeOption.Float: case SqlDataTypeOption.Real: return "DOUBLE";
                case SqlDataTypeOption.VarBinary: case SqlDataTypeOption.Binary: return "BINARY";
                case SqlDataTypeOption.UniqueIdentifier: return "CHAR(36)";
                default: return "CHAR";
            }
        }

        /// <summary>T-SQL column type → MariaDB column type.</summary>
        public static string ColumnTypeSql(DataTypeReference d)
        {
            if (d is UserDataTypeReference u) return u.Name.BaseIdentifier.Value.Equals("sysname", StringComparison.OrdinalIgnoreCase) ? "VARCHAR(128)" : "LONGTEXT";
            var t = (SqlDataTypeReference)d;
            int? p0 = Param(t, 0), p1 = Param(t, 1);
            switch (t.SqlDataTypeOption)
            {
                case SqlDataTypeOption.Int: return "INT";
                case SqlDataTypeOption.BigInt: return "BIGINT";
                case SqlDataTypeOption.SmallInt: return "SMALLINT";
                case SqlDataTypeOption.TinyInt: return "TINYINT UNSIGNED";
                case SqlDataTypeOption.Bit: return "TINYINT(1)";
                case SqlDataTypeOption.Decimal: case SqlDataTypeOption.Numeric: return "DECIMAL(" + (p0 ?? 18) + "," + (p1 ?? 0) + ")";
                case SqlDataTypeOption.Money: return "DECIMAL(19,4)";
                case SqlDataTypeOption.SmallMoney: return "DECIMAL(10,4)";
                case SqlDataTypeOption.Float: return p0 is int f && f <= 24 ? "FLOAT" : "DOUBLE";
                case SqlDataTypeOption.Real: return "FLOAT";
                case SqlDataTypeOption.DateTime: case SqlDataTypeOption.SmallDateTime: return "DATETIME(3)";
                case SqlDataTypeOption.DateTime2: return "DATETIME(" + Math.Min(6, p0 ?? 6) + ")";
                // The offset is dropped, unlike SQL Server's datetimeoffset, which stores it with
                // the value.
                case SqlDataTypeOption.DateTimeOffset: return "DATETIME(6)";
                case SqlDataTypeOption.Date: return "DATE";
                case SqlDataTypeOption.Time: return "TIME(" + Math.Min(6, p0 ?? 6) + ")";
                case SqlDataTypeOption.NVarChar: case SqlDataTypeOption.VarChar: return IsMax(t) ? "LONGTEXT" : "VARCHAR(" + (p0 ?? 1) + ")";
                case SqlDataTypeOption.NChar: case SqlDataTypeOption.Char: return (p0 ?? 1) == 36 ? "CHAR(36) CHARACTER SET utf8mb4 COLLATE utf8mb4_bin" : "CHAR(" + (p0 ?? 1) + ")";
                case SqlDataTypeOption.NText: case SqlDataTypeOption.Text: return "LONGTEXT";
                case SqlDataTypeOption.VarBinary: case SqlDataTypeOption.Binary: return IsMax(t) || p0 == null ? "LONGBLOB" : "VARBINARY(" + p0 + ")";
                case SqlDataTypeOption.Image: return "LONGBLOB";
                case SqlDataTypeOption.UniqueIdentifier: return "CHAR(36)";
                // A plain BIGINT is not changed on update, whereas SQL Server sets a new
                // rowversion value on every insert and update of the row.
                case SqlDataTypeOption.Timestamp: case SqlDataTypeOption.Rowversion: return "BIGINT";
                default: return "LONGTEXT";
            }
        }

        string Convert(ConvertCall cv)
        {
            string v = R(cv.Parameter);
            if (cv.Style == null) return "CAST(" + v + " AS " + CastType(cv.DataType) + ")";
            string style = R(cv.Style).Trim();
            string fmt = style switch
            {
                "112" => "%Y%m%d", "12" => "%y%m%d", "103" => "%d/%m/%Y", "3" => "%d/%m/%y", "104" => "%d.%m.%Y", "105" => "%d-%m-%Y", "108" => "%H:%i:%s", "101" => "%m/%d/%Y",
                "120" => "%Y-%m-%d %H:%i:%s", "20" => "%Y-%m-%d %H:%i:%s", "121" => "%Y-%m-%d %H:%i:%s.%f", "23" => "%Y-%m-%d", "126" => "%Y-%m-%dT%H:%i:%s.%f", _ => "%Y-%m-%d %H:%i:%s"
            };
            if (IsCharType(cv.DataType))
            {
                string r = "DATE_FORMAT(" + v + ", '" + fmt + "')";
                return cv.DataType is SqlDataTypeReference t && Param(t, 0) is int n ? "LEFT(" + r + ", " + n + ")" : r;
            }
            if (cv.DataType is SqlDataTypeReference dt && dt.SqlDataTypeOption.ToString().StartsWith("Date"))
                return "CAST(STR_TO_DATE(" + v + ", '" + fmt + "') AS " + CastType(cv.DataType) + ")";
            return "CAST(" + v + " AS " + CastType(cv.DataType) + ")";
        }

        void FunctionRule(FunctionCall fc)
        {
            string n = fc.FunctionName.Value.ToLowerInvariant();
            string A(int i) => R(fc.Parameters[i]);
            string All() => string.Join(", ", fc.Parameters.Select(p => R(p)));
            // Several functions give fixed values or ignore their arguments, unlike SQL Server:
            // SCHEMA_NAME, USER_NAME and CURRENT_USER always give 'dbo', SCHEMA_ID always 1,
            // SUSER_SNAME and its kin always 'sa', DB_NAME always the current database, and
            // IDENT_CURRENT the last identity of this connection rather than of the named table.
            // ISNUMERIC accepts only plain decimal numbers, where SQL Server also accepts forms
            // such as currency signs or exponents; STR becomes a plain cast without the
            // right-aligned width of 10 SQL Server gives; SYSDATETIME has millisecond precision
            // instead of seven fractional digits.
            Func<string> r = n switch
            {
                "isnull" => () => IsNull(fc),
                "getdate" or "sysdatetime" or "current_timestamp" => () => "NOW(3)",
                "getutcdate" or "sysutcdatetime" => () => "UTC_TIMESTAMP(3)",
                "len" => () => "CHAR_LENGTH(RTRIM(" + A(0) + "))",
                "datalength" => () => "LENGTH(" + A(0) + ")",
                "newid" => () => "UUID()",
                "scope_identity" or "ident_current" => () => "LAST_INSERT_ID()",
                "charindex" => () => "LOCATE(" + All() + ")",
                "replicate" => () => "REPEAT(" + All() + ")",
                "square" => () => "POW(" + A(0) + ", 2)",
                "ceiling" => () => "CEILING(" + A(0) + ")",
                "object_id" => () => ObjectId(fc),
                "object_name" => () => { Snapshot(false); return "(SELECT name FROM belvatro_sys.names WHERE conn = CONNECTION_ID() AND id = " + A(0) + " AND col = 0)"; },
                "col_name" => () => { Snapshot(true); return "(SELECT name FROM belvatro_sys.names WHERE conn = CONNECTION_ID() AND id = " + A(0) + " AND col = " + A(1) + ")"; },
                "schema_name" => () => "'dbo'",
                "schema_id" => () => "1",
                "user_name" or "current_user" => () => "'dbo'",
                "suser_sname" or "system_user" or "suser_name" => () => "'sa'",
                "host_name" => () => "@@hostname",
                "db_id" => () => "belvatro_sys.db_id(" + (fc.Parameters.Count > 0 ? A(0) : "DATABASE()") + ")",
                "db_name" => () => "DATABASE()",
                "isnumeric" => () => "(" + A(0) + " REGEXP '^[[:space:]]*[-+]?[0-9]*\\\\.?[0-9]+[[:space:]]*$')",
                "dateadd" => () => "DATE_ADD(" + A(2) + ", INTERVAL (" + A(1) + ") " + DatePart(fc.Parameters[0]) + ")",
                "datediff" => () => DatePart(fc.Parameters[0]) == "DAY" ? "DATEDIFF(CAST(" + A(2) + " AS DATE), CAST(" + A(1) + " AS DATE))" : "TIMESTAMPDIFF(" + DatePart(fc.Parameters[0]) + ", " + A(1) + ", " + A(2) + ")",
                "datepart" => () => "EXTRACT(" + DatePart(fc.Parameters[0]) + " FROM " + A(1) + ")",
                "stuff" => () => Stuff(fc),
                "str" => () => "CAST(" + A(0) + " AS CHAR)",
                _ => null
            };
            if (r == null && fc.CallTarget != null) r = () => Q(fc.FunctionName.Value) + "(" + All() + ")";
            if (r == null && fc.CallTarget == null && fc.UniqueRowFilter == UniqueRowFilter.NotSpecified && fc.OverClause == null) return;
            if (r != null) Add(fc, r);
        }

        /// <summary>ISNULL(x, y) has the type of x: a date for '' (1900-01-01) or a number of days (0 = 1900-01-01), smallint/tinyint kept (MariaDB widens them to int).</summary>
        string IsNull(FunctionCall fc)
        {
            string t = fc.Parameters.Count == 2 ? ExprColumnType(fc.Parameters[0]) : null;
            string b = fc.Parameters.Count == 2 ? R(fc.Parameters[1]) : null;
            if (t != null && t.StartsWith("date") && fc.Parameters[1] is StringLiteral sl)
                b = "CAST('" + (sl.Value.Trim().Length == 0 ? "1900-01-01" : sl.Value.Replace("'", "''")) + "' AS " + (t == "date" ? "DATE" : "DATETIME(3)") + ")";
            else if (t != null && t.StartsWith("date") && fc.Parameters[1] is IntegerLiteral il)
                b = "CAST(DATE_ADD('1900-01-01', INTERVAL " + il.Value + " DAY) AS " + (t == "date" ? "DATE" : "DATETIME(3)") + ")";
            string r = b == null ? "IFNULL(" + string.Join(", ", fc.Parameters.Select(p => R(p))) + ")" : "IFNULL(" + R(fc.Parameters[0]) + ", " + b + ")";
            if (t != null && t.StartsWith("smallint")) return "belvatro_sys.to_smallint(" + r + ")";
            if (t != null && t.StartsWith("tinyint") && t.Contains("unsigned")) return "belvatro_sys.to_tinyint(" + r + ")";
            return r;
        }

        string ExprColumnType(ScalarExpression e) => e switch
        {
            ParenthesisExpression p => ExprColumnType(p.Expression),
            ColumnReferenceExpression cr => ColumnType(cr),
            FunctionCall f when f.Parameters.Count == 1 && Regex.IsMatch(f.FunctionName.Value, "^(max|min)$", RegexOptions.IgnoreCase) => ExprColumnType(f.Parameters[0]),
            _ => null
        };

        readonly List<string> pre = new();
        int snapshot; // 0 none, 1 object names, 2 object and column names
        void Snapshot(bool cols) => snapshot = Math.Max(snapshot, cols ? 2 : 1);

        string DatePart(ScalarExpression e)
        {
            string p = R(e).Trim().Trim('`').ToLowerInvariant();
            // dy, dayofyear, dw and weekday all map to DAY, so DATEPART gives the day of the month
            // where SQL Server gives the day of the year or of the week; ms maps to MICROSECOND,
            // so DATEADD, DATEDIFF and DATEPART work in microseconds where SQL Server uses
            // milliseconds.
            return p switch { "dd" or "d" or "day" or "dy" or "dayofyear" => "DAY", "mm" or "m" or "month" => "MONTH", "yy" or "yyyy" or "year" => "YEAR", "hh" or "hour" => "HOUR", "mi" or "n" or "minute" => "MINUTE", "ss" or "s" or "second" => "SECOND", "wk" or "ww" or "week" => "WEEK", "qq" or "q" or "quarter" => "QUARTER", "ms" or "millisecond" => "MICROSECOND", "dw" or "weekday" => "DAY", _ => p.ToUpperInvariant() };
        }

        string ObjectId(FunctionCall fc)
        {
            if (fc.Parameters[0] is StringLiteral sl && sl.Value.Contains('#'))
            {
                string t = PlainName(sl.Value);
                try { s.Rows("SELECT 1 FROM " + Q(t) + " LIMIT 0"); return "belvatro_sys.oid('tempdb', '" + t.Replace("'", "''") + "')"; }
                catch (MySqlConnector.MySqlException) { return "NULL"; }
            }
            if (InRoutine(fc) || !(fc.Parameters[0] is StringLiteral || fc.Parameters[0] is VariableReference)) return "belvatro_sys.object_id(DATABASE(), " + R(fc.Parameters[0]) + ")";
            // a constant argument is looked up once before the statement, not for every row
            string v = "@__oid" + pre.Count;
            pre.Add("SET " + v + " = belvatro_sys.object_id(DATABASE(), " + R(fc.Parameters[0]) + ")");
            return v;
        }

        /// <summary>STUFF((SELECT sep + x FROM ... ORDER BY ... FOR XML PATH('')), 1, n, '') → GROUP_CONCAT.</summary>
        string Stuff(FunctionCall fc)
        {
            if (fc.Parameters.Count == 4 && fc.Parameters[0] is ScalarSubquery sq && sq.QueryExpression is QuerySpecification qs && qs.ForClause != null
                && qs.SelectElements.Count == 1 && qs.SelectElements[0] is SelectScalarExpression se && se.Expression is BinaryExpression be && be.FirstExpression is StringLiteral sep)
            {
                var sb = new StringBuilder("(SELECT GROUP_CONCAT(");
                sb.Append(string.Join(", ", Flatten(be).Skip(1).Select(x => R(x))));
                if (qs.OrderByClause != null) sb.Append(" " + R(qs.OrderByClause));
                sb.Append(" SEPARATOR '" + sep.Value.Replace("'", "''") + "')");
                foreach (var part in new TSqlFragment[] { qs.FromClause, qs.WhereClause, qs.GroupByClause, qs.HavingClause }) if (part != null) sb.Append(" " + R(part));
                return sb.Append(")").ToString();
            }
            return "INSERT(" + string.Join(", ", fc.Parameters.Select(p => R(p))) + ")";
        }
    }
}
