// Stand-in for Microsoft SQL Server: one client connection (PRELOGIN, LOGIN7, batches, RPC, transactions) run on MariaDB.
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using MySqlConnector;
using System.Threading;

namespace SqlServerStandIn
{
    /// <summary>
    /// Serves one TDS client. Run reads each message and hands prelogin, login, SQL batches, RPC
    /// calls and transaction requests to their handlers, which collect reply tokens in a
    /// TokenWriter that is sent when the request ends. Batch and RPC text is turned by Translator
    /// into a list of Step objects, which Run executes on the session's single MariaDB connection,
    /// and SendResults sends the result sets as TDS tokens. The current database, SET flags, open
    /// transaction, IDENTITY_INSERT table and request parameters live in fields shared by all
    /// steps; ScopeStep and CaptureStep swap some of them out for a nested body and put them back
    /// afterwards. While a batch or RPC runs, a watcher thread cancels the running MariaDB command
    /// if the client sends an attention.
    /// </summary>
    abstract class Step { }
    class SqlStep : Step { public string Sql; public bool Dml; public InsertInfo Insert; }
    /// <summary>The target of an INSERT, checked when it runs: an identity column given a value needs SET IDENTITY_INSERT ON,
    /// and without a column list the identity column is left out (the text holds \u0001 where the list goes).</summary>
    class InsertInfo { public string Db, Table, Name; public List<string> Columns; }
    class IdentityInsertStep : Step { public string Db, Table, Name; public bool On; }
    class IfStep : Step { public string Cond; public List<Step> Then = new(), Else = new(); }
    class FlagStep : Step { public string Flag; public bool On; }
    class UseStep : Step { public string Db; }
    class TxStep : Step { public string Op; }
    class DynStep : Step { public Func<Session, List<Step>> Make; }
    class ErrorStep : Step { public int Number; public string Message; }
    class ReturnStep : Step { public string Value; }
    /// <summary>A procedure's body or dynamic SQL run in a scope of its own: Set gives its parameters (user variables, cast to
    /// their types), the caller's values of Vars are put back afterwards, the caller's request parameters are out of sight,
    /// Out copies OUTPUT parameters back (to the caller's variable, or OutValues for an RPC), RETURN ends it.</summary>
    class ScopeStep : Step
    {
        public List<Step> Body; public bool Proc;
        public List<string> Vars = new();
        public List<(string Name, string Cast, object Value)> Set = new();
        public List<(string Inner, string Outer, int Arg)> Out = new();
        public object[] OutValues;
    }
    /// <summary>INSERT INTO t [(cols)] EXEC ...: the rows of the result sets the body returns go into t.</summary>
    class CaptureStep : Step { public string Table; public List<string> Columns; public List<Step> Body; public InsertInfo Insert; }
    class ReturnSignal : Exception { }

    class SqlError : Exception { public int Number; public SqlError(int n, string m) : base(m) { Number = n; } }

    class Session
    {
        readonly TcpClient client;
        TdsStream tds;
        public MySqlConnection Conn;
        public string Database, LoginDatabase;
        public Dictionary<string, object> Params = new(StringComparer.OrdinalIgnoreCase);
        public Dictionary<string, string> ParamTypes = new(StringComparer.OrdinalIgnoreCase);
        readonly Dictionary<string, Dictionary<string, string>> columnCache = new(StringComparer.OrdinalIgnoreCase);
        readonly Dictionary<string, string> identityCache = new(StringComparer.OrdinalIgnoreCase);
        string identityInsert, identityInsertName; // the table SET IDENTITY_INSERT is ON for (one per session, as SQL Server has it)
        bool fmtOnly, browse, noCount, inTx;
        long txId;
        TokenWriter tw;
        int pendingResults;

        public Session(TcpClient c) { client = c; }
        static readonly bool Debug = Environment.GetEnvironmentVariable("BELVATRO_SQL_DEBUG") == "1";

        public void Run()
        {
            try
            {
                tds = new TdsStream(client.GetStream());
                while (true)
                {
                    var m = tds.Read();
                    tw = new TokenWriter();
                    switch (m.Type)
                    {
                        case 0x12: PreLogin(); continue;
                        case 0x10: if (!Login(m.Data)) return; break;
                        case 0x01: Reset(m); fmtOnly = browse = false; Watched(() => Batch(m.Data)); break;
                        case 0x03: Reset(m); fmtOnly = browse = false; Watched(() => Rpc(m.Data)); break;
                        case 0x0E: Reset(m); Transaction(m.Data); break;
                        case 0x06: tw.Done(TokenWriter.DoneAttn, 0); break;
                        default: tw.Error(50000, "Unsupported TDS message " + m.Type); tw.Done(TokenWriter.DoneError, 0); break;
                    }
                    tds.Send(4, tw.Take());
                }
            }
            catch (Exception e) when (e is System.IO.EndOfStreamException || e is System.IO.IOException || e is SocketException) { }
            catch (Exception e) { Console.Error.WriteLine(e); }
            finally
            {
                try { if (inTx) UndoTxTables(); } catch { }
                try { Conn?.Dispose(); } catch { }
                client.Dispose();
            }
        }

