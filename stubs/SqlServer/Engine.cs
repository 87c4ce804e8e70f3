// One client session: its SQLite connection, transaction, variables, and the execution of parsed T-SQL.
using System.Globalization;
using Microsoft.Data.Sqlite;
using SQLitePCL;

namespace SqlServerStandIn;

sealed class Var { public object V; public SqlT T; public Var(object v, SqlT t) { V = v; T = t; } }
sealed class Col { public string Name; public SqlT T; }
sealed class ResultSet { public List<Col> Cols = new(); public List<object[]> Rows = new(); public long Changes; }

sealed class Ctx
{
    public Dictionary<string, Var> Vars = new(StringComparer.OrdinalIgnoreCase);
    public bool InProc;
    public TokenWriter W;
}

sealed class Session : IDisposable
{
    readonly string dataDir, loginDb;
    public string Db;
    SqliteConnection conn;
    sqlite3 H => conn.Handle;
    public bool NoCount;
    public long TranId;
    static long tranCounter;

    public Session(string dataDir, string db) { this.dataDir = dataDir; loginDb = db; Open(db); }

    void Open(string db)
    {
        conn?.Dispose();
        var path = Path.Combine(dataDir, db.ToLowerInvariant() + ".db");
        conn = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = path, Pooling = false }.ToString());
        conn.Open();
        Db = db;
        Functions.Register(conn);
        Raw("PRAGMA busy_timeout = 30000");
        if (Raw("PRAGMA journal_mode") is not "wal") Raw("PRAGMA journal_mode = WAL");
        Raw("CREATE TABLE IF NOT EXISTS __procs (name TEXT PRIMARY KEY COLLATE NOCASE, src TEXT NOT NULL)");
        Raw("CREATE TABLE IF NOT EXISTS __identity (tbl TEXT COLLATE NOCASE, col TEXT COLLATE NOCASE, type TEXT, PRIMARY KEY (tbl, col))");
    }

    public void Dispose() { try { if (TranId != 0) Raw("ROLLBACK"); } catch { } conn?.Dispose(); }

    // The reset-connection flag of a pooled connection: roll back, drop temp tables (a new SQLite connection), default options.
    public void Reset()
    {
        if (TranId != 0 && raw.sqlite3_get_autocommit(H) == 0) Raw("ROLLBACK");
        TranId = 0; NoCount = false;
        Open(loginDb);
    }

    // Runs a batch; writes results, and an ERROR token when it fails. Returns the error message or null.
    public string RunBatch(string sql, Ctx c)
    {
        try
        {
            // Here a failing statement ends the whole batch, while SQL Server goes on to the next
            // statement after many statement-level errors.
            foreach (var n in TSql.Parse(TSql.Normalize(TSql.Tokenize(sql)), sql)) Exec(n, c);
            return null;
        }
        catch (Exception e)
        {
            int num = e is SqlErr se ? se.Number : 50000;
            c.W.Error(num, e.Message);
            return e.Message;
        }
    }

    void Exec(Node n, Ctx c)
    {
        switch (n)
        {
            case Block b: foreach (var x in b.Items) Exec(x, c); break;
            case IfNode f: if (EvalBool(f.Cond, c)) Exec(f.Then, c); else if (f.Else != null) Exec(f.Else, c); break;
            case Simple s: ExecSimple(s.T, s.Src, c); break;
        }
    }

    void Done(Ctx c, byte curCmd, long count, bool counted)
    {
        ushort status = (ushort)(0x01 | (counted && !NoCount ? 0x10 : 0));
        c.W.Done(c.InProc ? (byte)0xFF : (byte)0xFD, status, curCmd, count);
    }

    static byte CurCmd(List<Tok> t) => t[0].Is("INSERT") ? (byte)0xC3 : t[0].Is("DELETE") ? (byte)0xC4 : t[0].Is("UPDATE") ? (byte)0xC5 : t[0].Is("SELECT") ? (byte)0xC1 : (byte)0;

    void ExecSimple(List<Tok> t, string src, Ctx c)
    {
        string h = t[0].K == K.Word ? t[0].T.ToUpperInvariant() : "";
        Tok At(int i) => i < t.Count ? t[i] : null;
        switch (h)
        {
            case "SET":
                if (At(1)?.K == K.Var)
                {
                    if (!(At(2)?.IsOp("=") ?? false)) throw new SqlErr(102, "Only SET @variable = expression is supported.");
                    Assign(c, At(1).T, Eval(t.GetRange(3, t.Count - 3), c));
                }
                else if (At(1)?.Is("NOCOUNT") ?? false) NoCount = At(2)?.Is("ON") ?? false;
                // Any other SET option, such as XACT_ABORT, is accepted and ignored here, while
                // SQL Server applies it.
                return;
            case "DECLARE": Declare(t, c); return;
            case "EXEC": case "EXECUTE": CallFromText(t, c); return;
            case "CREATE": case "ALTER":
                if (t.Take(4).Any(x => x.IsAny("PROC", "PROCEDURE"))) { StoreProc(t, src); Done(c, 0, 0, false); return; }
                break;
            case "BEGIN": BeginTran(c.W); return;
            case "COMMIT": Commit(c.W); return;
            case "ROLLBACK": Rollback(c.W, At(2)?.IsName == true ? At(2).T : null); return;
            case "SAVE": Save(At(2)?.T ?? "sp"); return;
            case "SELECT":
                if (At(1)?.K == K.Var && (At(2)?.IsOp("=") ?? false)) { SelectAssign(t, c); return; }
                if (TSql.FindTop(t, 1, "INTO") is int into && into > 0) { SelectInto(t, into, c); return; }
                break;
        }
        var ids = new List<(string Table, string Col, string Type)>();
        var r = Query(TSql.Translate(t, StrVar(c), ids), c.Vars, t);
        foreach (var id in ids)
            Query("INSERT OR REPLACE INTO __identity (tbl, col, type) VALUES (@t, @c, @y)", Vars(("@t", id.Table), ("@c", id.Col), ("@y", id.Type)));
        bool dml = t[0].IsAny("INSERT", "UPDATE", "DELETE", "TRUNCATE");
        if (r.Cols.Count > 0) WriteResult(r, c, CurCmd(t), dml ? r.Changes : r.Rows.Count);
        else Done(c, CurCmd(t), r.Changes, dml);
    }

    void WriteResult(ResultSet r, Ctx c, byte curCmd, long count)
    {
        c.W.ColMetadata(r.Cols);
        foreach (var row in r.Rows) c.W.Row(r.Cols, row);
        Done(c, curCmd, count, true);
    }

    static Func<string, bool> StrVar(Ctx c) => n => c.Vars.TryGetValue(n, out var v) && v.T?.T == TT.NVarChar;

    static Dictionary<string, Var> Vars(params (string, object)[] v)
    {
        var d = new Dictionary<string, Var>(StringComparer.OrdinalIgnoreCase);
        foreach (var (k, x) in v) d[k] = new Var(x, null);
        return d;
    }

    // ---------- variables ----------
    void Declare(List<Tok> t, Ctx c)
    {
        foreach (var part in TSql.SplitCommas(t.GetRange(1, t.Count - 1)))
        {
            if (part.Count < 2 || part[0].K != K.Var) throw new SqlErr(102, "Incorrect syntax in DECLARE.");
            int eq = part.FindIndex(x => x.IsOp("="));
            var typeToks = part.GetRange(1, (eq < 0 ? part.Count : eq) - 1).Where(x => !x.Is("AS")).ToList();
            if (typeToks.Any(x => x.Is("TABLE"))) throw new SqlErr(156, "Table variables are not supported by the stand-in.");
            c.Vars[part[0].T] = new Var(null, Types.Parse(TSql.Emit(typeToks)));
            if (eq > 0) Assign(c, part[0].T, Eval(part.GetRange(eq + 1, part.Count - eq - 1), c));
        }
    }

    void Assign(Ctx c, string name, object v)
    {
        if (!c.Vars.TryGetValue(name, out var x)) throw new SqlErr(137, $"Must declare the scalar variable \"{name}\".");
        x.V = Coerce(v, x.T);
    }

    static object Coerce(object v, SqlT t)
    {
        if (v == null || t == null) return v;
        try { return Types.ToStorage(Types.ToClr(v, t), t); } catch { return v; }
    }

    object Eval(List<Tok> e, Ctx c)
    {
        if (e.Count == 1 && e[0].K == K.Var)
            return c.Vars.TryGetValue(e[0].T, out var v) ? v.V : throw new SqlErr(137, $"Must declare the scalar variable \"{e[0].T}\".");
        var r = QueryRaw("SELECT " + TSql.Translate(e, StrVar(c)), c.Vars);
        return r.Rows.Count > 0 ? r.Rows[0][0] : null;
    }

    bool EvalBool(List<Tok> cond, Ctx c)
    {
        var r = QueryRaw("SELECT CASE WHEN " + TSql.Translate(cond, StrVar(c)) + " THEN 1 ELSE 0 END", c.Vars);
        return r.Rows.Count > 0 && r.Rows[0][0] is long l && l == 1;
    }

    void SelectAssign(List<Tok> t, Ctx c)
    {
        var targets = new List<string>(); var q = new List<Tok> { t[0] };
        int end = TSql.FindTop(t, 1, "FROM", "WHERE", "GROUP", "ORDER", "UNION");
        if (end < 0) end = t.Count;
        var items = TSql.SplitCommas(t.GetRange(1, end - 1));
        for (int i = 0; i < items.Count; i++)
        {
            var it = items[i];
            if (it.Count < 3 || it[0].K != K.Var || !it[1].IsOp("=")) throw new SqlErr(141, "A SELECT statement that assigns a value to a variable must not be combined with data-retrieval operations.");
            targets.Add(it[0].T);
            if (i > 0) q.Add(new Tok(K.Comma, ","));
            q.AddRange(it.GetRange(2, it.Count - 2));
        }
        q.AddRange(t.GetRange(end, t.Count - end));
        var r = QueryRaw(TSql.Translate(q, StrVar(c)), c.Vars);
        if (r.Rows.Count > 0) for (int i = 0; i < targets.Count; i++) Assign(c, targets[i], r.Rows[^1][i]);
    }

    // SELECT ... INTO #t FROM ...: the result typed as for a client, then stored in a new table of those types.
    void SelectInto(List<Tok> t, int into, Ctx c)
    {
        var target = t[into + 1];
        var q = new List<Tok>(t); q.RemoveRange(into, 2);
        var r = Query(TSql.Translate(q, StrVar(c)), c.Vars, q);
        string name = new Tok(K.Ident, target.T).ToString();
        var ddl = string.Join(", ", r.Cols.Select(x => new Tok(K.Ident, x.Name) + " " + x.T.Ddl + (x.T.T is TT.NVarChar or TT.Guid ? " COLLATE NOCASE" : "")));
        // A ##name global temporary table also starts with '#', so here it becomes a TEMP table
        // that only this session's connection sees, unlike SQL Server, where other sessions see it
        // too.
        QueryRaw($"CREATE {(target.T.StartsWith('#') ? "TEMP " : "")}TABLE {name} ({ddl})", null);
        var ins = $"INSERT INTO {name} VALUES ({string.Join(", ", r.Cols.Select((_, i) => "@c" + i))})";
        foreach (var row in r.Rows)
        {
            var d = new Dictionary<string, Var>(StringComparer.OrdinalIgnoreCase);
            for (int i = 0; i < row.Length; i++) d["@c" + i] = new Var(Types.ToStorage(row[i], r.Cols[i].T), null);
            QueryRaw(ins, d);
        }
        Done(c, 0xC1, r.Rows.Count, true);
    }

    // ---------- procedures ----------
    void StoreProc(List<Tok> t, string src)
    {
        int p = t.FindIndex(x => x.IsAny("PROC", "PROCEDURE"));
        string name = t[p + 1].T;
        bool replace = t[0].Is("ALTER") || t[1].Is("OR");
        var exists = QueryRaw("SELECT 1 FROM __procs WHERE name = @n", Vars(("@n", name))).Rows.Count > 0;
        if (exists && !replace) throw new SqlErr(2714, $"There is already an object named '{name}' in the database.");
        if (!exists && t[0].Is("ALTER")) throw new SqlErr(208, $"Invalid object name '{name}'.");
        ParseProc(src);
        QueryRaw("INSERT OR REPLACE INTO __procs (name, src) VALUES (@n, @s)", Vars(("@n", name), ("@s", src)));
    }

    static (List<(string Name, SqlT Type, List<Tok> Default)> Params, List<Node> Body) ParseProc(string src)
    {
        var t = TSql.Normalize(TSql.Tokenize(src));
        int i = t.FindIndex(x => x.IsAny("PROC", "PROCEDURE")) + 2;
        int asAt = TSql.FindTop(t, i, "AS");
        if (asAt < 0) throw new SqlErr(102, "CREATE PROCEDURE: expected AS.");
        var head = t.GetRange(i, asAt - i);
        int w = TSql.FindTop(head, 0, "WITH"); if (w >= 0) head = head.GetRange(0, w);
        if (head.Count > 0 && head[0].K == K.LP) head = head.GetRange(1, head.Count - 2);
        var ps = new List<(string, SqlT, List<Tok>)>();
        foreach (var part in TSql.SplitCommas(head))
        {
            if (part.Count == 0) continue;
            int eq = part.FindIndex(x => x.IsOp("="));
            var type = part.GetRange(1, (eq < 0 ? part.Count : eq) - 1).Where(x => !x.IsAny("AS", "OUTPUT", "OUT", "READONLY")).ToList();
            var def = eq < 0 ? null : part.GetRange(eq + 1, part.Count - eq - 1).Where(x => !x.IsAny("OUTPUT", "OUT", "READONLY")).ToList();
            ps.Add((part[0].T, Types.Parse(TSql.Emit(type)), def));
        }
        var bodyToks = t.GetRange(asAt + 1, t.Count - asAt - 1);
        return (ps, TSql.Parse(bodyToks, src));
    }

    void CallFromText(List<Tok> t, Ctx c)
    {
        int i = 1;
        // Here the variable in EXEC @r = proc is skipped and never given a value; SQL Server
        // stores the procedure's return status in it.
        if (t.Count > 2 && t[1].K == K.Var && t[2].IsOp("=")) i = 3;
        string name = t[i].T;
        var args = new List<(string Name, object Value)>();
        if (i + 1 < t.Count)
            foreach (var a in TSql.SplitCommas(t.GetRange(i + 1, t.Count - i - 1)))
            {
                // Because OUTPUT is dropped, arguments are passed by value only: unlike SQL
                // Server, a procedure's changes to an output parameter never reach the caller's
                // variable.
                var e = a.Where(x => !x.IsAny("OUTPUT", "OUT")).ToList();
                if (e.Count >= 3 && e[0].K == K.Var && e[1].IsOp("=")) args.Add((e[0].T, Eval(e.GetRange(2, e.Count - 2), c)));
                else args.Add((null, Eval(e, c)));
            }
        CallProc(name, args, c);
        // The return status sent to the client is always 0 here, whatever the procedure returns,
        // while SQL Server sends the procedure's own return value.
        if (!c.InProc) { c.W.ReturnStatus(0); c.W.Done(0xFE, 0x01, 0xE0, 0); }
    }

    public void CallProc(string name, List<(string Name, object Value)> args, Ctx c)
    {
        var rows = QueryRaw("SELECT src FROM __procs WHERE name = @n", Vars(("@n", name))).Rows;
        if (rows.Count == 0) throw new SqlErr(2812, $"Could not find stored procedure '{name}'.");
        var (ps, body) = ParseProc((string)rows[0][0]);
        var inner = new Ctx { InProc = true, W = c.W };
        for (int k = 0; k < ps.Count; k++)
        {
            var p = ps[k];
            int ai = args.FindIndex(a => a.Name != null && a.Name.Equals(p.Name, StringComparison.OrdinalIgnoreCase));
            object v;
            if (ai >= 0) v = args[ai].Value;
            else if (k < args.Count && args[k].Name == null) v = args[k].Value;
            else if (p.Default != null) v = Eval(p.Default, inner);
            else throw new SqlErr(201, $"Procedure or function '{name}' expects parameter '{p.Name}', which was not supplied.");
            inner.Vars[p.Name] = new Var(Coerce(v, p.Type), p.Type);
        }
        foreach (var a in args)
            if (a.Name != null && !inner.Vars.ContainsKey(a.Name)) throw new SqlErr(8145, $"{a.Name} is not a parameter for procedure {name}.");
        // temp tables a procedure creates end with it, as on SQL Server
        var temps = TempTables();
        try { foreach (var n in body) Exec(n, inner); }
        finally { foreach (var tt in TempTables().Except(temps)) Raw("DROP TABLE IF EXISTS temp." + new Tok(K.Ident, tt)); }
    }

    List<string> TempTables() => QueryRaw("SELECT name FROM sqlite_temp_master WHERE type = 'table'", null).Rows.Select(x => (string)x[0]).ToList();

    // ---------- transactions ----------
    public void BeginTran(TokenWriter w)
    {
        // A nested BEGIN TRANSACTION does nothing here, so a single COMMIT ends everything; SQL
        // Server counts nesting in @@TRANCOUNT and commits only at the outermost COMMIT.
        if (TranId != 0) return;
        // BEGIN IMMEDIATE takes SQLite's write lock on the whole database file, so writes from
        // other sessions wait up to the 30-second busy timeout, unlike SQL Server's row and page
        // locks.
        Raw("BEGIN IMMEDIATE");
        TranId = Interlocked.Increment(ref tranCounter);
        w.EnvChangeBytes(8, BitConverter.GetBytes(TranId), Array.Empty<byte>());
    }

    public void Commit(TokenWriter w)
    {
        if (TranId == 0) throw new SqlErr(3902, "The COMMIT TRANSACTION request has no corresponding BEGIN TRANSACTION.");
        Raw("COMMIT");
        w.EnvChangeBytes(9, Array.Empty<byte>(), BitConverter.GetBytes(TranId));
        TranId = 0;
    }

    public void Rollback(TokenWriter w, string savepoint)
    {
        if (TranId == 0) throw new SqlErr(3903, "The ROLLBACK TRANSACTION request has no corresponding BEGIN TRANSACTION.");
        if (!string.IsNullOrEmpty(savepoint)) { Raw("ROLLBACK TO " + new Tok(K.Ident, savepoint)); return; }
        if (raw.sqlite3_get_autocommit(H) == 0) Raw("ROLLBACK");
        w.EnvChangeBytes(10, Array.Empty<byte>(), BitConverter.GetBytes(TranId));
        TranId = 0;
    }

    public void Save(string name)
    {
        if (TranId == 0) throw new SqlErr(628, "Cannot issue SAVE TRANSACTION when there is no active transaction.");
        Raw("SAVEPOINT " + new Tok(K.Ident, name));
    }

    // ---------- SQLite ----------
    string Raw(string sql) => Types.Text(QueryRaw(sql, null).Rows.FirstOrDefault()?[0]);

    ResultSet QueryRaw(string sql, Dictionary<string, Var> vars) => Query(sql, vars, null, false);

    // Runs one SQLite statement. With typed = true the result columns get SQL Server types: the declared type of the
    // source column, else a hint from the T-SQL select list, else the values' own type.
    ResultSet Query(string sql, Dictionary<string, Var> vars, List<Tok> stmt = null, bool typed = true)
    {
        if (raw.sqlite3_prepare_v2(H, sql, out sqlite3_stmt st) != raw.SQLITE_OK)
            throw Error(sql);
        try
        {
            for (int i = 1; i <= raw.sqlite3_bind_parameter_count(st); i++)
            {
                string name = raw.sqlite3_bind_parameter_name(st, i).utf8_to_string();
                if (name == null || vars == null || !vars.TryGetValue(name, out var v)) throw new SqlErr(137, $"Must declare the scalar variable \"{name}\".");
                switch (v.V)
                {
                    case null: raw.sqlite3_bind_null(st, i); break;
                    case long l: raw.sqlite3_bind_int64(st, i, l); break;
                    case double d: raw.sqlite3_bind_double(st, i, d); break;
                    case byte[] b: raw.sqlite3_bind_blob(st, i, b); break;
                    default: raw.sqlite3_bind_text(st, i, Types.Text(Types.ToStorage(v.V))); break;
                }
            }
            int n = raw.sqlite3_column_count(st);
            var r = new ResultSet();
            long before = raw.sqlite3_total_changes(H);
            int rc;
            while ((rc = raw.sqlite3_step(st)) == raw.SQLITE_ROW)
            {
                var row = new object[n];
                for (int i = 0; i < n; i++)
                    row[i] = raw.sqlite3_column_type(st, i) switch
                    {
                        raw.SQLITE_INTEGER => raw.sqlite3_column_int64(st, i),
                        raw.SQLITE_FLOAT => raw.sqlite3_column_double(st, i),
                        raw.SQLITE_TEXT => raw.sqlite3_column_text(st, i).utf8_to_string(),
                        raw.SQLITE_BLOB => raw.sqlite3_column_blob(st, i).ToArray(),
                        _ => null,
                    };
                r.Rows.Add(row);
            }
            if (rc != raw.SQLITE_DONE) throw Error(sql);
            r.Changes = raw.sqlite3_total_changes(H) - before;
            if (!typed || n == 0) return r;
            List<SqlT> hints = null;
            for (int i = 0; i < n; i++)
            {
                string decl = raw.sqlite3_column_decltype(st, i).utf8_to_string();
                SqlT ty = Types.Parse(decl);
                if (ty?.T == TT.Int && decl.Equals("INTEGER", StringComparison.OrdinalIgnoreCase))
                    ty = IdentityType(raw.sqlite3_column_table_name(st, i).utf8_to_string(), raw.sqlite3_column_origin_name(st, i).utf8_to_string()) ?? ty;
                if (ty == null && stmt != null)
                {
                    hints ??= Hints(stmt, vars);
                    if (hints != null && i < hints.Count) ty = hints[i];
                }
                ty ??= Types.FromValues(r.Rows, i);
                r.Cols.Add(new Col { Name = raw.sqlite3_column_name(st, i).utf8_to_string() ?? "", T = ty });
            }
            ConvertRows(r);
            return r;
        }
        finally { raw.sqlite3_finalize(st); }
    }

    SqlErr Error(string sql)
    {
        int code = raw.sqlite3_extended_errcode(H);
        string msg = raw.sqlite3_errmsg(H).utf8_to_string();
        int num = msg.StartsWith("no such table") ? 208 : msg.Contains("already exists") ? 2714 : msg.StartsWith("no such column") ? 207 : msg.Contains("UNIQUE constraint") || msg.Contains("PRIMARY KEY") ? 2627 : (code & 0xFF) == raw.SQLITE_CONSTRAINT ? 547 : 50000;
        return new SqlErr(num, msg + " [SQL: " + sql + "]");
    }

    SqlT IdentityType(string table, string col)
    {
        if (table == null || col == null) return null;
        var rows = QueryRaw("SELECT type FROM __identity WHERE tbl = @t AND col = @c", Vars(("@t", table), ("@c", col))).Rows;
        return rows.Count > 0 ? Types.Parse((string)rows[0][0]) : null;
    }

    List<SqlT> Hints(List<Tok> stmt, Dictionary<string, Var> vars)
    {
        var items = TSql.SelectItems(stmt);
        if (items == null || items.Any(it => it.Count > 0 && it[^1].IsOp("*"))) return null;
        var cols = new Dictionary<string, SqlT>(StringComparer.OrdinalIgnoreCase);
        foreach (var tbl in TSql.TablesOf(stmt))
            foreach (var row in QueryRaw("SELECT name, type FROM pragma_table_info(@t)", Vars(("@t", tbl))).Rows)
            {
                string name = (string)row[0], type = (string)row[1];
                if (cols.ContainsKey(name)) continue;
                var ty = Types.Parse(type);
                if (ty?.T == TT.Int && type.Equals("INTEGER", StringComparison.OrdinalIgnoreCase)) ty = IdentityType(tbl, name) ?? ty;
                cols[name] = ty;
            }
        return items.Select(it => TSql.Hint(it, n => cols.GetValueOrDefault(n), v => vars != null && vars.TryGetValue(v, out var x) ? x.T : null)).ToList();
    }

    // Values to the CLR type of their column; a column whose values do not fit its type is sent as text.
    static void ConvertRows(ResultSet r)
    {
        for (int i = 0; i < r.Cols.Count; i++)
        {
            var ty = r.Cols[i].T;
            if (ty.T == TT.Decimal)
            {
                int s = ty.P == 0 ? r.Rows.Select(x => x[i] is double d ? ((decimal)d).Scale : 0).DefaultIfEmpty(0).Max() : ty.S;
                // Decimal columns go out with precision 38 and a scale of at most 12, unlike SQL
                // Server, which sends the column's declared precision and scale.
                ty = r.Cols[i].T = new SqlT(TT.Decimal, 38, (byte)Math.Min(s, 12));
            }
            var conv = new object[r.Rows.Count];
            try { for (int k = 0; k < r.Rows.Count; k++) conv[k] = Types.ToClr(r.Rows[k][i], ty); }
            catch (Exception e) when (e is FormatException or OverflowException or InvalidCastException or ArgumentException)
            {
                r.Cols[i].T = new SqlT(TT.NVarChar);
                for (int k = 0; k < r.Rows.Count; k++) conv[k] = Types.Text(r.Rows[k][i]);
            }
            for (int k = 0; k < r.Rows.Count; k++) r.Rows[k][i] = conv[k];
        }
    }
}

