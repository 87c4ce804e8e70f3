// T-SQL text -> tokens -> statements, and the rewrites that turn a T-SQL statement into SQLite SQL.
using System.Globalization;
using System.Text;

namespace SqlServerStandIn;

/// <summary>
/// Turns T-SQL text into SQLite SQL in stages: Tokenize produces Tok values carrying source
/// offsets, Parse groups them into Simple statements, BEGIN…END blocks and IF/ELSE nodes by
/// scanning for statement-starting keywords, and Translate rewrites one statement's tokens
/// (TRUNCATE, CREATE TABLE/INDEX, OUTPUT, TOP, CAST, renamed functions, string '+') before Emit
/// joins them back into text. Normalize separately strips prefixes, hints and options. SelectItems,
/// TablesOf and Hint guess result column types from the select list. Only these patterns are
/// rewritten; any other T-SQL reaches SQLite as written.
/// </summary>
enum K { Word, Ident, Str, Num, Var, Op, LP, RP, Comma, Semi, Dot, Raw }

sealed class Tok
{
    public K K; public string T; public int Start, End;
    public Tok(K k, string t, int start = -1, int end = -1) { K = k; T = t; Start = start; End = end; }
    public bool Is(string kw) => K == K.Word && string.Equals(T, kw, StringComparison.OrdinalIgnoreCase);
    public bool IsAny(params string[] kws) => K == K.Word && kws.Any(Is);
    public bool IsName => K == K.Ident || K == K.Word;
    public bool IsOp(string op) => K == K.Op && T == op;
    public override string ToString() => K switch
    {
        K.Ident => "\"" + T.Replace("\"", "\"\"") + "\"",
        K.Str => "'" + T.Replace("'", "''") + "'",
        K.LP => "(", K.RP => ")", K.Comma => ",", K.Semi => ";", K.Dot => ".",
        _ => T,
    };
}

abstract class Node { }
sealed class Simple : Node { public List<Tok> T; public string Src; }
sealed class Block : Node { public List<Node> Items = new(); }
sealed class IfNode : Node { public List<Tok> Cond; public Node Then, Else; }

static class TSql
{
    // ---------- tokens ----------
    public static List<Tok> Tokenize(string s)
    {
        var r = new List<Tok>();
        int i = 0, n = s.Length;
        while (i < n)
        {
            char c = s[i];
            int st = i;
            if (char.IsWhiteSpace(c)) { i++; continue; }
            if (c == '-' && i + 1 < n && s[i + 1] == '-') { while (i < n && s[i] != '\n') i++; continue; }
            if (c == '/' && i + 1 < n && s[i + 1] == '*') { int e = s.IndexOf("*/", i + 2, StringComparison.Ordinal); i = e < 0 ? n : e + 2; continue; }
            if (c == '[' || c == '"')
            {
                char close = c == '[' ? ']' : '"'; var sb = new StringBuilder(); i++;
                while (i < n) { if (s[i] == close) { if (i + 1 < n && s[i + 1] == close) { sb.Append(close); i += 2; continue; } i++; break; } sb.Append(s[i++]); }
                r.Add(new Tok(K.Ident, sb.ToString(), st, i)); continue;
            }
            if ((c == 'N' || c == 'n') && i + 1 < n && s[i + 1] == '\'') { i++; c = '\''; }
            if (c == '\'')
            {
                var sb = new StringBuilder(); i++;
                while (i < n) { if (s[i] == '\'') { if (i + 1 < n && s[i + 1] == '\'') { sb.Append('\''); i += 2; continue; } i++; break; } sb.Append(s[i++]); }
                r.Add(new Tok(K.Str, sb.ToString(), st, i)); continue;
            }
            if (char.IsDigit(c) || (c == '.' && i + 1 < n && char.IsDigit(s[i + 1])))
            {
                if (c == '0' && i + 1 < n && (s[i + 1] == 'x' || s[i + 1] == 'X')) { i += 2; while (i < n && Uri.IsHexDigit(s[i])) i++; }
                else
                {
                    while (i < n && (char.IsDigit(s[i]) || s[i] == '.')) i++;
                    if (i < n && (s[i] == 'e' || s[i] == 'E')) { i++; if (i < n && (s[i] == '+' || s[i] == '-')) i++; while (i < n && char.IsDigit(s[i])) i++; }
                }
                r.Add(new Tok(K.Num, s[st..i], st, i)); continue;
            }
            if (c == '@' || c == '#' || c == '_' || char.IsLetter(c))
            {
                i++;
                while (i < n && (char.IsLetterOrDigit(s[i]) || s[i] == '_' || s[i] == '#' || s[i] == '$' || s[i] == '@')) i++;
                string w = s[st..i];
                r.Add(new Tok(c == '@' ? K.Var : c == '#' ? K.Ident : K.Word, w, st, i)); continue;
            }
            K k = c switch { '(' => K.LP, ')' => K.RP, ',' => K.Comma, ';' => K.Semi, '.' => K.Dot, _ => K.Op };
            if (k != K.Op) { r.Add(new Tok(k, c.ToString(), st, ++i)); continue; }
            string two = i + 1 < n ? s.Substring(i, 2) : "";
            if (two is "<>" or "!=" or ">=" or "<=" or "!<" or "!>") { r.Add(new Tok(K.Op, two, st, i += 2)); continue; }
            if ("=<>+-*/%&|^~!".IndexOf(c) >= 0) { r.Add(new Tok(K.Op, c.ToString(), st, ++i)); continue; }
            throw new SqlErr(102, $"Incorrect syntax near '{c}'.");
        }
        return r;
    }