        volatile bool attention;
        volatile MySqlCommand current;

        /// <summary>Runs a request while watching the socket for an attention (cancel) from the client.</summary>
        void Watched(Action run)
        {
            attention = false;
            bool done = false;
            var sock = client.Client;
            var watcher = new System.Threading.Thread(() =>
            {
                try
                {
                    while (!Volatile.Read(ref done))
                    {
                        if (!sock.Poll(20000, SelectMode.SelectRead)) continue;
                        if (Volatile.Read(ref done)) break;
                        var m = tds.Read();
                        if (m.Type == 0x06) { attention = true; try { current?.Cancel(); } catch { } break; }
                    }
                }
                catch { try { current?.Cancel(); } catch { } } // the client went away: stop its query
            }) { IsBackground = true };
            watcher.Start();
            try { run(); }
            catch (MySqlException) when (attention) { }
            finally { Volatile.Write(ref done, true); watcher.Join(); }
            if (attention) { tw.Take(); tw.Done(TokenWriter.DoneAttn, 0); }
        }

        void PreLogin()
        {
            // VERSION, ENCRYPTION = NOT_SUP, INSTOPT, THREADID, MARS = off
            var opts = new (byte tok, byte[] data)[] { (0, new byte[] { 15, 0, 0x10, 0, 0, 0 }), (1, new byte[] { 2 }), (2, new byte[] { 0 }), (3, new byte[0]), (4, new byte[] { 0 }) };
            var b = new List<byte>();
            int off = opts.Length * 5 + 1;
            foreach (var o in opts) { b.Add(o.tok); b.Add((byte)(off >> 8)); b.Add((byte)off); b.Add((byte)(o.data.Length >> 8)); b.Add((byte)o.data.Length); off += o.data.Length; }
            b.Add(0xFF);
            foreach (var o in opts) b.AddRange(o.data);
            tds.Send(4, b.ToArray());
        }

        /// <summary>
        /// The user name and password are never checked: any login succeeds if MariaDB can USE its
        /// database, whereas SQL Server authenticates the login first.
        /// </summary>
        bool Login(byte[] d)
        {
            var r = new TdsReader(d);
            int packet = BitConverter.ToInt32(d, 8);
            string Field(int at) { int o = BitConverter.ToUInt16(d, at), n = BitConverter.ToUInt16(d, at + 2); return Encoding.Unicode.GetString(d, o, n * 2); }
            string db = Field(68);
            // An empty database always falls back to master here, whereas SQL Server uses the
            // login's default database.
            if (string.IsNullOrEmpty(db)) db = "master";
            Conn = new MySqlConnection(Program.MariaDb);
            Conn.Open();
            try { Exec("USE `" + db.Replace("`", "``") + "`"); }
            catch (MySqlException)
            {
                tw.Error(4060, "Cannot open database \"" + db + "\" requested by the login. The login failed.", 11);
                tw.Error(18456, "Login failed for user '" + Field(40) + "'.", 14);
                tw.Done(TokenWriter.DoneError, 0);
                tds.Send(4, tw.Take());
                return false;
            }
            Database = LoginDatabase = db;
            if (packet >= 512 && packet <= 32767) tds.PacketSize = packet;
            tw.EnvChange(1, db, "master");
            tw.EnvChangeBytes(7, TokenWriter.Collation, new byte[0]);
            tw.EnvChange(2, "us_english", "");
            tw.LoginAck();
            tw.EnvChange(4, tds.PacketSize.ToString(), "4096");
            tw.Done(0, 0);
            return true;
        }

        // Tables created inside the open transaction: MariaDB commits DDL at once, SQL Server drops them on rollback.
        readonly List<(string Db, string Table)> txTables = new();

        void UndoTxTables()
        {
            foreach (var (db, table) in txTables)
            {
                Exec("DROP TABLE IF EXISTS `" + db + "`.`" + table + "`");
                Exec("DELETE FROM belvatro_sys.cons WHERE db = '" + db.Replace("'", "''") + "' AND tbl = '" + table.ToLowerInvariant().Replace("'", "''") + "'");
            }
            txTables.Clear();
        }

