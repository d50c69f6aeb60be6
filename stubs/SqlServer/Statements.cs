// Stand-in for Microsoft SQL Server: statement-level translation (queries, DML, control flow, DDL, routines).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace SqlServerStandIn
{
    partial class Translator
    {
        static string Lit(string v) => v == null ? "NULL" : "'" + v.Replace("'", "''") + "'";
        static SqlStep Sql(string sql, bool dml = false) => new SqlStep { Sql = sql, Dml = dml };

        List<Step> Statement(TSqlStatement st)
        {
            int before = pre.Count, saved = snapshot; snapshot = 0;
            var l = StatementSteps(st);
            var first = pre.Skip(before).Select(p => (Step)Sql(p)).ToList();
            if (snapshot > 1) first.Insert(0, Sql("INSERT IGNORE INTO belvatro_sys.names SELECT CONNECTION_ID(), object_id, column_id, name FROM belvatro_sys.sys_columns"));
            if (snapshot > 0)
            {
                first.Insert(0, Sql("INSERT IGNORE INTO belvatro_sys.names SELECT CONNECTION_ID(), object_id, 0, name FROM belvatro_sys.sys_objects"));
                first.Insert(0, Sql("DELETE FROM belvatro_sys.names WHERE conn = CONNECTION_ID()"));
            }
            snapshot = saved;
            l.InsertRange(0, first);
            return l;
        }

        List<Step> StatementSteps(TSqlStatement st)
        {
            var l = new List<Step>();
            switch (st)
            {
                case SelectStatement sel when sel.Into != null:
                    {
                        var into = sel.Into;
                        int i = into.FirstTokenIndex - 1;
                        while (i > 0 && tokens[i].TokenType != TSqlTokenType.Into) i--;
                        var cut = new Edit { Start = tokens[i].Offset, End = into.StartOffset + into.FragmentLength, Text = () => "" };
                        edits.Add(cut);
                        bool temp = into.BaseIdentifier.Value.StartsWith("#");
                        l.Add(Sql("CREATE " + (temp ? "TEMPORARY " : "") + "TABLE " + Name(into) + " AS " + R(sel), true));
                        break;
                    }
                case SelectStatement sel: l.Add(Sql(R(sel))); break;
                // WITH cte AS (...) INSERT INTO t (...) SELECT ...  is  INSERT INTO t (...) WITH cte AS (...) SELECT ... in MariaDB
                case InsertStatement ins when ins.WithCtesAndXmlNamespaces != null && ins.InsertSpecification.InsertSource is SelectInsertSource sis:
                    ListMark(ins.InsertSpecification);
                    l.Add(Insert(ins.InsertSpecification, R(ins.InsertSpecification.StartOffset, sis.StartOffset) + R(ins.WithCtesAndXmlNamespaces) + "\n" + R(sis))); break;
                case InsertStatement ins when ins.InsertSpecification.InsertSource is ExecuteInsertSource es && ins.InsertSpecification.Target is NamedTableReference tt:
                    l.Add(new CaptureStep { Table = Name(tt.SchemaObject), Columns = ins.InsertSpecification.Columns.Select(c => c.MultiPartIdentifier.Identifiers.Last().Value).ToList(), Body = Execute(es.Execute), Insert = Target(ins.InsertSpecification) });
                    break;
                case InsertStatement ins: ListMark(ins.InsertSpecification); l.Add(Insert(ins.InsertSpecification, R(ins))); break;
                case UpdateStatement up: l.Add(Sql(Update(up.UpdateSpecification, up), true)); break;
                case DeleteStatement del: l.Add(Sql(Delete(del.DeleteSpecification, del), true)); break;
                case IfStatement ifs:
                    {
                        var ifTok = tokens[ifs.FirstTokenIndex];
                        var step = new IfStep { Cond = "SELECT CASE WHEN " + R(ifTok.Offset + ifTok.Text.Length, ifs.Predicate.StartOffset + ifs.Predicate.FragmentLength) + " THEN 1 ELSE 0 END" };
                        step.Then.AddRange(Statement(ifs.ThenStatement));
                        if (ifs.ElseStatement != null) step.Else.AddRange(Statement(ifs.ElseStatement));
                        l.Add(step);
                        break;
                    }
                case BeginEndBlockStatement be: foreach (var x in be.StatementList.Statements) l.AddRange(Statement(x)); break;
                case DeclareVariableStatement dv:
                    foreach (var d in dv.Declarations)
                    {
                        // Outside a routine the variable keeps no declared type here, so values
                        // assigned later are not converted to it. SQL Server converts every value
                        // assigned to a declared variable to that variable's type.
                        l.Add(Sql("SET " + d.VariableName.Value + " = " + (d.Value != null ? R(d.Value) : "NULL")));
                    }
                    break;
                case SetVariableStatement sv: l.Add(Sql("SET " + sv.Variable.Name + " = " + R(sv.Expression))); break;
                case PredicateSetStatement ps:
                    if (ps.Options.HasFlag(SetOptions.NoCount)) l.Add(new FlagStep { Flag = "NOCOUNT", On = ps.IsOn });
                    if (ps.Options.HasFlag(SetOptions.FmtOnly)) l.Add(new FlagStep { Flag = "FMTONLY", On = ps.IsOn });
                    break;
                case SetTransactionIsolationLevelStatement ti:
                    // SNAPSHOT and any other unlisted level fall back to READ COMMITTED here. SQL
                    // Server runs SNAPSHOT as a separate row-versioning isolation level.
                    l.Add(Sql("SET SESSION TRANSACTION ISOLATION LEVEL " + ti.Level switch { IsolationLevel.ReadUncommitted => "READ UNCOMMITTED", IsolationLevel.RepeatableRead => "REPEATABLE READ", IsolationLevel.Serializable => "SERIALIZABLE", _ => "READ COMMITTED" }));
                    break;
                case SetIdentityInsertStatement si:
                    l.Add(new IdentityInsertStep { Db = si.Table.DatabaseIdentifier?.Value, Table = si.Table.BaseIdentifier.Value, Name = Name(si.Table), On = si.IsOn }); break;
                // These statements give no step here, so SET ROWCOUNT limits nothing and PRINT
                // returns no message. SQL Server stops after the ROWCOUNT limit and sends PRINT
                // text to the client as an informational message.
                case SetCommandStatement: case SetRowCountStatement: case PrintStatement: case SetStatisticsStatement: case SetOnOffStatement: break;
                case UseStatement us: l.Add(new UseStep { Db = us.DatabaseName.Value }); break;
                case BeginTransactionStatement: l.Add(new TxStep { Op = "begin" }); break;
                case CommitTransactionStatement: l.Add(new TxStep { Op = "commit" }); break;
                case RollbackTransactionStatement: l.Add(new TxStep { Op = "rollback" }); break;
                // Only the database name is used, and file, collation and other CREATE DATABASE
                // options are dropped, while SQL Server applies them.
                case CreateDatabaseStatement cd: l.Add(Sql("CREATE DATABASE " + Q(cd.DatabaseName.Value))); break;
                case DropDatabaseStatement dd:
                    foreach (var d in dd.Databases) { l.Add(Sql("DROP DATABASE " + (dd.IsIfExists ? "IF EXISTS " : "") + Q(d.Value))); l.Add(Sql("DELETE FROM belvatro_sys.procs WHERE db = " + Lit(d.Value))); }
                    break;
                case ExecuteStatement ex: l.AddRange(Execute(ex.ExecuteSpecification)); break;
                case CreateTableStatement ct: l.AddRange(CreateTable(ct)); break;
                case TSqlStatement a when a.GetType().Name.StartsWith("AlterTable"): l.AddRange(AlterTable(src.Substring(a.StartOffset, a.FragmentLength))); break;
                case CreateIndexStatement ci:
                    // Only the key columns, UNIQUE and DESC carry over. INCLUDE columns, a
                    // filtering WHERE and CLUSTERED or NONCLUSTERED are dropped, though SQL Server
                    // honors all of them.
                    l.Add(Sql("CREATE " + (ci.Unique ? "UNIQUE " : "") + "INDEX " + Q(ci.Name.Value) + " ON " + Name(ci.OnName) + " (" + string.Join(", ", ci.Columns.Select(c => Q(c.Column.MultiPartIdentifier.Identifiers.Last().Value) + (c.SortOrder == SortOrder.Descending ? " DESC" : ""))) + ")"));
                    break;
                case DropIndexStatement di:
                    foreach (var c in di.DropIndexClauses)
                    {
                        if (c is DropIndexClause dc) l.Add(Sql("DROP INDEX " + (di.IsIfExists ? "IF EXISTS " : "") + Q(dc.Index.Value) + " ON " + Name(dc.Object)));
                        else if (c is BackwardsCompatibleDropIndexClause bc) l.Add(Sql("DROP INDEX " + Q(bc.Index.ChildIdentifier.Value) + " ON " + Q(bc.Index.BaseIdentifier.Value)));
                    }
                    break;
                case DropTableStatement dt:
                    foreach (var o in dt.Objects)
                    {
                        bool temp = o.BaseIdentifier.Value.StartsWith("#");
                        // A #temp table always gets IF EXISTS, so dropping a missing one succeeds
                        // here. SQL Server raises an error unless IF EXISTS was written.
                        l.Add(Sql("DROP " + (temp ? "TEMPORARY " : "") + "TABLE " + (dt.IsIfExists || temp ? "IF EXISTS " : "") + Name(o)));
                        if (!temp) l.Add(Sql("DELETE FROM belvatro_sys.cons WHERE db = DATABASE() AND tbl = " + Lit(o.BaseIdentifier.Value.ToLowerInvariant())));
                    }
                    break;
                case DropViewStatement dv2: foreach (var o in dv2.Objects) l.Add(Sql("DROP VIEW " + (dv2.IsIfExists ? "IF EXISTS " : "") + Name(o))); break;
                case DropProcedureStatement dp:
                    foreach (var o in dp.Objects)
                    {
                        string n = o.BaseIdentifier.Value, db = o.DatabaseIdentifier?.Value, drop = "DROP PROCEDURE " + (dp.IsIfExists ? "IF EXISTS " : "") + Name(o);
                        l.Add(new DynStep { Make = se => new List<Step> { Sql(se.KeptProcedure(db, n) != null ? "DELETE FROM belvatro_sys.procs WHERE db = IFNULL(" + Lit(db) + ", DATABASE()) AND name = " + Lit(n) : drop) } });
                    }
                    break;
                case DropFunctionStatement df: foreach (var o in df.Objects) l.Add(Sql("DROP FUNCTION " + (df.IsIfExists ? "IF EXISTS " : "") + Name(o))); break;
                case DropTriggerStatement dtr: foreach (var o in dtr.Objects) l.Add(Sql("DROP TRIGGER " + (dtr.IsIfExists ? "IF EXISTS " : "") + Name(o))); break;
                case DropTypeStatement dty:
                    {
                        string n = dty.Name.BaseIdentifier.Value;
                        l.Add(new DynStep { Make = se => se.Scalar("SELECT COUNT(*) FROM belvatro_sys.types WHERE db = DATABASE() AND name = @a0", n) is long c && c > 0 || dty.IsIfExists
                            ? new List<Step> { Sql("DELETE FROM belvatro_sys.types WHERE db = DATABASE() AND name = " + Lit(n)) }
                            : new List<Step> { new ErrorStep { Number = 218, Message = "Cannot find the type '" + n + "', because it does not exist or you do not have permission." } } });
                        break;
                    }
                case CreateTypeStatement cty:
                    l.Add(Sql("REPLACE INTO belvatro_sys.types (db, name, definition) VALUES (DATABASE(), " + Lit(cty.Name.BaseIdentifier.Value) + ", " + Lit(src.Substring(cty.StartOffset, cty.FragmentLength)) + ")"));
                    break;
                case ViewStatementBody vw:
                    l.Add(Sql("CREATE OR REPLACE VIEW " + Name(vw.SchemaObjectName) + (vw.Columns.Count > 0 ? " (" + string.Join(", ", vw.Columns.Select(c => Q(c.Value))) + ")" : "") + " AS " + R(vw.SelectStatement)));
                    break;
                case ProcedureStatementBody pr: l.AddRange(Procedure(pr)); break;
                case FunctionStatementBody fn: l.AddRange(Function(fn)); break;
                case TriggerStatementBody tr: l.AddRange(Trigger(tr)); break;
                // A RETURN outside a scoped batch gives no step, so the statements after it still
                // run. In SQL Server, RETURN exits the batch at once.
                case ReturnStatement rs: if (Scoped) l.Add(new ReturnStep { Value = rs.Expression != null ? R(rs.Expression) : null }); break;
                case TruncateTableStatement tt: l.Add(Sql("TRUNCATE TABLE " + Name(tt.TableName))); break;
                default: l.Add(Sql(R(st))); break;
            }
            return l;
        }

        InsertInfo Target(InsertSpecification spec) => spec.Target is NamedTableReference t && !Name(t.SchemaObject).StartsWith("belvatro_sys.")
            ? new InsertInfo { Db = t.SchemaObject.DatabaseIdentifier?.Value, Table = t.SchemaObject.BaseIdentifier.Value, Name = Name(t.SchemaObject), Columns = spec.Columns.Select(c => c.MultiPartIdentifier.Identifiers.Last().Value).ToList() }
            : null;

        /// <summary>INSERT INTO t VALUES/SELECT without a column list: \u0001 marks where the list of t's columns but the identity goes.</summary>
        void ListMark(InsertSpecification spec)
        {
            if (spec.Columns.Count == 0 && spec.Target is NamedTableReference t && (spec.InsertSource is SelectInsertSource || spec.InsertSource is ValuesInsertSource { IsDefaultValues: false }))
                edits.Add(new Edit { Start = t.StartOffset + t.FragmentLength, End = t.StartOffset + t.FragmentLength, Text = () => "\u0001" });
        }

        /// <summary>An INSERT's step: the identity rules are checked when it runs (Session.CheckInsert); in a routine the column list is put in now.</summary>
        SqlStep Insert(InsertSpecification spec, string sql)
        {
            var step = Sql(sql, true);
            step.Insert = Target(spec);
            if (step.Insert == null || routine)
            {
                string id = step.Insert != null ? s.Identity(step.Insert.Name) : null;
                step.Sql = sql.Replace("\u0001", id == null || step.Insert.Columns.Count > 0 ? "" : " (" + string.Join(", ", s.InsertColumns(step.Insert.Name).Select(Q)) + ")");
                step.Insert = null;
            }
            return step;
        }

        /// <summary>UPDATE t SET ... FROM t JOIN u ... WHERE → UPDATE t JOIN u ... SET ... WHERE (MariaDB's multi-table form).</summary>
        string Update(UpdateSpecification u, TSqlFragment whole)
        {
            if (u.FromClause == null) return R(whole);
            string target = u.Target is NamedTableReference nt ? nt.SchemaObject.BaseIdentifier.Value : null;
            string from = string.Join(", ", u.FromClause.TableReferences.Select(t => R(t)));
            bool inFrom = target != null && tableAliases.ContainsKey(target) && FromNames(u.FromClause).Contains(target, StringComparer.OrdinalIgnoreCase);
            // UPDATE t ... FROM t a JOIN ...: SQL Server updates the rows alias a stands for (the one aliased reference to t)
            var same = inFrom || target == null ? null : FromTables(u.FromClause).Where(t => t.Alias != null && t.SchemaObject.BaseIdentifier.Value.Equals(target, StringComparison.OrdinalIgnoreCase)).ToList();
            if (same?.Count == 1) { target = same[0].Alias.Value; inFrom = true; }
            var sets = u.SetClauses.Select(c => c is AssignmentSetClause a && a.Column != null && a.Column.MultiPartIdentifier.Count == 1 && target != null
                ? Q(target) + "." + Q(a.Column.MultiPartIdentifier.Identifiers[0].Value) + " = " + R(a.NewValue) : R(c));
            return "UPDATE " + (inFrom ? from : R(u.Target) + ", " + from) + " SET " + string.Join(", ", sets) + (u.WhereClause != null ? " " + R(u.WhereClause) : "");
        }

        static IEnumerable<string> FromNames(FromClause f) => FromTables(f).Select(n => n.Alias?.Value ?? n.SchemaObject.BaseIdentifier.Value);

        static List<NamedTableReference> FromTables(FromClause f)
        {
            var tables = new List<NamedTableReference>();
            void Walk(TableReference t)
            {
                if (t is NamedTableReference n) tables.Add(n);
                else if (t is JoinTableReference j) { Walk(j.FirstTableReference); Walk(j.SecondTableReference); }
                else if (t is JoinParenthesisTableReference jp) Walk(jp.Join);
            }
            foreach (var t in f.TableReferences) Walk(t);
            return tables;
        }

        string Delete(DeleteSpecification d, TSqlFragment whole)
        {
            if (d.FromClause == null) return R(whole);
            string target = d.Target is NamedTableReference nt ? nt.SchemaObject.BaseIdentifier.Value : R(d.Target);
            bool inFrom = FromNames(d.FromClause).Contains(target, StringComparer.OrdinalIgnoreCase);
            string from = string.Join(", ", d.FromClause.TableReferences.Select(t => R(t)));
            return "DELETE " + Q(target) + " FROM " + (inFrom ? from : R(d.Target) + ", " + from) + (d.WhereClause != null ? " " + R(d.WhereClause) : "");
        }

        List<Step> Execute(ExecuteSpecification spec)
        {
            var l = new List<Step>();
            if (spec.ExecutableEntity is ExecutableStringList sl)
            {
                l.Add(Dynamic(sl.Strings.Count == 1 ? R(sl.Strings[0]) : "CONCAT(" + string.Join(", ", sl.Strings.Select(x => R(x))) + ")", null, new List<ExecuteParameter>()));
                return l;
            }
            var pr = (ExecutableProcedureReference)spec.ExecutableEntity;
            string name = pr.ProcedureReference.ProcedureReference.Name.BaseIdentifier.Value;
            var ps = pr.Parameters;
            if (name.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase))
            {
                l.Add(Dynamic(R(ps[0].ParameterValue), ps.Count > 1 ? R(ps[1].ParameterValue) : null, ps.Skip(2).ToList()));
                return l;
            }
            if (name.Equals("sp_rename", StringComparison.OrdinalIgnoreCase))
            {
                string from = ((StringLiteral)ps[0].ParameterValue).Value, to = ((StringLiteral)ps[1].ParameterValue).Value;
                bool column = ps.Count > 2 && ps[2].ParameterValue is StringLiteral k && k.Value.Equals("COLUMN", StringComparison.OrdinalIgnoreCase);
                var parts = from.Split('.').Select(p => p.Trim('[', ']')).ToArray();
                // Any object type other than COLUMN is handled as a table rename, and database and
                // schema parts of the name are dropped. SQL Server's sp_rename also renames
                // indexes and other objects according to the given type.
                l.Add(Sql(column ? "ALTER TABLE " + Q(parts[^2]) + " RENAME COLUMN " + Q(parts[^1]) + " TO " + Q(to) : "RENAME TABLE " + Q(parts[^1]) + " TO " + Q(to)));
                return l;
            }
            var args = new List<string>();
            var setup = new List<string>();
            foreach (var p in ps)
            {
                if (p.IsOutput && p.ParameterValue is VariableReference v) { args.Add(v.Name); continue; }
                string uv = "@__arg" + args.Count;
                setup.Add(uv + " = " + R(p.ParameterValue)); args.Add(uv);
            }
            if (!routine) setup.Add("@__rows = 0");
            if (setup.Count > 0) l.Add(Sql("SET " + string.Join(", ", setup)));
            l.Add(Sql("CALL " + Name(pr.ProcedureReference.ProcedureReference.Name) + "(" + string.Join(", ", args) + ")"));
            if (spec.Variable != null) l.Add(Sql("SET " + spec.Variable.Name + " = IFNULL(@__ret, 0)"));
            if (routine) return l;
            // a procedure the stand-in keeps as T-SQL (it runs dynamic SQL) is run here, its arguments read when the statement runs
            var pn = pr.ProcedureReference.ProcedureReference.Name;
            string db = pn.DatabaseIdentifier?.Value, ret = spec.Variable?.Name;
            var exprs = ps.Select(p => R(p.ParameterValue)).ToList();
            var named = ps.Select(p => (Name: p.Variable?.Name, Output: p.IsOutput, Outer: p.IsOutput && p.ParameterValue is VariableReference v ? v.Name : null)).ToList();
            return new List<Step> { new DynStep { Make = se =>
            {
                if (se.KeptProcedure(db, name) is not string def) return l;
                var vals = se.Eval(exprs);
                var steps = new List<Step> { ProcScope(se, def, named.Select((a, i) => (a.Name, vals[i], a.Output, a.Outer)).ToList()) };
                if (ret != null) steps.Add(Sql("SET " + ret + " = IFNULL(@__ret, 0)"));
                return steps;
            } } };
        }

        /// <summary>EXEC (@sql), sp_executesql @sql [, N'@p type, ...', values]: the text (and the parameter declarations) are read
        /// when the statement runs, then translated and run in a scope of their own, the parameters as variables.</summary>
        DynStep Dynamic(string text, string decl, List<ExecuteParameter> args)
        {
            var exprs = new List<string> { text };
            if (decl != null) exprs.Add(decl);
            exprs.AddRange(args.Select(a => R(a.ParameterValue)));
            var named = args.Select(a => (Name: a.Variable?.Name, Output: a.IsOutput, Outer: a.IsOutput && a.ParameterValue is VariableReference v ? v.Name : null)).ToList();
            return new DynStep { Make = se =>
            {
                var vals = se.Eval(exprs);
                var sc = new ScopeStep();
                var t = new Translator(se) { Scoped = true };
                if (decl != null && Text(vals[1]) is string d && d.Trim().Length > 0)
                    Bind(sc, t, ParseProcedure("CREATE PROCEDURE p " + d + " AS RETURN").Parameters, null, named.Select((a, i) => (a.Name, vals[i + 2], a.Output, a.Outer)).ToList());
                else if (named.Count > 0) throw new SqlError(8144, "Procedure or function sp_executesql has too many arguments specified.");
                sc.Body = Text(vals[0]) is string sql ? t.Translate(sql) : new List<Step>();
                sc.Vars.AddRange(t.Declared.Keys);
                return new List<Step> { sc };
            } };
        }

        static string Text(object v) => v is byte[] b ? Encoding.UTF8.GetString(b) : v?.ToString();

        static ProcedureStatementBody ParseProcedure(string text)
        {
            var frag = new TSql160Parser(true).Parse(new System.IO.StringReader(text), out var errors);
            if (errors.Count > 0) throw new SqlError(102, "Incorrect syntax near '" + NearText(text, errors[0].Offset) + "': " + errors[0].Message);
            return ((TSqlScript)frag).Batches.SelectMany(b => b.Statements).OfType<ProcedureStatementBody>().First();
        }

        /// <summary>A kept procedure's run: its T-SQL (belvatro_sys.procs) translated as a batch, its parameters given by
        /// position or by name (OUTPUT ones copied back to the caller's variable Outer).</summary>
        public static ScopeStep ProcScope(Session se, string definition, List<(string Name, object Value, bool Output, string Outer)> args)
        {
            var pr = ParseProcedure(definition);
            var sc = new ScopeStep { Proc = true };
            var t = new Translator(se) { Scoped = true };
            Bind(sc, t, pr.Parameters, pr.ProcedureReference.Name.BaseIdentifier.Value, args);
            var st = pr.StatementList?.Statements;
            sc.Body = st == null || st.Count == 0 ? new List<Step>() : t.Translate(definition.Substring(st[0].StartOffset, st[^1].StartOffset + st[^1].FragmentLength - st[0].StartOffset));
            sc.Vars.AddRange(t.Declared.Keys);
            return sc;
        }

        /// <summary>Arguments to parameters as SQL Server matches them (positional first, then by name, defaults for the rest).</summary>
        static void Bind(ScopeStep sc, Translator t, IList<ProcedureParameter> pars, string proc, List<(string Name, object Value, bool Output, string Outer)> args)
        {
            static bool Same(string p, string a) => p.Equals("@" + a.TrimStart('@'), StringComparison.OrdinalIgnoreCase);
            string who = proc ?? "sp_executesql";
            if (args.Count(a => a.Name == null) > pars.Count) throw new SqlError(8144, "Procedure or function " + who + " has too many arguments specified.");
            foreach (var a in args.Where(a => a.Name != null && !pars.Any(p => Same(p.VariableName.Value, a.Name)))) throw new SqlError(8145, a.Name + " is not a parameter for procedure " + who + ".");
            for (int i = 0; i < pars.Count; i++)
            {
                var p = pars[i]; string n = p.VariableName.Value;
                int k = args.FindIndex(a => a.Name != null && Same(n, a.Name));
                if (k < 0 && i < args.Count && args[i].Name == null) k = i;
                if (k < 0 && p.Value == null)
                    throw proc == null ? new SqlError(8178, "The parameterized query expects the parameter '" + n + "', which was not supplied.")
                        : new SqlError(201, "Procedure or function '" + proc + "' expects parameter '" + n + "', which was not supplied.");
                sc.Set.Add((n, CastType(p.DataType), k >= 0 ? args[k].Value : Constant(p.Value)));
                t.Declared[n] = TypeWord(p.DataType);
                if (k >= 0 && args[k].Output && p.Modifier == ParameterModifier.Output) sc.Out.Add((n, args[k].Outer, k));
            }
        }

        static object Constant(ScalarExpression e) => e switch
        {
            StringLiteral s => s.Value,
            IntegerLiteral i => long.Parse(i.Value),
            NumericLiteral n => decimal.Parse(n.Value, System.Globalization.CultureInfo.InvariantCulture),
            UnaryExpression { UnaryExpressionType: UnaryExpressionType.Negative } u => Constant(u.Expression) switch { long v => -v, decimal v => -v, var v => v },
            _ => null
        };

        // ------------------------------------------------------------ tables

        string ColumnSql(ColumnDefinition c, List<Step> after, string table, ref bool identity)
        {
            var sb = new StringBuilder(Q(c.ColumnIdentifier.Value) + " ");
            // Every computed column is typed VARCHAR(255) here. SQL Server derives a computed
            // column's type from its expression.
            if (c.ComputedColumnExpression != null) return sb.Append("VARCHAR(255) AS (" + R(c.ComputedColumnExpression) + ") VIRTUAL").ToString();
            sb.Append(ColumnTypeSql(c.DataType));
            bool? nullable = null;
            foreach (var k in c.Constraints) if (k is NullableConstraintDefinition nc) nullable = nc.Nullable;
            if (c.IdentityOptions != null) { nullable = false; identity = true; }
            sb.Append(nullable == false ? " NOT NULL" : " NULL");
            if (c.IdentityOptions != null) sb.Append(" AUTO_INCREMENT");
            var def = c.DefaultConstraint ?? c.Constraints.OfType<DefaultConstraintDefinition>().FirstOrDefault();
            if (def != null)
            {
                sb.Append(" DEFAULT (" + R(def.Expression) + ")");
                // An unnamed default gets DF__table__column with nothing appended. SQL Server adds
                // a generated suffix to system-named default constraints.
                string dn = def.ConstraintIdentifier?.Value ?? "DF__" + table + "__" + c.ColumnIdentifier.Value;
                after.Add(Sql("REPLACE INTO belvatro_sys.cons (db, tbl, name, type, col, definition) VALUES (DATABASE(), " + Lit(table.ToLowerInvariant()) + ", " + Lit(dn) + ", 'D', " + Lit(c.ColumnIdentifier.Value) + ", " + Lit(Definition(def.Expression)) + ")"));
            }
            return sb.ToString();
        }

        string Definition(ScalarExpression e) { string t = src.Substring(e.StartOffset, e.FragmentLength); return t.StartsWith("(") ? t : "(" + t + ")"; }

        static string Cols(IEnumerable<ColumnWithSortOrder> cols) => string.Join(", ", cols.Select(c => Q(c.Column.MultiPartIdentifier.Identifiers.Last().Value)));

        List<Step> CreateTable(CreateTableStatement ct)
        {
            var after = new List<Step>();
            string table = ct.SchemaObjectName.BaseIdentifier.Value;
            bool temp = table.StartsWith("#");
            var parts = new List<string>();
            bool identity = false;
            string idCol = null;
            foreach (var c in ct.Definition.ColumnDefinitions)
            {
                bool id = false;
                parts.Add(ColumnSql(c, after, table, ref id));
                if (id) { identity = true; idCol = c.ColumnIdentifier.Value; }
                foreach (var u in c.Constraints.OfType<UniqueConstraintDefinition>())
                {
                    parts.Add((u.IsPrimaryKey ? "PRIMARY KEY" : "UNIQUE") + " (" + Q(c.ColumnIdentifier.Value) + ")");
                    if (u.IsPrimaryKey) after.Add(PkName(table, u.ConstraintIdentifier?.Value));
                }
            }
            string pkFirst = null;
            foreach (var k in ct.Definition.TableConstraints)
            {
                switch (k)
                {
                    case UniqueConstraintDefinition u when u.IsPrimaryKey:
                        parts.Add("PRIMARY KEY (" + Cols(u.Columns) + ")"); pkFirst = u.Columns[0].Column.MultiPartIdentifier.Identifiers.Last().Value;
                        after.Add(PkName(table, u.ConstraintIdentifier?.Value));
                        break;
                    case UniqueConstraintDefinition u:
                        parts.Add((u.ConstraintIdentifier != null ? "CONSTRAINT " + Q(u.ConstraintIdentifier.Value) + " " : "") + "UNIQUE (" + Cols(u.Columns) + ")"); break;
                    case ForeignKeyConstraintDefinition f:
                        parts.Add((f.ConstraintIdentifier != null ? "CONSTRAINT " + Q(f.ConstraintIdentifier.Value) + " " : "") + "FOREIGN KEY (" + string.Join(", ", f.Columns.Select(x => Q(x.Value))) + ") REFERENCES " + Name(f.ReferenceTableName) + " (" + string.Join(", ", f.ReferencedTableColumns.Select(x => Q(x.Value))) + ")"); break;
                    case CheckConstraintDefinition ch:
                        parts.Add((ch.ConstraintIdentifier != null ? "CONSTRAINT " + Q(ch.ConstraintIdentifier.Value) + " " : "") + "CHECK (" + R(ch.CheckCondition) + ")"); break;
                }
            }
            if (identity && !string.Equals(pkFirst, idCol, StringComparison.OrdinalIgnoreCase) && !ct.Definition.ColumnDefinitions.Any(c => c.ColumnIdentifier.Value == idCol && c.Constraints.OfType<UniqueConstraintDefinition>().Any()))
                parts.Add("KEY `bel_ai` (" + Q(idCol) + ")");
            var l = new List<Step> { Sql("CREATE " + (temp ? "TEMPORARY " : "") + "TABLE " + Name(ct.SchemaObjectName) + " (" + string.Join(", ", parts) + ")") };
            if (!temp) l.Insert(0, Sql("DELETE FROM belvatro_sys.cons WHERE db = DATABASE() AND tbl = " + Lit(table.ToLowerInvariant())));
            if (!temp) l.AddRange(after);
            return l;
        }

        static SqlStep PkName(string table, string name) =>
            Sql("REPLACE INTO belvatro_sys.cons (db, tbl, name, type) VALUES (DATABASE(), " + Lit(table.ToLowerInvariant()) + ", " + Lit(name ?? "PK_" + table) + ", 'PK')");

        // ------------------------------------------------------------ routines

        string Body(IEnumerable<TSqlStatement> statements, bool function, List<string> declares)
        {
            var sb = new StringBuilder();
            foreach (var st in statements) sb.Append(RoutineStatement(st, function, declares));
            return sb.ToString();
        }

        string RoutineStatement(TSqlStatement st, bool function, List<string> declares)
        {
            switch (st)
            {
                case DeclareVariableStatement dv:
                    var sb = new StringBuilder();
                    foreach (var d in dv.Declarations)
                    {
                        declares.Add("DECLARE " + Q(d.VariableName.Value) + " " + ColumnTypeSql(d.DataType) + ";");
                        if (d.Value != null) sb.Append("SET " + Q(d.VariableName.Value) + " = " + R(d.Value) + ";\n");
                    }
                    return sb.ToString();
                case SetVariableStatement sv: return "SET " + Q(sv.Variable.Name) + " = " + R(sv.Expression) + ";\n";
                case IfStatement ifs:
                    return "IF " + R(tokens[ifs.FirstTokenIndex].Offset + 2, ifs.Predicate.StartOffset + ifs.Predicate.FragmentLength) + " THEN\n" + RoutineStatement(ifs.ThenStatement, function, declares)
                        + (ifs.ElseStatement != null ? "ELSE\n" + RoutineStatement(ifs.ElseStatement, function, declares) : "") + "END IF;\n";
                case WhileStatement ws: return "WHILE " + R(ws.Predicate) + " DO\n" + RoutineStatement(ws.Statement, function, declares) + "END WHILE;\n";
                case BeginEndBlockStatement be: return Body(be.StatementList.Statements, function, declares);
                case ReturnStatement rs: return function ? "RETURN " + R(rs.Expression) + ";\n" : (rs.Expression != null ? "SET @__ret = " + R(rs.Expression) + ";\n" : "") + "LEAVE proc_body;\n";
                case SelectStatement sel when sel.Into == null && sel.QueryExpression is QuerySpecification qs && qs.SelectElements.All(e => e is SelectSetVariable):
                    {
                        var vars = qs.SelectElements.Cast<SelectSetVariable>().ToList();
                        string rest = qs.FromClause != null ? R(qs.FromClause.StartOffset, qs.StartOffset + qs.FragmentLength) : "";
                        // With a FROM clause only one row is read, through LIMIT 1. SQL Server
                        // assigns from every returned row in turn, so the variables end with the
                        // last row's values.
                        return "SELECT " + string.Join(", ", vars.Select(v => R(v.Expression))) + " INTO " + string.Join(", ", vars.Select(v => Q(v.Variable.Name))) + " " + rest + (qs.FromClause != null ? " LIMIT 1" : "") + ";\n";
                    }
                // Inside routines, PRINT output and SET options such as NOCOUNT are dropped, while
                // SQL Server applies them within the procedure.
                case PredicateSetStatement: case SetCommandStatement: case PrintStatement: return "";
                default:
                    var steps = Statement(st);
                    // rows a procedure's statements touch add up, as SQL Server counts them for EXEC (@__rows)
                    return string.Concat(steps.OfType<SqlStep>().Select(x => x.Sql + ";\n" + (x.Dml && !function ? "SET @__rows = IFNULL(@__rows, 0) + ROW_COUNT();\n" : "")));
            }
        }

        string Params(IList<ProcedureParameter> ps, bool proc, StringBuilder defaults)
        {
            return string.Join(", ", ps.Select(p =>
            {
                if (p.Value != null) defaults.Append("SET " + Q(p.VariableName.Value) + " = IFNULL(" + Q(p.VariableName.Value) + ", " + R(p.Value) + ");\n");
                return (proc ? (p.Modifier == ParameterModifier.Output ? "INOUT " : "IN ") : "") + Q(p.VariableName.Value) + " " + ColumnTypeSql(p.DataType);
            }));
        }

        /// <summary>A procedure that runs dynamic SQL (or INSERT ... EXEC, or EXECs a procedure kept so) can't be a MariaDB routine:
        /// its T-SQL is kept in belvatro_sys.procs and the stand-in runs it as a batch when it is EXECuted.</summary>
        bool Kept(ProcedureStatementBody pr)
        {
            var v = new ExecCollector();
            pr.StatementList?.Accept(v);
            return v.Insert || v.Found.Any(e => e.ExecutableEntity is ExecutableStringList || e.ExecutableEntity is ExecutableProcedureReference r && r.ProcedureReference?.ProcedureReference?.Name is SchemaObjectName n
                && (n.BaseIdentifier.Value.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase) || s.KeptProcedure(n.DatabaseIdentifier?.Value, n.BaseIdentifier.Value) != null));
        }

        class ExecCollector : TSqlFragmentVisitor
        {
            public readonly List<ExecuteSpecification> Found = new();
            public bool Insert;
            public override void Visit(ExecuteSpecification node) => Found.Add(node);
            public override void Visit(ExecuteInsertSource node) => Insert = true;
        }

        List<Step> Procedure(ProcedureStatementBody pr)
        {
            string name = Name(pr.ProcedureReference.Name), bare = Lit(pr.ProcedureReference.Name.BaseIdentifier.Value);
            if (Kept(pr))
                return new List<Step> { Sql("DROP PROCEDURE IF EXISTS " + name), Sql("REPLACE INTO belvatro_sys.procs (db, name, definition) VALUES (DATABASE(), " + bare + ", " + Lit(src.Substring(pr.StartOffset, pr.FragmentLength)) + ")") };
            routine = true;
            var defaults = new StringBuilder();
            var declares = new List<string>();
            string ps = Params(pr.Parameters, true, defaults);
            string body = Body(pr.StatementList.Statements, false, declares);
            routine = false;
            return new List<Step> { Sql("DELETE FROM belvatro_sys.procs WHERE db = DATABASE() AND name = " + bare), Sql("DROP PROCEDURE IF EXISTS " + name), Sql("CREATE PROCEDURE " + name + "(" + ps + ")\nproc_body: BEGIN\n" + string.Join("\n", declares) + "\nSET @__ret = NULL;\n" + defaults + body + "END") };
        }

        List<Step> Function(FunctionStatementBody fn)
        {
            // Table-valued functions, inline or multi-statement, raise error 50000 here, though
            // SQL Server supports them.
            if (fn.ReturnType is not ScalarFunctionReturnType rt) throw new SqlError(50000, "Only scalar functions are supported by the stand-in");
            routine = true;
            string name = Name(fn.Name);
            var defaults = new StringBuilder();
            var declares = new List<string>();
            string ps = Params(fn.Parameters, false, defaults);
            string body = Body(fn.StatementList.Statements, true, declares);
            routine = false;
            return new List<Step> { Sql("DROP FUNCTION IF EXISTS " + name), Sql("CREATE FUNCTION " + name + "(" + ps + ") RETURNS " + ColumnTypeSql(rt.DataType) + " NOT DETERMINISTIC READS SQL DATA\nBEGIN\n" + string.Join("\n", declares) + "\n" + defaults + body + "END") };
        }

        /// <summary>AFTER INSERT/UPDATE triggers: a MariaDB row trigger where `inserted`/`deleted` as a table source is a one-row
        /// derived table of NEW/OLD and inserted.col is NEW.col. An UPDATE of the trigger's own table joined to `inserted`
        /// becomes IF where THEN SET NEW.col = ... in a BEFORE trigger (MariaDB lets no trigger update its own table).</summary>
        List<Step> Trigger(TriggerStatementBody tr)
        {
            // The result is a row-level trigger that fires once per row with one-row inserted and
            // deleted. A SQL Server trigger fires once per statement and sees every affected row
            // in those tables.
            routine = true;
            string name = Name(tr.Name), table = Name(tr.TriggerObject.Name), tname = tr.TriggerObject.Name.BaseIdentifier.Value;
            var l = new List<Step> { Sql("DROP TRIGGER IF EXISTS " + name) };
            var cols = new List<string>();
            string identity = null;
            try { foreach (var r in s.Rows("SHOW COLUMNS FROM " + table)) { cols.Add(r[0].ToString()); if (r[5].ToString().Contains("auto_increment")) identity = r[0].ToString(); } }
            catch (MySqlConnector.MySqlException) { }
            var flat = new List<TSqlStatement>();
            void Flatten(TSqlStatement x) { if (x is BeginEndBlockStatement be) foreach (var y in be.StatementList.Statements) Flatten(y); else flat.Add(x); }
            foreach (var x in tr.StatementList.Statements) Flatten(x);
            static bool Pseudo(NamedTableReference t) => t.SchemaObject.SchemaIdentifier == null && t.SchemaObject.BaseIdentifier.Value is var b && (b.Equals("inserted", StringComparison.OrdinalIgnoreCase) || b.Equals("deleted", StringComparison.OrdinalIgnoreCase));
            foreach (var t in Tables(tr).Where(Pseudo))
            {
                string row = t.SchemaObject.BaseIdentifier.Value.Equals("inserted", StringComparison.OrdinalIgnoreCase) ? "NEW." : "OLD.";
                edits.RemoveAll(e => e.Start == t.StartOffset && e.End == t.StartOffset + t.FragmentLength);
                Add(t, () => "(SELECT " + string.Join(", ", cols.Select(c => row + Q(c) + " AS " + Q(c))) + ") AS " + Q(t.Alias?.Value ?? t.SchemaObject.BaseIdentifier.Value));
            }
            bool before = false;
            var declares = new List<string>();
            var body = new StringBuilder();
            foreach (var st in flat)
            {
                var from = st is UpdateStatement u0 && u0.UpdateSpecification.FromClause != null ? Tables(u0.UpdateSpecification.FromClause).ToList() : null;
                if (from != null && from.Any(t => Pseudo(t) && t.SchemaObject.BaseIdentifier.Value.Equals("inserted", StringComparison.OrdinalIgnoreCase))
                    && st is UpdateStatement up && up.UpdateSpecification.Target is NamedTableReference target)
                {
                    string tn = target.SchemaObject.BaseIdentifier.Value;
                    string real = tableAliases.TryGetValue(tn, out var rn) ? rn : Q(tn);
                    if (real.Trim('`').Equals(tname, StringComparison.OrdinalIgnoreCase) || tn.Equals(tname, StringComparison.OrdinalIgnoreCase))
                    {
                        before = true;
                        var names = new[] { "inserted", tn, tname }.Concat(from.Where(t => t.Alias != null && (Pseudo(t) || t.SchemaObject.BaseIdentifier.Value.Equals(tname, StringComparison.OrdinalIgnoreCase))).Select(t => t.Alias.Value));
                        string ToNew(TSqlFragment f) => Regex.Replace(R(f), @"`?\b(" + string.Join("|", names.Distinct().Select(Regex.Escape)) + @")\b`?\s*\.", "NEW.", RegexOptions.IgnoreCase);
                        var where = up.UpdateSpecification.WhereClause?.SearchCondition;
                        if (where != null) body.Append("IF " + ToNew(where) + " THEN\n");
                        foreach (var c in up.UpdateSpecification.SetClauses.OfType<AssignmentSetClause>())
                        {
                            if (c.Column == null) { body.Append("SET " + R(c.Variable) + " = " + ToNew(c.NewValue) + ";\n"); continue; }
                            string col = "NEW." + Q(c.Column.MultiPartIdentifier.Identifiers.Last().Value);
                            body.Append("SET " + col + " = " + ToNew(c.NewValue) + ";\n");
                            if (c.Variable != null) body.Append("SET " + R(c.Variable) + " = " + col + ";\n"); // SET @v = col = expr
                        }
                        if (where != null) body.Append("END IF;\n");
                        continue;
                    }
                }
                body.Append(RoutineStatement(st, false, declares));
            }
            string text = Regex.Replace(body.ToString().Replace("LEAVE proc_body;", "LEAVE trg_body;"), @"`?\b(inserted|deleted)\b`?\s*\.", m => m.Groups[1].Value.Equals("inserted", StringComparison.OrdinalIgnoreCase) ? "NEW." : "OLD.", RegexOptions.IgnoreCase);
            // before the row is written its identity is still 0: read the value the table is about to give it
            if (before && identity != null)
                text = Regex.Replace(text, @"(?<!SET )\bNEW\.`" + Regex.Escape(identity) + "`", m => "IF(IFNULL(" + m.Value + ", 0) = 0, (SELECT AUTO_INCREMENT FROM information_schema.TABLES WHERE TABLE_SCHEMA = DATABASE() AND TABLE_NAME = " + Lit(tname.ToLowerInvariant()) + "), " + m.Value + ")", RegexOptions.IgnoreCase);
            int n = 0;
            foreach (var a in tr.TriggerActions)
            {
                string ev = a.TriggerActionType.ToString().ToUpperInvariant();
                // The trigger's FOR, AFTER or INSTEAD OF kind is not read, so an INSTEAD OF
                // trigger becomes an AFTER or BEFORE trigger and the original statement still
                // runs. SQL Server runs an INSTEAD OF trigger in place of the statement.
                l.Add(Sql("CREATE TRIGGER " + (n++ == 0 ? name : Q(tr.Name.BaseIdentifier.Value + "_" + ev.ToLowerInvariant())) + (before ? " BEFORE " : " AFTER ") + ev + " ON " + table + " FOR EACH ROW\ntrg_body: BEGIN\n" + string.Join("\n", declares) + "\n" + text + "END"));
            }
            routine = false;
            return l;
        }

        static IEnumerable<NamedTableReference> Tables(TSqlFragment f)
        {
            var v = new TableCollector();
            f.Accept(v);
            return v.Found;
        }

        class TableCollector : TSqlFragmentVisitor
        {
            public readonly List<NamedTableReference> Found = new();
            public override void Visit(NamedTableReference node) => Found.Add(node);
        }
    }
}