    public static string Emit(IEnumerable<Tok> toks)
    {
        var sb = new StringBuilder(); Tok prev = null;
        foreach (var t in toks)
        {
            if (prev != null && prev.K != K.Dot && t.K != K.Dot && !(t.K == K.LP && prev.K == K.Word) && prev.K != K.LP && t.K != K.RP && t.K != K.Comma) sb.Append(' ');
            sb.Append(t); prev = t;
        }
        return sb.ToString();
    }

    static readonly HashSet<string> Hints = new(StringComparer.OrdinalIgnoreCase)
    { "NOLOCK", "READUNCOMMITTED", "ROWLOCK", "UPDLOCK", "HOLDLOCK", "READPAST", "TABLOCK", "TABLOCKX", "PAGLOCK", "NOWAIT", "XLOCK", "SERIALIZABLE", "READCOMMITTED", "REPEATABLEREAD" };

    public static int Match(List<Tok> t, int lp)
    {
        int d = 0;
        for (int i = lp; i < t.Count; i++) { if (t[i].K == K.LP) d++; else if (t[i].K == K.RP && --d == 0) return i; }
        throw new SqlErr(102, "Incorrect syntax: missing ')'.");
    }

    // Removes what SQLite has no use for: schema prefixes, table hints, index options, filegroups.
    public static List<Tok> Normalize(List<Tok> t)
    {
        var r = new List<Tok>();
        for (int i = 0; i < t.Count; i++)
        {
            var x = t[i];
            Tok At(int k) => i + k < t.Count ? t[i + k] : null;
            // Database and dbo prefixes are dropped, so db.dbo.T, db..T and dbo.T all name T in
            // the current file, where SQL Server would resolve db as another database; other
            // schema prefixes are kept.
            if (x.IsName && At(1)?.K == K.Dot && (r.Count == 0 || r[^1].K != K.Dot))
            {
                if (string.Equals(x.T, "dbo", StringComparison.OrdinalIgnoreCase)) { i++; continue; }
                if (At(2)?.K == K.Dot) { i += 2; continue; }
                if (At(2) is { IsName: true } s && string.Equals(s.T, "dbo", StringComparison.OrdinalIgnoreCase) && At(3)?.K == K.Dot) { i += 3; continue; }
            }
            if (x.K == K.LP)
            {
                int e = Match(t, i);
                var inner = t.GetRange(i + 1, e - i - 1);
                bool hint = inner.Count > 0 && inner.All(y => y.K == K.Comma || (y.K == K.Word && Hints.Contains(y.T)));
                bool withOpts = r.Count > 0 && r[^1].Is("WITH") && inner.Any(y => y.IsOp("="));
                bool option = r.Count > 0 && r[^1].Is("OPTION");
                // Table hints such as NOLOCK or UPDLOCK are removed together with their WITH, so
                // they change no locking here, unlike SQL Server.
                if (hint || withOpts || option)
                {
                    if (r.Count > 0 && r[^1].IsAny("WITH", "OPTION")) r.RemoveAt(r.Count - 1);
                    i = e; continue;
                }
            }
            if (x.IsAny("ON", "TEXTIMAGE_ON") && At(1) is { IsName: true } p && p.T.Equals("PRIMARY", StringComparison.OrdinalIgnoreCase) && r.Count > 0 && r[^1].K == K.RP) { i++; continue; }
            r.Add(x);
        }
        return r;
    }