        void Reset(TdsMessage m)
        {
            if ((m.Status & 0x08) == 0) return;
            if (inTx) { Exec("ROLLBACK"); UndoTxTables(); inTx = false; }
            fmtOnly = browse = noCount = false;
            identityInsert = identityInsertName = null;
            if (!string.Equals(Database, LoginDatabase, StringComparison.OrdinalIgnoreCase)) { Exec("USE `" + LoginDatabase + "`"); Database = LoginDatabase; }
            Conn.ResetConnectionAsync().GetAwaiter().GetResult();
        }

        public int Exec(string sql)
        {
            using var cmd = new MySqlCommand(sql, Conn) { CommandTimeout = 0 };
            return cmd.ExecuteNonQuery();
        }

        public object Scalar(string sql, params object[] args)
        {
            using var cmd = new MySqlCommand(sql, Conn) { CommandTimeout = 0 };
            for (int i = 0; i < args.Length; i++) cmd.Parameters.AddWithValue("@a" + i, args[i]);
            var v = cmd.ExecuteScalar();
            return v is DBNull ? null : v;
        }

        public List<object[]> Rows(string sql, params object[] args)
        {
            using var cmd = new MySqlCommand(sql, Conn) { CommandTimeout = 0 };
            for (int i = 0; i < args.Length; i++) cmd.Parameters.AddWithValue("@a" + i, args[i]);
            using var r = cmd.ExecuteReader();
            var l = new List<object[]>();
            while (r.Read()) { var a = new object[r.FieldCount]; r.GetValues(a); l.Add(a); }
            return l;
        }

        /// <summary>Column name → lower-case MariaDB data type of a table (also temporary tables), cached until the next DDL.</summary>
        public Dictionary<string, string> Columns(string table)
        {
            if (columnCache.TryGetValue(table, out var c)) return c;
            c = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            try
            {
                foreach (var row in Rows("SHOW COLUMNS FROM " + table))
                {
                    c[row[0].ToString()] = row[1] is byte[] b ? Encoding.UTF8.GetString(b) : row[1].ToString().ToLowerInvariant();
                    if (row[5]?.ToString().Contains("auto_increment") == true) identityCache[table] = row[0].ToString();
                }
            }
            catch (MySqlException) { }
            return columnCache[table] = c;
        }

        /// <summary>The identity (auto_increment) column of a table, or null.</summary>
        public string Identity(string table) { Columns(table); return identityCache.TryGetValue(table, out var c) ? c : null; }

        string IdentityKey(string db, string table) => (table.StartsWith("#") ? "#" : (db ?? Database).ToLowerInvariant()) + "." + table.ToLowerInvariant();

        void SetIdentityInsert(IdentityInsertStep ii)
        {
            if (Columns(ii.Name).Count == 0) throw new SqlError(1088, "Cannot find the object \"" + ii.Table + "\" because it does not exist or you do not have permissions.");
            if (Identity(ii.Name) == null) throw new SqlError(8106, "Table '" + ii.Table + "' does not have the identity property. Cannot perform SET operation.");
            string key = IdentityKey(ii.Db, ii.Table);
            if (ii.On && identityInsert != null && identityInsert != key)
                throw new SqlError(8107, "IDENTITY_INSERT is already ON for table '" + identityInsertName + "'. Cannot perform SET operation for table '" + ii.Table + "'.");
            if (ii.On) { identityInsert = key; identityInsertName = ii.Table; }
            else if (identityInsert == key) identityInsert = identityInsertName = null;
        }

        /// <summary>SQL Server's identity rules for an INSERT: 544 for a value given to the identity column while IDENTITY_INSERT
        /// is OFF, 8101 for no column list while it is ON; without a column list the identity column is left out.</summary>
        string CheckInsert(InsertInfo ins, string sql)
        {
            string id = Identity(ins.Name);
            bool on = id != null && identityInsert == IdentityKey(ins.Db, ins.Table);
            if (ins.Columns.Count == 0)
            {
                if (on) throw new SqlError(8101, "An explicit value for the identity column in table '" + ins.Table + "' can only be specified when a column list is used and IDENTITY_INSERT is ON.");
                return sql.Replace("\u0001", id == null ? "" : " (" + string.Join(", ", InsertColumns(ins.Name).Select(Translator.Q)) + ")");
            }
            if (id != null && !on && ins.Columns.Contains(id, StringComparer.OrdinalIgnoreCase))
                throw new SqlError(544, "Cannot insert explicit value for identity column in table '" + ins.Table + "' when IDENTITY_INSERT is set to OFF.");
            return sql;
        }

        // ---------------------------------------------------------------- requests

        void Batch(byte[] d)
        {
            var r = new TdsReader(d); r.SkipAllHeaders();
            string text = Encoding.Unicode.GetString(d, r.P, d.Length - r.P);
            Params.Clear(); ParamTypes.Clear();
            RunText(text, false);
            tw.Done(0, 0);
        }

        void RunText(string text, bool inProc) => RunSteps(() => new Translator(this).Translate(text), inProc, text);