// T-SQL functions SQLite lacks, registered on every connection.
static class Functions
{
    static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
    static bool Null(object o) => o == null || o is DBNull;
    static DateTime D(object o) => DateTime.Parse(Types.Text(o), Inv);

    public static void Register(SqliteConnection c)
    {
        c.CreateFunction("newid", () => Guid.NewGuid().ToString().ToUpperInvariant());
        c.CreateFunction("getdate", () => DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.FFF", Inv));
        // A negative length gives an empty string here, while SQL Server's RIGHT raises an invalid
        // length error.
        c.CreateFunction("tsql_right", (object s, object n) => Null(s) || Null(n) ? null : Types.Text(s) is var x && System.Convert.ToInt32(n) is var k ? x[Math.Max(0, x.Length - Math.Max(0, k))..] : null);
        c.CreateFunction("tsql_bit", (object x) => Null(x) ? null : (object)(x switch { long l => l != 0 ? 1L : 0L, double d => d != 0 ? 1L : 0L, _ => Types.ToClr(x, new SqlT(TT.Bit)) is true ? 1L : 0L }));
        c.CreateFunction("tsql_date", (object x) => Null(x) ? null : Types.Date(D(x)));
        c.CreateFunction("tsql_datetime", (object x) => Null(x) ? null : Types.DateTimeText(D(x)));
    }
}