    // ---------- statements ----------
    static readonly HashSet<string> Starters = new(StringComparer.OrdinalIgnoreCase)
    { "SELECT", "INSERT", "UPDATE", "DELETE", "CREATE", "ALTER", "DROP", "DECLARE", "SET", "EXEC", "EXECUTE", "IF", "BEGIN",
      "WITH", "TRUNCATE", "COMMIT", "ROLLBACK", "SAVE" };

    public static List<Node> Parse(List<Tok> t, string src)
    {
        int i = 0; var r = new List<Node>();
        while (true) { var n = ParseOne(t, ref i, src); if (n == null) break; r.Add(n); }
        if (i < t.Count) throw new SqlErr(156, $"Incorrect syntax near the keyword '{t[i].T}'.");
        return r;
    }

    static Node ParseOne(List<Tok> t, ref int i, string src)
    {
        while (i < t.Count && t[i].K == K.Semi) i++;
        if (i >= t.Count || t[i].IsAny("END", "ELSE")) return null;
        var x = t[i];
        if (x.Is("BEGIN") && !(i + 1 < t.Count && t[i + 1].IsAny("TRAN", "TRANSACTION")))
        {
            var b = new Block(); i++;
            while (true) { var n = ParseOne(t, ref i, src); if (n == null) break; b.Items.Add(n); }
            if (i >= t.Count || !t[i].Is("END")) throw new SqlErr(102, "Incorrect syntax: BEGIN without END.");
            i++; return b;
        }
        if (x.Is("IF"))
        {
            var f = new IfNode { Cond = new List<Tok>() }; i++;
            int d = 0;
            while (i < t.Count && !(d == 0 && t[i].K == K.Word && Starters.Contains(t[i].T)))
            { if (t[i].K == K.LP) d++; else if (t[i].K == K.RP) d--; f.Cond.Add(t[i++]); }
            f.Then = ParseOne(t, ref i, src) ?? throw new SqlErr(102, "Incorrect syntax: IF without a statement.");
            int j = i; while (j < t.Count && t[j].K == K.Semi) j++;
            if (j < t.Count && t[j].Is("ELSE")) { i = j + 1; f.Else = ParseOne(t, ref i, src); }
            return f;
        }
        int start = i;
        string head = x.K == K.Word ? x.T.ToUpperInvariant() : "";
        bool proc = (head == "CREATE" || head == "ALTER") && t.Skip(i + 1).Take(3).Any(y => y.IsAny("PROC", "PROCEDURE"));
        var s = new List<Tok> { t[i++] };
        int depth = 0, cases = 0; bool seenSet = false, seenBody = false;
        while (i < t.Count)
        {
            var y = t[i];
            if (!proc && depth == 0)
            {
                if (y.K == K.Semi) { i++; break; }
                if (y.Is("CASE")) cases++;
                else if (y.Is("END")) { if (cases == 0) break; cases--; }
                else if (y.Is("ELSE") && cases == 0) break;
                else if (y.K == K.Word && Starters.Contains(y.T) && !Continues(head, y, s[^1], i + 1 < t.Count ? t[i + 1] : null, ref seenSet, ref seenBody)) break;
            }
            if (y.K == K.LP) depth++; else if (y.K == K.RP) depth--;
            if (depth == 0 && y.IsAny("VALUES", "SELECT")) seenBody = true;
            s.Add(y); i++;
        }
        return new Simple { T = s, Src = src[s[0].Start..s[^1].End] };
    }

    static bool Continues(string head, Tok kw, Tok prev, Tok next, ref bool seenSet, ref bool seenBody)
    {
        string k = kw.T.ToUpperInvariant();
        if (k == "WITH" && next?.K == K.LP) return true;
        if (k == "SELECT" && prev.IsAny("UNION", "ALL", "EXCEPT", "INTERSECT", "AS")) return true;
        if (k is "DELETE" or "UPDATE" && prev.Is("ON")) return true;
        switch (k)
        {
            case "SELECT": return (head == "INSERT" && !seenBody) || (head == "WITH" && !seenBody);
            case "SET":
                if (head == "UPDATE" && !seenSet) { seenSet = true; return true; }
                return false;
            case "DROP": return head == "ALTER";
        }
        return false;
    }