        bool RunSteps(Func<List<Step>> make, bool inProc, string text)
        {
            pendingResults = 0;
            try
            {
                var steps = make();
                if (Debug) Console.Error.WriteLine("T-SQL: " + text + "\n  => " + string.Join("\n  => ", Flat(steps)));
                Run(steps, inProc);
                return true;
            }
            catch (MySqlException e) when (e.Number == 1406) { Fail(8152, "String or binary data would be truncated. (" + e.Message + ")", inProc); }
            catch (MySqlException e) when (e.Number == 1048 || e.Number == 1364)
            {
                string col = Regex.Match(e.Message, "'([^']*)'").Groups[1].Value;
                Fail(515, "Cannot insert the value NULL into column '" + col + "'; column does not allow nulls. The statement has been terminated.", inProc);
            }
            catch (MySqlException e) { Fail(e.Number == 1146 ? 208 : e.Number == 1062 ? 2627 : e.Number == 1136 ? 213 : 50000 + e.Number, e.Message, inProc); }
            catch (SqlError e) { Fail(e.Number, e.Message, inProc); }
            catch (Exception e) { Fail(50000, e.Message, inProc); Console.Error.WriteLine(e); }
            return false;
        }

        static IEnumerable<string> Flat(List<Step> steps) => steps.SelectMany(x => x switch
        {
            SqlStep q => new[] { q.Sql },
            IfStep i => new[] { "IF " + i.Cond }.Concat(Flat(i.Then)).Concat(new[] { "ELSE" }).Concat(Flat(i.Else)),
            _ => new[] { x.GetType().Name }
        });

        void Fail(int number, string msg, bool inProc)
        {
            if (Debug) Console.Error.WriteLine("ERROR " + number + ": " + msg);
            tw.Error(number, msg);
            tw.Done(TokenWriter.DoneError | TokenWriter.DoneMore, 0, inProc ? (byte)0xFF : (byte)0xFD);
        }

        void Rpc(byte[] d)
        {
            var r = new TdsReader(d); r.SkipAllHeaders();
            while (!r.Eof)
            {
                int nameLen = r.U16();
                string proc = null; int procId = 0;
                if (nameLen == 0xFFFF) procId = r.U16(); else proc = r.UStr(nameLen);
                r.U16();
                var ps = new List<(string name, bool output, object value, string type)>();
                while (!r.Eof && r.D[r.P] != 0x80 && r.D[r.P] != 0xFF && r.D[r.P] != 0xFE)
                {
                    string pn = r.BVarChar(); byte status = r.B();
                    var v = r.TypedValue(out var t);
                    ps.Add((pn, (status & 1) != 0, v, t));
                }
                Params.Clear(); ParamTypes.Clear();
                string pname = proc?.Trim().Trim('[', ']').Replace("dbo].[", "").Replace("dbo.", "").ToLowerInvariant();
                int ret = 0;
                // Procedure id 10 is the only procedure id served. Any other id gets error 50000,
                // whereas SQL Server runs its built-in procedures, such as sp_prepexec, by id.
                if (procId == 10 || pname == "sp_executesql")
                {
                    // The second parameter, the parameter definition string, is skipped and never
                    // read, so parameters keep the types the client sent. SQL Server types them by
                    // that definition.
                    foreach (var p in ps.Skip(2)) { Params[p.name] = p.value; ParamTypes[p.name] = p.type; }
                    RunText(ps.Count > 0 ? ps[0].value as string ?? "" : "", true);
                }
                else if (proc != null) ret = CallProcedure(proc, ps);
                else { tw.Error(50000, "RPC procedure id " + procId + " is not supported by the stand-in"); }
                tw.ReturnStatus(ret);
                bool more = !r.Eof && (r.D[r.P] == 0x80 || r.D[r.P] == 0xFF);
                if (more) r.P++;
                tw.Done(more ? TokenWriter.DoneMore : 0, 0, 0xFE);
            }
        }

        int CallProcedure(string proc, List<(string name, bool output, object value, string type)> ps)
        {
            string name = Translator.PlainName(proc);
            try
            {
                if (KeptProcedure(null, name) is string kept)
                {
                    ScopeStep sc = null;
                    if (!RunSteps(() => new List<Step> { (sc = Translator.ProcScope(this, kept, ps.Select(p => (p.name == "" ? null : p.name, p.value, p.output, (string)null)).ToList())) }, true, "EXEC " + name)) return 0;
                    OutputParams(ps, k => sc.Out.FindIndex(o => o.Arg == k) is int i && i >= 0 ? sc.OutValues[i] : null);
                    return Convert.ToInt32(Scalar("SELECT CAST(IFNULL(@__ret, 0) AS SIGNED)"));
                }
                var decl = Rows("SELECT PARAMETER_NAME, PARAMETER_MODE FROM information_schema.PARAMETERS WHERE SPECIFIC_SCHEMA = DATABASE() AND SPECIFIC_NAME = @a0 AND ROUTINE_TYPE = 'PROCEDURE' ORDER BY ORDINAL_POSITION", name);
                var args = new List<string>();
                var byName = ps.Select((p, k) => (p, k)).ToDictionary(x => x.p.name == "" ? "#" + x.k : x.p.name, x => x, StringComparer.OrdinalIgnoreCase);
                var setup = new StringBuilder();
                foreach (var dcl in decl)
                {
                    string pn = dcl[0].ToString();
                    var match = byName.TryGetValue(pn, out var m) ? m : (p: default, k: -1);
                    if (match.k < 0) { args.Add("NULL"); continue; }
                    string prm = "@in" + match.k; Params[prm] = match.p.value;
                    if (match.p.output) { string uv = "@out_" + match.k; setup.Append("SET " + uv + " = " + prm + ";"); args.Add(uv); }
                    else args.Add(prm);
                }
                using (var cmd = new MySqlCommand(setup + "CALL `" + name + "`(" + string.Join(", ", args) + ")", Conn) { CommandTimeout = 0 })
                {
                    foreach (var kv in Params) cmd.Parameters.AddWithValue(kv.Key, kv.Value ?? DBNull.Value);
                    using var rd = cmd.ExecuteReader();
                    SendResults(rd, true);
                }
                OutputParams(ps, k => Scalar("SELECT @out_" + k));
            }
            catch (MySqlException e) { Fail(e.Number == 1305 ? 2812 : 50000 + e.Number, e.Message, true); }
            // A procedure run through MariaDB's CALL always reports return status 0 here, whereas
            // SQL Server reports the procedure's RETURN value.
            return 0;
        }

        void OutputParams(List<(string name, bool output, object value, string type)> ps, Func<int, object> value)
        {
            int ord = 0;
            foreach (var (p, k) in ps.Select((p, k) => (p, k)))
            {
                if (!p.output) continue;
                var v = value(k);
                var col = ValueColumn(p.name, v ?? p.value, p.type);
                tw.B(0xAC); tw.U16(ord++); tw.BVarChar(p.name); tw.B(1);
                var meta = new TokenWriter(); meta.ColMetadata(new[] { col });
                var mb = meta.Take(); tw.Bytes(mb.Skip(3).Take(mb.Length - 3 - 1 - 2 * p.name.Length).ToArray());
                var row = new TokenWriter(); row.Row(new[] { col }, new[] { v });
                var rb = row.Take(); tw.Bytes(rb.Skip(1).ToArray());
            }
        }

        /// <summary>
        /// The type argument is ignored, and the column type follows the runtime value: a decimal
        /// comes back as decimal(38,10) and a string as nvarchar(4000). SQL Server answers with the
        /// parameter's declared type.
        /// </summary>
        static TdsColumn ValueColumn(string name, object v, string type)
        {
            var c = new TdsColumn { Name = name, Nullable = true };
            switch (v)
            {
                case int or short or byte: c.Kind = TdsKind.Int4; break;
                case long: c.Kind = TdsKind.Int8; break;
                case bool: c.Kind = TdsKind.Bit; break;
                case decimal: c.Kind = TdsKind.Dec; c.Precision = 38; c.Scale = 10; break;
                case double or float: c.Kind = TdsKind.Flt8; break;
                case DateTime: c.Kind = TdsKind.DateTime; break;
                case byte[]: c.Kind = TdsKind.VarBin; c.Size = -1; break;
                default: c.Kind = TdsKind.NVarChar; c.Size = 4000; break;
            }
            return c;
        }

        void Transaction(byte[] d)
        {
            var r = new TdsReader(d); r.SkipAllHeaders();
            int type = r.U16();
            try
            {
                switch (type)
                {
                    case 5:
                        int iso = r.B();
                        string level = iso switch { 1 => "READ UNCOMMITTED", 3 => "REPEATABLE READ", 4 => "SERIALIZABLE", _ => "READ COMMITTED" };
                        Exec("SET TRANSACTION ISOLATION LEVEL " + level);
                        RunTx("begin"); break;
                    case 7: RunTx("commit"); break;
                    case 8: RunTx("rollback"); break;
                    // A save-transaction request is acknowledged without creating any savepoint,
                    // unlike SQL Server.
                    case 9: break;
                    default: tw.Done(0, 0); return;
                }
                tw.Done(0, 0);
            }
            catch (MySqlException e) { tw.Error(50000 + e.Number, e.Message); tw.Done(TokenWriter.DoneError, 0); }
        }