    public static List<string> SplitGo(string script)
    {
        var batches = new List<string>(); var sb = new StringBuilder();
        foreach (var line in script.Split('\n'))
        {
            if (line.Trim().TrimEnd(';').Equals("GO", StringComparison.OrdinalIgnoreCase)) { batches.Add(sb.ToString()); sb.Clear(); }
            else sb.Append(line).Append('\n');
        }
        batches.Add(sb.ToString());
        return batches.Where(b => b.Trim().Length > 0).ToList();
    }

    // Splits tokens at top-level commas.
    public static List<List<Tok>> SplitCommas(List<Tok> t)
    {
        var r = new List<List<Tok>> { new() }; int d = 0;
        foreach (var x in t)
        {
            if (x.K == K.LP) d++; else if (x.K == K.RP) d--;
            if (x.K == K.Comma && d == 0) { r.Add(new()); continue; }
            r[^1].Add(x);
        }
        return r;
    }

    public static int FindTop(List<Tok> t, int from, params string[] kws)
    {
        int d = 0;
        for (int i = from; i < t.Count; i++)
        {
            if (t[i].K == K.LP) d++; else if (t[i].K == K.RP) d--;
            else if (d == 0 && t[i].IsAny(kws)) return i;
        }
        return -1;
    }

    // ---------- rewrite one statement into SQLite ----------
    public static string Translate(List<Tok> stmt, Func<string, bool> strVar, List<(string Table, string Col, string Type)> identities = null)
    {
        var t = new List<Tok>(stmt);
        if (t[0].Is("TRUNCATE")) { t.RemoveAt(0); t[0] = new Tok(K.Word, "DELETE"); t.Insert(1, new Tok(K.Word, "FROM")); }
        if (t[0].Is("CREATE") && t.Count > 2 && t[1].Is("TABLE")) t = CreateTable(t, identities);
        else if (t[0].Is("CREATE") && FindTop(t, 0, "INDEX") is int ix && ix > 0 && ix <= 3)
        {
            t.RemoveAll(x => x.IsAny("CLUSTERED", "NONCLUSTERED"));
            int inc = FindTop(t, 0, "INCLUDE");
            if (inc > 0) t.RemoveRange(inc, Match(t, inc + 1) - inc + 1);
        }
        int o = t[0].IsAny("INSERT", "UPDATE", "DELETE") ? FindTop(t, 1, "OUTPUT") : -1;
        if (o > 0)
        {
            int e = FindTop(t, o + 1, "VALUES", "WHERE", "SELECT", "FROM", "DEFAULT", "INTO");
            if (e < 0) e = t.Count;
            var items = StripInserted(t.GetRange(o + 1, e - o - 1));
            t.RemoveRange(o, e - o);
            t.Add(new Tok(K.Word, "RETURNING")); t.AddRange(items);
        }
        Top(t);
        return Emit(Expr(t, strVar));
    }

    public static List<Tok> StripInserted(List<Tok> t)
    {
        var r = new List<Tok>();
        for (int i = 0; i < t.Count; i++)
        {
            if (t[i].IsAny("INSERTED", "DELETED") && i + 1 < t.Count && t[i + 1].K == K.Dot) { i++; continue; }
            r.Add(t[i]);
        }
        return r;
    }

    // TOP n / TOP (expr) -> LIMIT at the end of the same query level.
    static void Top(List<Tok> t)
    {
        for (int i = t.Count - 1; i >= 0; i--)
        {
            if (!t[i].Is("SELECT")) continue;
            int j = i + 1;
            if (j < t.Count && t[j].IsAny("DISTINCT", "ALL")) j++;
            if (j >= t.Count || !t[j].Is("TOP")) continue;
            List<Tok> lim; int end;
            if (t[j + 1].K == K.LP) { end = Match(t, j + 1); lim = t.GetRange(j + 1, end - j); }
            else { end = j + 1; lim = new List<Tok> { t[j + 1] }; }
            // SQL Server accepts TOP n PERCENT; here it is refused with error 102.
            if (end + 1 < t.Count && t[end + 1].Is("PERCENT")) throw new SqlErr(102, "TOP PERCENT is not supported by the stand-in.");
            t.RemoveRange(j, end - j + 1);
            int d = 0, k = i + 1;
            for (; k < t.Count; k++)
            {
                if (t[k].K == K.LP) d++;
                else if (t[k].K == K.RP && --d < 0) break;
            }
            t.Insert(k, new Tok(K.Word, "LIMIT"));
            t.InsertRange(k + 1, lim);
        }
    }