        void RunTx(string op)
        {
            var id = BitConverter.GetBytes(txId);
            switch (op)
            {
                case "begin":
                    // A BEGIN inside an open transaction is ignored, and a single COMMIT or
                    // ROLLBACK ends the whole transaction. SQL Server instead nests, raising
                    // @@TRANCOUNT on each BEGIN and lowering it on each COMMIT.
                    if (inTx) break;
                    Exec("START TRANSACTION"); inTx = true; txId++;
                    tw.EnvChangeBytes(8, BitConverter.GetBytes(txId), new byte[0]); break;
                case "commit":
                    txTables.Clear();
                    // A COMMIT with no open transaction passes silently here, whereas SQL Server
                    // raises error 3902.
                    Exec("COMMIT"); if (inTx) tw.EnvChangeBytes(9, new byte[0], id); inTx = false; break;
                case "rollback":
                    // A ROLLBACK with no open transaction passes silently here, whereas SQL Server
                    // raises error 3903.
                    Exec("ROLLBACK"); UndoTxTables(); if (inTx) tw.EnvChangeBytes(10, new byte[0], id); inTx = false; break;
            }
        }

        // ---------------------------------------------------------------- execution

        public void Run(List<Step> steps, bool inProc)
        {
            foreach (var s in steps)
            {
                switch (s)
                {
                    case SqlStep q: RunSql(q, inProc); break;
                    case IfStep i:
                        object c;
                        using (var cmd = new MySqlCommand(i.Cond, Conn) { CommandTimeout = 0 })
                        {
                            foreach (var kv in Params) cmd.Parameters.AddWithValue(kv.Key, kv.Value ?? DBNull.Value);
                            c = cmd.ExecuteScalar();
                        }
                        Run(c != null && Convert.ToInt64(c) != 0 ? i.Then : i.Else, inProc);
                        break;
                    case FlagStep f:
                        if (f.Flag == "FMTONLY") fmtOnly = f.On; else if (f.Flag == "NO_BROWSETABLE") browse = f.On; else if (f.Flag == "NOCOUNT") noCount = f.On;
                        break;
                    case UseStep u:
                        Exec("USE `" + u.Db + "`");
                        tw.EnvChange(1, u.Db, Database); Database = u.Db; columnCache.Clear(); identityCache.Clear();
                        break;
                    case TxStep t: RunTx(t.Op); break;
                    case DynStep dy: Run(dy.Make(this), inProc); break;
                    case ErrorStep e: throw new SqlError(e.Number, e.Message);
                    case IdentityInsertStep ii: SetIdentityInsert(ii); break;
                    case ReturnStep rt: Eval(new[] { "@__ret := " + (rt.Value ?? "NULL") }); throw new ReturnSignal();
                    case ScopeStep sc: RunScope(sc); break;
                    case CaptureStep cs: RunCapture(cs, inProc); break;
                }
            }
        }

        /// <summary>Values of expressions, with the request's parameters.</summary>
        public object[] Eval(IList<string> exprs)
        {
            if (exprs.Count == 0) return new object[0];
            using var cmd = new MySqlCommand("SELECT " + string.Join(", ", exprs), Conn) { CommandTimeout = 0 };
            foreach (var kv in Params) cmd.Parameters.AddWithValue(kv.Key, kv.Value ?? DBNull.Value);
            using var r = cmd.ExecuteReader();
            r.Read();
            var a = new object[r.FieldCount]; r.GetValues(a);
            return a.Select(v => v is DBNull ? null : v).ToArray();
        }

        void SetVars(IEnumerable<(string Name, string Cast, object Value)> vars)
        {
            var l = vars.ToList();
            if (l.Count == 0) return;
            using var cmd = new MySqlCommand("SET " + string.Join(", ", l.Select((v, i) => v.Name + " = " + (v.Cast != null ? "CAST(@__v" + i + " AS " + v.Cast + ")" : "@__v" + i))), Conn) { CommandTimeout = 0 };
            for (int i = 0; i < l.Count; i++) cmd.Parameters.AddWithValue("@__v" + i, l[i].Value ?? DBNull.Value);
            cmd.ExecuteNonQuery();
        }

        /// <summary>The T-SQL text of a procedure the stand-in keeps and runs itself (belvatro_sys.procs), or null.</summary>
        public string KeptProcedure(string db, string name) => Scalar("SELECT definition FROM belvatro_sys.procs WHERE db = IFNULL(@a0, DATABASE()) AND name = @a1", db, name) as string;