    static readonly Dictionary<string, string> Renames = new(StringComparer.OrdinalIgnoreCase)
    {
        ["ISNULL"] = "ifnull", ["RIGHT"] = "tsql_right", ["GETDATE"] = "getdate", ["NEWID"] = "newid",
    };
    static readonly HashSet<string> StringFuncs = new(StringComparer.OrdinalIgnoreCase)
    { "tsql_right", "substring", "substr", "upper", "lower", "ltrim", "rtrim", "trim", "replace", "concat", "newid" };
    static readonly HashSet<string> ExprKeywords = new(StringComparer.OrdinalIgnoreCase)
    { "AS", "FROM", "WHERE", "AND", "OR", "NOT", "THEN", "ELSE", "WHEN", "END", "CASE", "SET", "VALUES", "SELECT", "ON", "IN", "IS", "LIKE", "BETWEEN", "ORDER", "GROUP", "BY", "HAVING", "RETURNING", "LIMIT" };

    // Expression-level rewrites: CAST, functions, string '+'.
    public static List<Tok> Expr(List<Tok> t, Func<string, bool> strVar)
    {
        bool StrOperand(Tok x) => x.K == K.Str || (x.K == K.Var && strVar != null && strVar(x.T));
        var r = new List<Tok>();
        for (int i = 0; i < t.Count; i++)
        {
            var x = t[i];
            bool call = i + 1 < t.Count && t[i + 1].K == K.LP;
            if (call && x.Is("CAST"))
            {
                int e = Match(t, i + 1);
                var inner = t.GetRange(i + 2, e - i - 2);
                int a = -1, d = 0;
                for (int k = 0; k < inner.Count; k++) { if (inner[k].K == K.LP) d++; else if (inner[k].K == K.RP) d--; else if (d == 0 && inner[k].Is("AS")) a = k; }
                if (a < 0) throw new SqlErr(102, "Incorrect syntax in CAST.");
                List<Tok> expr = inner.GetRange(0, a), type = inner.GetRange(a + 1, inner.Count - a - 1);
                var ct = Cast(Expr(expr, strVar), Types.Parse(Emit(type)));
                // (n)(var)char(n) keeps the first n characters
                if (type.Count == 4 && type[0].IsName && type[0].T.ToLowerInvariant().EndsWith("char") && type[2].K == K.Num)
                { ct.InsertRange(0, new[] { new Tok(K.Word, "substr"), new Tok(K.LP, "(") }); ct.AddRange(new[] { new Tok(K.Comma, ","), new Tok(K.Num, "1"), new Tok(K.Comma, ","), type[2], new Tok(K.RP, ")") }); }
                r.AddRange(ct);
                i = e; continue;
            }
            if (call && x.K == K.Word && Renames.TryGetValue(x.T, out var nn))
            {
                r.Add(new Tok(K.Word, nn));
                continue;
            }
            r.Add(x);
        }
        // '+' next to a string operand is concatenation: a literal, a string function, a CAST to text, or a '+' already known to join strings.
        var stringy = new Dictionary<int, bool>(); int depth = 0;
        for (int i = 0; i < r.Count; i++)
        {
            var x = r[i];
            if (x.K == K.LP) { depth++; continue; }
            if (x.K == K.RP) { stringy.Remove(depth); depth--; continue; }
            if (x.K == K.Comma || x.K == K.Semi || (x.K == K.Word && ExprKeywords.Contains(x.T)) || (x.K == K.Op && x.T != "+" && x.T != "-" && x.T != "*" && x.T != "/")) { stringy.Remove(depth); continue; }
            if (!x.IsOp("+")) continue;
            // A '+' with no operand recognised as text stays numeric, so two string columns, or
            // parameters that strVar does not flag, are added by SQLite as numbers instead of
            // joined as SQL Server would.
            bool s = stringy.GetValueOrDefault(depth) || (i > 0 && StrOperand(r[i - 1])) || IsStringOperandLeft(r, i - 1) || (i + 1 < r.Count && (StrOperand(r[i + 1]) || (r[i + 1].K == K.Word && StringFuncs.Contains(r[i + 1].T) && i + 2 < r.Count && r[i + 2].K == K.LP)));
            if (s) { r[i] = new Tok(K.Op, "||"); stringy[depth] = true; }
        }
        return r;
    }