        void RunScope(ScopeStep sc)
        {
            var names = sc.Vars.Concat(sc.Set.Select(v => v.Name)).Distinct(StringComparer.OrdinalIgnoreCase).ToList();
            var (ps, pts, nc) = (Params, ParamTypes, noCount);
            Params = new(StringComparer.OrdinalIgnoreCase); ParamTypes = new(StringComparer.OrdinalIgnoreCase);
            object[] saved = null;
            try
            {
                saved = Eval(names);
                SetVars(sc.Set);
                try { Run(sc.Body, true); if (sc.Proc) Exec("SET @__ret = NULL"); }
                catch (ReturnSignal) { }
                sc.OutValues = Eval(sc.Out.Select(o => o.Inner).ToList());
            }
            finally
            {
                Params = ps; ParamTypes = pts; noCount = nc;
                if (saved != null) SetVars(names.Select((n, i) => (n, (string)null, saved[i])));
            }
            SetVars(sc.Out.Select((o, i) => (o.Outer, (string)null, sc.OutValues[i])).Where(o => o.Outer != null));
        }

        List<object[]> capture;

        void RunCapture(CaptureStep cs, bool inProc)
        {
            if (cs.Insert != null) CheckInsert(cs.Insert, "");
            var (w, c) = (tw, capture);
            List<object[]> rows = new();
            tw = new TokenWriter(); capture = rows;
            try { Run(cs.Body, true); }
            finally { tw = w; capture = c; }
            var cols = cs.Columns.Count > 0 ? cs.Columns : InsertColumns(cs.Table);
            foreach (var row in rows)
            {
                if (row.Length != cols.Count) throw new SqlError(213, "Column name or number of supplied values does not match table definition.");
                using var cmd = new MySqlCommand("INSERT INTO " + cs.Table + " (" + string.Join(", ", cols.Select(Translator.Q)) + ") VALUES (" + string.Join(", ", cols.Select((x, i) => "@c" + i)) + ")", Conn) { CommandTimeout = 0 };
                for (int i = 0; i < row.Length; i++) cmd.Parameters.AddWithValue("@c" + i, row[i] ?? DBNull.Value);
                cmd.ExecuteNonQuery();
            }
            if (!noCount) tw.Done(TokenWriter.DoneMore | TokenWriter.DoneCount, rows.Count, inProc ? (byte)0xFF : (byte)0xFD, 0xC3);
        }

        /// <summary>The columns an INSERT without a column list fills: all but the identity (and computed) ones, as SQL Server takes them.</summary>
        public List<string> InsertColumns(string table) =>
            Rows("SHOW COLUMNS FROM " + table).Where(r => !Regex.IsMatch(r[5]?.ToString() ?? "", "auto_increment|VIRTUAL|STORED", RegexOptions.IgnoreCase)).Select(r => r[0].ToString()).ToList();

        void RunSql(SqlStep q, bool inProc)
        {
            if (fmtOnly && q.Dml) return;
            bool ddl = !q.Dml && !Translator.IsQuery(q.Sql);
            if (ddl) { columnCache.Clear(); identityCache.Clear(); }
            var created = inTx && ddl ? Regex.Match(q.Sql, @"^CREATE TABLE (?:`([^`]+)`\.)?`([^`]+)`") : Match.Empty;
            if (created.Success) txTables.Add((created.Groups[1].Success ? created.Groups[1].Value : Database, created.Groups[2].Value));
            using var cmd = new MySqlCommand(q.Insert != null ? CheckInsert(q.Insert, q.Sql) : q.Sql, Conn) { CommandTimeout = 0 };
            foreach (var kv in Params) cmd.Parameters.AddWithValue(kv.Key, kv.Value ?? DBNull.Value);
            current = cmd;
            if (attention) return;
            using var r = cmd.ExecuteReader();
            bool any = SendResults(r, inProc);
            if (!any && q.Dml && !noCount) tw.Done(TokenWriter.DoneMore | TokenWriter.DoneCount, Math.Max(0, r.RecordsAffected), inProc ? (byte)0xFF : (byte)0xFD, 0xC3);
            else if (!any && !noCount && q.Sql.StartsWith("CALL ", StringComparison.Ordinal))
            {
                r.Close();
                using var rows = new MySqlCommand("SELECT IFNULL(@__rows, 0)", Conn);
                tw.Done(TokenWriter.DoneMore | TokenWriter.DoneCount, Convert.ToInt64(rows.ExecuteScalar()), inProc ? (byte)0xFF : (byte)0xFD, 0xE0);
            }
        }