    static bool IsStringOperandLeft(List<Tok> r, int i)
    {
        if (i < 0) return false;
        if (r[i].K == K.Str) return true;
        if (r[i].K != K.RP) return false;
        int d = 0, k = i;
        for (; k >= 0; k--) { if (r[k].K == K.RP) d++; else if (r[k].K == K.LP && --d == 0) break; }
        if (k <= 0) return false;
        var f = r[k - 1];
        return (f.K == K.Word && StringFuncs.Contains(f.T)) || (f.Is("CAST") && r[i - 1].Is("TEXT"));
    }

    static List<Tok> Cast(List<Tok> e, SqlT ty)
    {
        List<Tok> Wrap(string fn, params Tok[] extra) { var l = new List<Tok> { new(K.Word, fn), new(K.LP, "(") }; l.AddRange(e); l.AddRange(extra); l.Add(new(K.RP, ")")); return l; }
        List<Tok> CastTo(string ty2) { var l = new List<Tok> { new(K.Word, "CAST"), new(K.LP, "(") }; l.AddRange(e); l.Add(new(K.Word, "AS")); l.Add(new(K.Word, ty2)); l.Add(new(K.RP, ")")); return l; }
        if (ty == null) return CastTo("TEXT");
        switch (ty.T)
        {
            case TT.Int: case TT.BigInt: case TT.SmallInt: case TT.TinyInt: return CastTo("INTEGER");
            case TT.Bit: return Wrap("tsql_bit");
            // DECIMAL casts become a REAL rounded to ty.S digits, a floating value rather than SQL
            // Server's exact decimal: CAST(x AS decimal(10,2)) becomes round(CAST(x AS REAL),
            // ty.S).
            case TT.Decimal: e = CastTo("REAL"); return Wrap("round", new Tok(K.Comma, ","), new Tok(K.Num, ty.S.ToString(CultureInfo.InvariantCulture)));
            case TT.Float: case TT.Real: return CastTo("REAL");
            case TT.Date: return Wrap("tsql_date");
            case TT.DateTime: case TT.DateTime2: return Wrap("tsql_datetime");
            case TT.Guid: e = CastTo("TEXT"); return Wrap("upper");
            case TT.VarBinary: return CastTo("BLOB");
            default: return CastTo("TEXT");
        }
    }

    // CREATE TABLE: T-SQL column types kept as declared (they give SQLite the right affinity), IDENTITY -> INTEGER PRIMARY KEY AUTOINCREMENT,
    // text and uniqueidentifier columns compare case-insensitively like the default SQL Server collation.
    static List<Tok> CreateTable(List<Tok> t, List<(string, string, string)> identities)
    {
        var name = t[2];
        int lp = 3;
        if (lp >= t.Count || t[lp].K != K.LP) throw new SqlErr(102, "CREATE TABLE: expected '(' after the table name.");
        int rp = Match(t, lp);
        var defs = SplitCommas(t.GetRange(lp + 1, rp - lp - 1));
        string identity = null;
        var cols = new List<List<Tok>>(); var cons = new List<List<Tok>>();
        foreach (var d in defs)
        {
            if (d.Count == 0) continue;
            if (d[0].K == K.Word && d[0].IsAny("CONSTRAINT", "PRIMARY", "UNIQUE", "FOREIGN", "CHECK", "INDEX")) { cons.Add(d); continue; }
            var col = new List<Tok> { d[0] };
            int i = 1;
            var type = new List<Tok> { d[i++] };
            if (i < d.Count && d[i].K == K.LP) { int e = Match(d, i); type.AddRange(d.GetRange(i, e - i + 1)); i = e + 1; }
            string typeText = Emit(type.Select(x => x.K == K.Ident ? new Tok(K.Word, x.T) : x)).ToLowerInvariant().Replace(" ", "").Replace("(max)", "");
            var ty = Types.Parse(typeText);
            bool isIdentity = false; var opts = new List<Tok>();
            for (; i < d.Count; i++)
            {
                var x = d[i];
                // IDENTITY(seed, increment) is skipped, so numbering starts at 1 and steps by 1
                // under AUTOINCREMENT, whatever seed and increment SQL Server would use.
                if (x.Is("IDENTITY")) { isIdentity = true; if (i + 1 < d.Count && d[i + 1].K == K.LP) i = Match(d, i + 1); continue; }
                if (x.IsAny("ROWGUIDCOL", "CLUSTERED", "NONCLUSTERED", "SPARSE")) continue;
                if (x.Is("NOT") && i + 1 < d.Count && d[i + 1].Is("FOR")) { i += 2; continue; }
                if (x.Is("COLLATE")) { i++; continue; }
                opts.Add(x);
            }
            if (isIdentity)
            {
                identity = d[0].T;
                identities?.Add((name.T, d[0].T, typeText));
                col.Add(new Tok(K.Raw, "INTEGER PRIMARY KEY AUTOINCREMENT"));
                for (int k = 0; k < opts.Count; k++)
                    if (opts[k].Is("PRIMARY") && k + 1 < opts.Count && opts[k + 1].Is("KEY")) k++; else col.Add(opts[k]);
            }
            else
            {
                col.Add(new Tok(K.Raw, typeText));
                // Only NVarChar and Guid columns get NOCASE, COLLATE clauses are dropped, and
                // SQLite's NOCASE folds ASCII letters only, so other columns and non-ASCII letters
                // compare case-sensitively, unlike a case-insensitive SQL Server collation.
                if (ty != null && (ty.T == TT.NVarChar || ty.T == TT.Guid)) col.Add(new Tok(K.Raw, "COLLATE NOCASE"));
                col.AddRange(opts);
            }
            cols.Add(col);
        }
        var outDefs = new List<List<Tok>>(cols);
        foreach (var c in cons)
        {
            var l = c.Where(x => !x.IsAny("CLUSTERED", "NONCLUSTERED")).ToList();
            // Inline INDEX definitions are dropped and no index is built, where SQL Server would
            // create one.
            if (l.Any(x => x.Is("INDEX"))) continue;
            int pk = l.FindIndex(x => x.Is("PRIMARY"));
            if (pk >= 0 && identity != null)
            {
                int g = l.FindIndex(pk, x => x.K == K.LP);
                var keyCols = l.GetRange(g + 1, Match(l, g) - g - 1).Where(x => x.IsName && !x.IsAny("ASC", "DESC")).ToList();
                if (keyCols.Count == 1 && string.Equals(keyCols[0].T, identity, StringComparison.OrdinalIgnoreCase)) continue;
                l.RemoveAt(pk + 1); l[pk] = new Tok(K.Word, "UNIQUE");
            }
            outDefs.Add(l);
        }
        var r = new List<Tok> { t[0] };
        // Both #local and ##global names become TEMP tables, which SQLite shows only to the
        // creating connection, whereas SQL Server shares ## tables across sessions.
        if (name.T.StartsWith('#')) r.Add(new Tok(K.Word, "TEMP"));
        r.Add(t[1]); r.Add(name); r.Add(new Tok(K.LP, "("));
        for (int k = 0; k < outDefs.Count; k++) { if (k > 0) r.Add(new Tok(K.Comma, ",")); r.AddRange(outDefs[k]); }
        r.Add(new Tok(K.RP, ")"));
        return r;
    }

    // ---------- result column type hints from the select list ----------
    public static List<List<Tok>> SelectItems(List<Tok> t)
    {
        int s = t.FindIndex(x => x.Is("SELECT"));
        int ret = FindTop(t, 0, "OUTPUT", "RETURNING");
        if (ret >= 0 && (s < 0 || ret < s || FindTop(t, 0, "SELECT") < 0 || t[0].IsAny("INSERT", "UPDATE", "DELETE")))
        {
            int e = FindTop(t, ret + 1, "VALUES", "WHERE", "SELECT", "FROM", "DEFAULT", "INTO");
            return SplitCommas(StripInserted(t.GetRange(ret + 1, (e < 0 ? t.Count : e) - ret - 1)));
        }
        s = FindTop(t, 0, "SELECT");
        if (s < 0) return null;
        int i = s + 1;
        if (i < t.Count && t[i].IsAny("DISTINCT", "ALL")) i++;
        if (i < t.Count && t[i].Is("TOP")) i += t[i + 1].K == K.LP ? Match(t, i + 1) - i + 1 : 2;
        int end = FindTop(t, i, "FROM", "INTO", "WHERE", "GROUP", "ORDER", "UNION", "EXCEPT", "INTERSECT", "HAVING");
        return SplitCommas(t.GetRange(i, (end < 0 ? t.Count : end) - i));
    }