        bool SendResults(MySqlDataReader r, bool inProc)
        {
            bool any = false;
            do
            {
                if (r.FieldCount == 0) continue;
                any = true;
                if (capture != null) { while (r.Read()) { var a = new object[r.FieldCount]; r.GetValues(a); capture.Add(a.Select(v => v is DBNull ? null : v).ToArray()); } continue; }
                var cols = r.GetColumnSchema().Select(MapColumn).ToList();
                if (Debug) Console.Error.WriteLine(string.Join(" | ", r.GetColumnSchema().Zip(cols, (d, c) => d.ColumnName + ":" + ((MySqlDbColumn)d).ProviderType + "/" + d.ColumnSize + "/" + d.NumericPrecision + "," + d.NumericScale + " base=" + d.BaseTableName + " -> " + c.Kind + "(" + c.Size + ")")));
                tw.ColMetadata(cols);
                if (browse)
                {
                    var tables = cols.Where(c => !string.IsNullOrEmpty(c.BaseTable)).Select(c => c.BaseTable).Distinct().ToList();
                    tw.TabName(tables); tw.ColInfo(cols, tables);
                }
                long n = 0;
                if (!fmtOnly)
                {
                    var vals = new object[cols.Count];
                    while (r.Read())
                    {
                        for (int i = 0; i < vals.Length; i++)
                        {
                            try { vals[i] = r.GetValue(i); }
                            catch (Exception) { vals[i] = r.IsDBNull(i) ? null : r.GetString(i); }
                        }
                        tw.Row(cols, vals); n++;
                    }
                }
                tw.Done(TokenWriter.DoneMore | (noCount ? 0 : TokenWriter.DoneCount), n, inProc ? (byte)0xFF : (byte)0xFD);
            } while (r.NextResult());
            return any;
        }

        static TdsColumn MapColumn(DbColumn dc)
        {
            var mc = (MySqlDbColumn)dc;
            bool expr = string.IsNullOrEmpty(dc.BaseTableName);
            var c = new TdsColumn
            {
                Name = dc.ColumnName, Nullable = dc.AllowDBNull ?? true, Identity = dc.IsAutoIncrement == true, Key = dc.IsKey == true,
                BaseTable = dc.BaseTableName, BaseColumn = dc.BaseColumnName, Updatable = !expr, Size = dc.ColumnSize ?? 0,
            };
            switch (mc.ProviderType)
            {
                case MySqlDbType.Bool: c.Kind = TdsKind.Bit; break;
                case MySqlDbType.Byte: case MySqlDbType.UByte: c.Kind = TdsKind.Int1; break;
                case MySqlDbType.Int16: c.Kind = TdsKind.Int2; break;
                case MySqlDbType.UInt16: case MySqlDbType.Int24: case MySqlDbType.UInt24: case MySqlDbType.Int32: case MySqlDbType.Year: c.Kind = TdsKind.Int4; break;
                case MySqlDbType.UInt32: c.Kind = TdsKind.Int8; break;
                // an expression is int (COUNT, literals: MariaDB says BIGINT) unless it comes from a bigint column (display width 20)
                case MySqlDbType.Int64: case MySqlDbType.UInt64: c.Kind = expr && c.Size != 20 ? TdsKind.Int4 : TdsKind.Int8; break;
                case MySqlDbType.Bit: c.Kind = c.Size <= 1 ? TdsKind.Bit : TdsKind.Int8; break;
                case MySqlDbType.Decimal: case MySqlDbType.NewDecimal:
                    c.Precision = Math.Min(38, Math.Max(1, dc.NumericPrecision ?? 18)); c.Scale = Math.Min(c.Precision, dc.NumericScale ?? 0);
                    if (expr && c.Scale == 0 && c.Precision > 20) c.Kind = TdsKind.Int4; else c.Kind = TdsKind.Dec;
                    break;
                case MySqlDbType.Double: c.Kind = TdsKind.Flt8; break;
                case MySqlDbType.Float: c.Kind = TdsKind.Flt4; break;
                case MySqlDbType.DateTime: case MySqlDbType.Timestamp: case MySqlDbType.Newdate: c.Kind = TdsKind.DateTime; break;
                case MySqlDbType.Date: c.Kind = TdsKind.Date; break;
                case MySqlDbType.Guid: c.Kind = TdsKind.Guid; break;
                case MySqlDbType.Null: c.Kind = TdsKind.Int4; c.Nullable = true; break;
                case MySqlDbType.TinyBlob: case MySqlDbType.Blob: case MySqlDbType.MediumBlob: case MySqlDbType.LongBlob:
                case MySqlDbType.Binary: case MySqlDbType.VarBinary: case MySqlDbType.Geometry:
                    c.Kind = TdsKind.VarBin; if (mc.ProviderType != MySqlDbType.VarBinary && mc.ProviderType != MySqlDbType.Binary) c.Size = -1; break;
                case MySqlDbType.String: c.Kind = c.Size > 0 && c.Size <= 4000 ? TdsKind.NChar : TdsKind.NVarChar; break;
                case MySqlDbType.TinyText: case MySqlDbType.Text: case MySqlDbType.MediumText: case MySqlDbType.LongText: case MySqlDbType.JSON:
                    c.Kind = TdsKind.NVarChar; c.Size = -1; break;
                default: c.Kind = TdsKind.NVarChar; break;
            }
            return c;
        }
    }
}