    public static List<string> TablesOf(List<Tok> t)
    {
        var r = new List<string>();
        for (int i = 0; i + 1 < t.Count; i++)
            if (t[i].IsAny("FROM", "JOIN", "INTO", "UPDATE", "TABLE") && t[i + 1].IsName && !t[i + 1].IsAny("SELECT", "INTO")) r.Add(t[i + 1].T);
        return r;
    }

    public static SqlT Hint(List<Tok> e, Func<string, SqlT> col, Func<string, SqlT> var)
    {
        if (e.Count == 0) return null;
        if (e.Count >= 3 && e[^2].Is("AS")) e = e.GetRange(0, e.Count - 2);
        else if (e.Count >= 2 && e[^1].IsName && !ExprKeywords.Contains(e[^1].T) && e[^2].K is K.RP or K.Ident or K.Word or K.Str or K.Num or K.Var && !e[^2].IsAny("CASE", "ELSE", "THEN")) e = e.GetRange(0, e.Count - 1);
        else if (e.Count >= 3 && e[0].IsName && e[1].IsOp("=")) e = e.GetRange(2, e.Count - 2);
        var x = e[0];
        bool call = e.Count > 1 && e[1].K == K.LP && x.K == K.Word;
        List<Tok> Arg(int n) { int end = Match(e, 1); var a = SplitCommas(e.GetRange(2, end - 2)); return n < a.Count ? a[n] : new List<Tok>(); }
        if (e.Count == 1)
        {
            if (x.K == K.Var) return var(x.T);
            if (x.K == K.Str) return new SqlT(TT.NVarChar);
            // Integer literals beyond int are typed BigInt and decimal literals get precision 38,
            // whereas SQL Server types both as decimal with the literal's own digit count.
            if (x.K == K.Num) return x.T.Contains('.') ? new SqlT(TT.Decimal, 38, (byte)(x.T.Length - x.T.IndexOf('.') - 1)) : long.Parse(x.T, CultureInfo.InvariantCulture) is >= int.MinValue and <= int.MaxValue ? new SqlT(TT.Int) : new SqlT(TT.BigInt);
            if (x.Is("NULL")) return null;
            if (x.IsName) return col(x.T);
        }
        if (e.Count == 3 && x.IsName && e[1].K == K.Dot && e[2].IsName) return col(e[2].T);
        if (call)
        {
            if (e[^1].K == K.RP && Match(e, 1) == e.Count - 1)
                switch (x.T.ToUpperInvariant())
                {
                    case "CAST": { var inner = e.GetRange(2, e.Count - 3); int a = inner.FindLastIndex(y => y.Is("AS")); return Types.Parse(Emit(inner.Skip(a + 1))); }
                    case "COUNT": return new SqlT(TT.Int);
                    case "SUM": case "MIN": case "MAX": case "AVG": case "ISNULL": case "COALESCE": case "ABS": case "ROUND": return Hint(Arg(0), col, var);
                    case "NEWID": return new SqlT(TT.Guid);
                    case "GETDATE": return new SqlT(TT.DateTime);
                }
            if (StringFuncs.Contains(x.T) || x.Is("RIGHT")) return new SqlT(TT.NVarChar);
        }
        if (x.Is("CASE")) { int th = FindTop(e, 1, "THEN"); if (th > 0) { int en = FindTop(e, th + 1, "WHEN", "ELSE", "END"); return Hint(e.GetRange(th + 1, (en < 0 ? e.Count : en) - th - 1), col, var); } }
        if (e.Any(y => y.K == K.Str) && e.Any(y => y.IsOp("+"))) return new SqlT(TT.NVarChar);
        for (int i = 0; i < e.Count; i++)
            if (e[i].IsName && !(i + 1 < e.Count && (e[i + 1].K == K.LP || e[i + 1].K == K.Dot)) && col(e[i].T) is SqlT c) return c;
        return null;
    }
}
