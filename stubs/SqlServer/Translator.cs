// A stand-in for SQL Server used by this project's tests and example: it speaks TDS 7.4 to SqlClient
// and translates every statement and procedure call to PostgreSQL.
// This file: a tokenizer-based translation of the T-SQL that Entity Framework 6 (SqlGen) and SqlClient send
// into PostgreSQL statements.
using System.Text;

namespace SqlServerStandIn;

enum K { Word, QId, Str, Num, Hex, Param, Var, Op, Group }

/// <summary>A token; a parenthesised group is one token holding its contents.</summary>
sealed class Tok
{
    public K K; public string S; public List<Tok> Kids;
    public Tok(K k, string s, List<Tok> kids = null) { K = k; S = s; Kids = kids; }
    public bool Is(string word) => K == K.Word && string.Equals(S, word, StringComparison.OrdinalIgnoreCase);
    public bool IsOp(string op) => K == K.Op && S == op;
    public bool IsName => K == K.Word || K == K.QId;
    public static Tok W(string s) => new(K.Word, s);
    public static Tok G(List<Tok> kids) => new(K.Group, "()", kids);
    public override string ToString() => Translator.Emit(new List<Tok> { this }, null);
}

enum StmtKind { Select, Insert, Update, Delete, Ignore, Begin, Commit, Rollback, Save, If, Exec, Other }

/// <summary>One translated statement: PostgreSQL text with $n placeholders bound to the named T-SQL parameters.</summary>
sealed class PgStatement
{
    public StmtKind Kind;
    public string Sql;
    public List<string> Params = new();   // $1.. → T-SQL parameter names (with @)
    public string Name;                    // savepoint / transaction name for Save/Rollback
    public List<PgStatement> Then, Else;   // If: Sql is the condition (a SELECT giving 1 or 0)
    public string Inner;                   // Exec: the text run by EXEC sp_executesql
    public List<(string name, Tok value)> ExecArgs = new();
    public override string ToString() => Sql;
}

sealed class TranslateException : Exception { public TranslateException(string m) : base(m) { } }

static class Translator
{
    // ================================================================ tokenizer

    public static List<Tok> Tokenize(string sql)
    {
        var stack = new Stack<List<Tok>>();
        var cur = new List<Tok>();
        int i = 0, n = sql.Length;
        while (i < n)
        {
            char c = sql[i];
            if (char.IsWhiteSpace(c)) { i++; continue; }
            if (c == '-' && i + 1 < n && sql[i + 1] == '-') { while (i < n && sql[i] != '\n') i++; continue; }
            if (c == '/' && i + 1 < n && sql[i + 1] == '*')
            {
                int depth = 0;
                do
                {
                    if (i + 1 < n && sql[i] == '/' && sql[i + 1] == '*') { depth++; i += 2; }
                    else if (i + 1 < n && sql[i] == '*' && sql[i + 1] == '/') { depth--; i += 2; }
                    else i++;
                } while (depth > 0 && i < n);
                continue;
            }
            if (c == '(') { stack.Push(cur); cur = new List<Tok>(); i++; continue; }
            if (c == ')')
            {
                if (stack.Count == 0) throw new TranslateException("unbalanced ')'");
                var g = Tok.G(cur); cur = stack.Pop(); cur.Add(g); i++; continue;
            }
            if (c == '[') { cur.Add(new Tok(K.QId, Quoted(sql, ref i, ']'))); continue; }
            if (c == '"') { cur.Add(new Tok(K.QId, Quoted(sql, ref i, '"'))); continue; }
            if ((c == 'N' || c == 'n') && i + 1 < n && sql[i + 1] == '\'') { i++; cur.Add(new Tok(K.Str, Quoted(sql, ref i, '\''))); continue; }
            if (c == '\'') { cur.Add(new Tok(K.Str, Quoted(sql, ref i, '\''))); continue; }
            if (c == '0' && i + 1 < n && (sql[i + 1] == 'x' || sql[i + 1] == 'X'))
            {
                int s = i; i += 2; while (i < n && Uri.IsHexDigit(sql[i])) i++;
                cur.Add(new Tok(K.Hex, sql.Substring(s + 2, i - s - 2))); continue;
            }
            if (char.IsDigit(c) || (c == '.' && i + 1 < n && char.IsDigit(sql[i + 1])))
            {
                int s = i;
                while (i < n && (char.IsDigit(sql[i]) || sql[i] == '.')) i++;
                if (i < n && (sql[i] == 'e' || sql[i] == 'E') && i + 1 < n && (char.IsDigit(sql[i + 1]) || sql[i + 1] == '-' || sql[i + 1] == '+'))
                { i += 2; while (i < n && char.IsDigit(sql[i])) i++; }
                cur.Add(new Tok(K.Num, sql.Substring(s, i - s))); continue;
            }
            if (c == '@' || char.IsLetter(c) || c == '_' || c == '#')
            {
                int s = i; i++;
                if (c == '@' && i < n && sql[i] == '@') i++;
                while (i < n && (char.IsLetterOrDigit(sql[i]) || sql[i] == '_' || sql[i] == '$' || sql[i] == '#' || sql[i] == '@')) i++;
                string w = sql.Substring(s, i - s);
                cur.Add(new Tok(w.StartsWith("@@") ? K.Var : w.StartsWith("@") ? K.Param : K.Word, w));
                continue;
            }
            string two = i + 1 < n ? sql.Substring(i, 2) : "";
            if (two is "<>" or "<=" or ">=" or "!=" or "!<" or "!>" or "::") { cur.Add(new Tok(K.Op, two)); i += 2; continue; }
            cur.Add(new Tok(K.Op, c.ToString())); i++;
        }
        if (stack.Count > 0) throw new TranslateException("unbalanced '('");
        return cur;
    }

    static string Quoted(string sql, ref int i, char close)
    {
        var sb = new StringBuilder(); i++;
        while (true)
        {
            if (i >= sql.Length) throw new TranslateException("unterminated quoted text");
            if (sql[i] == close)
            {
                if (i + 1 < sql.Length && sql[i + 1] == close) { sb.Append(close); i += 2; continue; }
                i++; return sb.ToString();
            }
            sb.Append(sql[i++]);
        }
    }

    // ================================================================ emitter

    /// <summary>Writes tokens as PostgreSQL text; parameters become $n (registered in prms) when prms is given.</summary>
    public static string Emit(List<Tok> toks, List<string> prms)
    {
        var sb = new StringBuilder();
        EmitTo(sb, toks, prms);
        return sb.ToString();
    }

    static void EmitTo(StringBuilder sb, List<Tok> toks, List<string> prms)
    {
        Tok prev = null;
        foreach (var t in toks)
        {
            bool glue = prev != null && (prev.IsOp(".") || t.IsOp(".") || t.IsOp(",") || t.IsOp("::") || prev.IsOp("::")
                                         || (t.K == K.Group && prev.K == K.Word && !IsKeyword(prev.S)));
            if (sb.Length > 0 && !glue) sb.Append(' ');
            switch (t.K)
            {
                case K.QId: sb.Append('"').Append(t.S.Replace("\"", "\"\"")).Append('"'); break;
                case K.Str: sb.Append('\'').Append(t.S.Replace("'", "''")).Append('\''); break;
                case K.Hex: sb.Append("'\\x").Append(t.S.Length % 2 == 1 ? "0" + t.S : t.S).Append("'::bytea"); break;
                case K.Param:
                    if (prms == null) { sb.Append(t.S); break; }
                    int idx = prms.FindIndex(p => string.Equals(p, t.S, StringComparison.OrdinalIgnoreCase));
                    if (idx < 0) { prms.Add(t.S); idx = prms.Count - 1; }
                    sb.Append('$').Append(idx + 1);
                    break;
                case K.Group:
                    sb.Append('(');
                    var inner = new StringBuilder(); EmitTo(inner, t.Kids, prms);
                    sb.Append(inner).Append(')');
                    break;
                default: sb.Append(t.S); break;
            }
            prev = t;
        }
    }

    static readonly HashSet<string> Keywords = new(StringComparer.OrdinalIgnoreCase)
    {
        "SELECT","FROM","WHERE","AND","OR","NOT","IN","EXISTS","AS","ON","JOIN","LATERAL","VALUES","INTO","SET","LIMIT",
        "CASE","WHEN","THEN","ELSE","END","UNION","ALL","RETURNING","OVER","BY","IS","LIKE","ILIKE","ESCAPE","OFFSET","FETCH",
        "NEXT","ROWS","ONLY","DISTINCT","HAVING","GROUP","ORDER","INSERT","UPDATE","DELETE","WITH","EXCEPT","INTERSECT","TABLE"
    };
    static bool IsKeyword(string w) => Keywords.Contains(w);

    // ================================================================ statements

    static readonly HashSet<string> StartWords = new(StringComparer.OrdinalIgnoreCase)
    {
        "SELECT","INSERT","UPDATE","DELETE","DECLARE","SET","BEGIN","COMMIT","ROLLBACK","SAVE","USE","EXEC","EXECUTE",
        "PRINT","IF","WHILE","RETURN","TRUNCATE","CREATE","DROP","ALTER","GRANT","MERGE","WITH"
    };

    /// <summary>Splits a T-SQL batch into statements and translates each; EF's DML + "@@ROWCOUNT" SELECT pairs become one DML ... RETURNING.</summary>
    public static List<PgStatement> Translate(string sql) => TranslateAll(Split(Tokenize(sql)));

    static List<PgStatement> TranslateAll(List<List<Tok>> raw)
    {
        var result = new List<PgStatement>();
        List<Tok> lastDml = null; Dml lastInfo = null; PgStatement lastStmt = null;
        for (int k = 0; k < raw.Count; k++)
        {
            var s = raw[k];
            var first = s[0];
            string w = first.K == K.Word ? first.S.ToUpperInvariant() : "";
            switch (w)
            {
                // SQL Server executes SET, USE, DECLARE and PRINT, but here each becomes an empty
                // Ignore statement, so session options, database switches and declared variables
                // have no effect.
                case "SET": case "USE": case "DECLARE": case "PRINT":
                    result.Add(new PgStatement { Kind = StmtKind.Ignore, Sql = "" });
                    continue;
                case "BEGIN":
                    if (s.Count >= 2 && (s[1].Is("TRAN") || s[1].Is("TRANSACTION")))
                    { result.Add(new PgStatement { Kind = StmtKind.Begin }); continue; }
                    // SQL Server runs BEGIN ... END blocks, but here only BEGIN TRAN and BEGIN
                    // TRANSACTION are accepted and any other BEGIN throws.
                    throw new TranslateException("BEGIN ... END blocks are not supported");
                case "COMMIT":
                    result.Add(new PgStatement { Kind = StmtKind.Commit }); continue;
                case "ROLLBACK":
                    {
                        var nm = s.Skip(1).FirstOrDefault(t => !(t.Is("TRAN") || t.Is("TRANSACTION") || t.Is("WORK")));
                        result.Add(new PgStatement { Kind = StmtKind.Rollback, Name = nm?.S }); continue;
                    }
                case "SAVE":
                    result.Add(new PgStatement { Kind = StmtKind.Save, Name = s.Last().S }); continue;
                case "IF":
                    {
                        // IF <condition> <statement> [ELSE <statement>]
                        if (k + 1 >= raw.Count) throw new TranslateException("IF without a statement");
                        var st = new PgStatement { Kind = StmtKind.If };
                        var cond = new List<Tok> { Tok.W("SELECT"), Tok.W("CASE"), Tok.W("WHEN") };
                        cond.AddRange(s.Skip(1)); cond.AddRange(new[] { Tok.W("THEN"), Tok.W("1"), Tok.W("ELSE"), Tok.W("0"), Tok.W("END") });
                        st.Sql = Emit(Xlate(cond), st.Params);
                        var then = raw[++k];
                        bool hasElse = then[^1].Is("ELSE");
                        if (hasElse) then = then.Take(then.Count - 1).ToList();
                        st.Then = TranslateAll(new List<List<Tok>> { then });
                        st.Else = hasElse && k + 1 < raw.Count ? TranslateAll(new List<List<Tok>> { raw[++k] }) : new List<PgStatement>();
                        result.Add(st);
                        lastDml = null;
                        continue;
                    }
                case "EXEC": case "EXECUTE":
                    result.Add(Exec(s)); lastDml = null; continue;
            }
            // SQL Server evaluates @@ROWCOUNT itself, but here the SELECT is dropped and its
            // column list is folded into the preceding DML. A no-op EF update is replaced by a
            // plain SELECT of the target row.
            if (w == "SELECT" && ContainsVar(s, "@@ROWCOUNT") && lastDml != null)
            {
                // EF: INSERT/UPDATE followed by "SELECT <computed cols> FROM ... WHERE @@ROWCOUNT > 0 AND <key>"
                var cols = SelectList(s);
                StripQualifiers(cols);
                List<Tok> merged;
                if (lastInfo.NoopUpdateWhere != null)
                {
                    merged = new List<Tok> { Tok.W("SELECT") };
                    merged.AddRange(cols); merged.Add(Tok.W("FROM")); merged.AddRange(lastInfo.Target);
                    merged.Add(Tok.W("WHERE")); merged.AddRange(lastInfo.NoopUpdateWhere);
                    lastStmt.Kind = StmtKind.Select;
                }
                else
                {
                    merged = new List<Tok>(lastDml) { Tok.W("RETURNING") };
                    merged.AddRange(cols);
                }
                lastStmt.Params.Clear();
                lastStmt.Sql = Emit(Xlate(merged), lastStmt.Params);
                lastDml = null;
                continue;
            }
            {
                var st = new PgStatement();
                List<Tok> toks = s;
                Dml info = null;
                switch (w)
                {
                    case "SELECT": case "WITH": st.Kind = StmtKind.Select; break;
                    case "INSERT": st.Kind = StmtKind.Insert; toks = Insert(s, out info); break;
                    case "UPDATE": st.Kind = StmtKind.Update; toks = Update(s, out info); break;
                    case "DELETE": st.Kind = StmtKind.Delete; toks = Delete(s); break;
                    default: st.Kind = StmtKind.Other; break;
                }
                // SQL Server allows @@ROWCOUNT in any statement, but here it is rejected
                // everywhere except the EF result select merged above.
                if (ContainsVar(toks, "@@ROWCOUNT")) throw new TranslateException("@@ROWCOUNT is only supported in EF's DML result selects");
                st.Sql = info?.NoopUpdateWhere != null ? "" : Emit(Xlate(toks), st.Params);
                if (info?.NoopUpdateWhere != null) st.Kind = StmtKind.Ignore;
                result.Add(st);
                (lastDml, lastInfo, lastStmt) = info != null ? (toks, info, st) : (null, null, null);
            }
        }
        return result;
    }

    /// <summary>EXEC sp_executesql N'text', N'declarations', @inner = @outer | literal, ...</summary>
    static PgStatement Exec(List<Tok> s)
    {
        int i = 1;
        var proc = ObjectName(s, ref i);
        // SQL Server runs any procedure named by EXEC inside a batch, but here only sp_executesql
        // is accepted and other procedures throw.
        if (proc.Count == 0 || !proc[^1].S.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase))
            throw new TranslateException("EXEC of a procedure inside a batch is not supported; call it as an RPC (CommandType.StoredProcedure)");
        var args = Args(s.Skip(i).ToList());
        if (args.Count == 0 || args[0].Count != 1 || args[0][0].K != K.Str) throw new TranslateException("EXEC sp_executesql needs a string statement");
        var st = new PgStatement { Kind = StmtKind.Exec, Inner = args[0][0].S };
        foreach (var a in args.Skip(2))
        {
            // Each sp_executesql value after the declarations must be written as @name = value
            // with a parameter, string or number. Any other form, including a bare value with no
            // name, throws here.
            if (a.Count == 3 && a[0].K == K.Param && a[1].IsOp("=") && a[2].K is K.Param or K.Str or K.Num) st.ExecArgs.Add((a[0].S, a[2]));
            else throw new TranslateException("EXEC sp_executesql arguments must be @name = @param or a literal");
        }
        return st;
    }

    static List<List<Tok>> Split(List<Tok> toks)
    {
        var res = new List<List<Tok>>();
        var cur = new List<Tok>();
        bool updateNeedsSet = false, insertNeedsValues = false;
        for (int i = 0; i < toks.Count; i++)
        {
            var t = toks[i];
            if (t.IsOp(";")) { if (cur.Count > 0) res.Add(cur); cur = new List<Tok>(); continue; }
            if (cur.Count > 0 && t.K == K.Word && StartWords.Contains(t.S))
            {
                var prev = cur[^1];
                bool start = true;
                string w = t.S.ToUpperInvariant();
                if (w == "SELECT" && (prev.Is("UNION") || prev.Is("ALL") || prev.Is("EXCEPT") || prev.Is("INTERSECT") || insertNeedsValues || cur[0].Is("WITH"))) start = false;
                if (w == "SET" && updateNeedsSet) { start = false; updateNeedsSet = false; }
                if (w == "UPDATE" && prev.Is("FOR")) start = false;
                if (w == "WITH" && i + 1 < toks.Count && toks[i + 1].K == K.Group) start = false; // table hint
                if (w == "DELETE" && prev.Is("ON")) start = false;
                if (start) { res.Add(cur); cur = new List<Tok>(); }
            }
            if (cur.Count == 0)
            {
                updateNeedsSet = t.Is("UPDATE");
                insertNeedsValues = t.Is("INSERT");
            }
            if (insertNeedsValues && (t.Is("VALUES") || t.Is("SELECT") && cur.Count > 0)) insertNeedsValues = false;
            cur.Add(t);
        }
        if (cur.Count > 0) res.Add(cur);
        return res;
    }

    sealed class Dml { public List<Tok> Target; public List<Tok> NoopUpdateWhere; }

    static bool ContainsVar(List<Tok> toks, string v) =>
        toks.Any(t => (t.K == K.Var && t.S.Equals(v, StringComparison.OrdinalIgnoreCase)) || (t.K == K.Group && ContainsVar(t.Kids, v)));

    /// <summary>Reads a (possibly qualified) object name starting at i; drops a database part.</summary>
    static List<Tok> ObjectName(List<Tok> s, ref int i)
    {
        var parts = new List<Tok>(); // [db, schema, obj] / [db, null, obj] / [schema, obj] / [obj]
        while (i < s.Count && (s[i].IsName || s[i].K == K.Param))
        {
            parts.Add(s[i++]);
            if (i < s.Count && s[i].IsOp(".")) { i++; while (i < s.Count && s[i].IsOp(".")) { i++; parts.Add(null); } }
            else break;
        }
        var res = new List<Tok>();
        if (parts.Count >= 2 && parts[^2] != null) { res.Add(parts[^2]); res.Add(new Tok(K.Op, ".")); }
        if (parts.Count > 0) res.Add(parts[^1]);
        return res;
    }

    static List<Tok> Insert(List<Tok> s, out Dml info)
    {
        int i = 1;
        if (i < s.Count && s[i].Is("INTO")) i++;
        var target = ObjectName(s, ref i);
        var res = new List<Tok> { Tok.W("INSERT"), Tok.W("INTO") };
        res.AddRange(target);
        if (i < s.Count && s[i].K == K.Group) res.Add(s[i++]);
        List<Tok> returning = null;
        if (i < s.Count && s[i].Is("OUTPUT"))
        {
            int j = i + 1;
            var cols = new List<Tok>();
            while (j < s.Count && !s[j].Is("INTO") && !s[j].Is("VALUES") && !s[j].Is("SELECT") && !s[j].Is("DEFAULT")) cols.Add(s[j++]);
            if (j < s.Count && s[j].Is("INTO")) { j++; ObjectName(s, ref j); if (j < s.Count && s[j].K == K.Group) j++; }
            else { StripQualifiers(cols); returning = cols; }
            i = j;
        }
        res.AddRange(s.Skip(i));
        if (returning != null) { res.Add(Tok.W("RETURNING")); res.AddRange(returning); }
        info = new Dml { Target = target };
        return res;
    }

    static List<Tok> Update(List<Tok> s, out Dml info)
    {
        int i = 1;
        var target = ObjectName(s, ref i);
        var res = new List<Tok> { Tok.W("UPDATE") };
        res.AddRange(target);
        info = new Dml { Target = target };
        if (i < s.Count && s[i].Is("SET") && i + 1 < s.Count && s[i + 1].K == K.Param && s.Count > i + 2 && s[i + 2].IsOp("="))
        {
            // EF's "UPDATE t SET @p = 0 WHERE ..." (no columns to write; only re-reads computed values)
            int w = s.FindIndex(i, t => t.Is("WHERE"));
            info.NoopUpdateWhere = w < 0 ? new List<Tok> { Tok.W("true") } : s.Skip(w + 1).ToList();
        }
        res.AddRange(s.Skip(i));
        return res;
    }

    static List<Tok> Delete(List<Tok> s)
    {
        int i = 1;
        if (i < s.Count && s[i].Is("FROM")) i++;
        var target = ObjectName(s, ref i);
        var res = new List<Tok> { Tok.W("DELETE"), Tok.W("FROM") };
        res.AddRange(target);
        res.AddRange(s.Skip(i));
        return res;
    }

    static List<Tok> SelectList(List<Tok> s)
    {
        int from = s.FindIndex(t => t.Is("FROM"));
        return s.Skip(1).Take((from < 0 ? s.Count : from) - 1).ToList();
    }

    /// <summary>"t.[col]" / "inserted.[col]" → "[col]" (RETURNING takes bare column names).</summary>
    static void StripQualifiers(List<Tok> toks)
    {
        for (int i = toks.Count - 2; i >= 0; i--)
            if (toks[i].IsName && toks[i + 1].IsOp(".") && (i == 0 || !toks[i - 1].IsOp(".")))
                toks.RemoveRange(i, 2);
    }

    // ================================================================ expression-level rewrites

    static readonly Dictionary<string, string> DateUnits = new(StringComparer.OrdinalIgnoreCase)
    {
        ["yy"] = "year", ["yyyy"] = "year", ["qq"] = "quarter", ["q"] = "quarter", ["mm"] = "month", ["m"] = "month",
        ["dy"] = "dayofyear", ["y"] = "dayofyear", ["dd"] = "day", ["d"] = "day", ["wk"] = "week", ["ww"] = "week",
        ["dw"] = "weekday", ["hh"] = "hour", ["mi"] = "minute", ["n"] = "minute", ["ss"] = "second", ["s"] = "second",
        ["ms"] = "millisecond", ["mcs"] = "microsecond", ["ns"] = "nanosecond"
    };

    /// <summary>Rewrites one level of tokens (and, recursively, its groups).</summary>
    public static List<Tok> Xlate(List<Tok> s)
    {
        var o = new List<Tok>();
        for (int i = 0; i < s.Count; i++)
        {
            var t = s[i];
            Tok next = i + 1 < s.Count ? s[i + 1] : null;
            if (t.K == K.Group) { o.Add(Tok.G(Xlate(t.Kids))); continue; }
            if (t.K == K.Var)
            {
                string v = t.S.ToUpperInvariant();
                // @@TRANCOUNT always becomes 0, whereas SQL Server reports the current transaction
                // nesting depth. @@VERSION returns the PostgreSQL version text rather than SQL
                // Server's. Any other @@ variable throws.
                o.AddRange(v switch
                {
                    "@@IDENTITY" => new[] { Tok.W("lastval"), Tok.G(new()) },
                    "@@VERSION" => new[] { Tok.W("version"), Tok.G(new()) },
                    "@@SPID" => new[] { Tok.W("pg_backend_pid"), Tok.G(new()) },
                    "@@TRANCOUNT" => new[] { Tok.W("0") },
                    _ => throw new TranslateException($"{t.S} is not supported")
                });
                continue;
            }
            // [db]..[obj] and [db].[schema].[obj]: drop the database part
            if (t.IsName && next != null && next.IsOp(".") && i + 2 < s.Count && s[i + 2].IsOp(".")) { i += 2; continue; }
            if (t.IsName && next != null && next.IsOp(".") && i + 4 < s.Count && s[i + 2].IsName && s[i + 3].IsOp(".") && s[i + 4].IsName
                && (i == 0 || !s[i - 1].IsOp(".")) && (i + 5 >= s.Count || !s[i + 5].IsOp(".")) && IsFromContext(o))
            { i += 1; continue; }
            // SQL Server's database list (SqlConnection.GetSchema("Databases"), EF's existence check) from pg_database
            if (t.IsName && IsFromContext(o) && (t.S.Equals("sysdatabases", StringComparison.OrdinalIgnoreCase)
                || (t.S.Equals("sys", StringComparison.OrdinalIgnoreCase) && next != null && next.IsOp(".") && i + 2 < s.Count && s[i + 2].S.Equals("databases", StringComparison.OrdinalIgnoreCase))))
            {
                bool sys = !t.S.Equals("sysdatabases", StringComparison.OrdinalIgnoreCase);
                if (sys) i += 2;
                o.AddRange(Tokenize(sys
                    ? "(select d.datname::text as name, d.oid::int as database_id, pg_postmaster_start_time()::timestamp(3) as create_date from pg_database d where not d.datistemplate)"
                    : "(select d.datname::text as name, (row_number() over (order by d.oid))::smallint as dbid, pg_postmaster_start_time()::timestamp(3) as crdate from pg_database d where not d.datistemplate)"));
                var after = i + 1 < s.Count ? s[i + 1] : null;
                if (after == null || !(after.Is("AS") || (after.IsName && !IsKeyword(after.S) && !StartWords.Contains(after.S))))
                { o.Add(Tok.W("AS")); o.Add(new Tok(K.QId, sys ? "databases" : "sysdatabases")); }
                continue;
            }
            if (t.K != K.Word) { o.Add(t); continue; }
            string u = t.S.ToUpperInvariant();
            // a bare table name keeps its case, as in SQL Server (FROM dbo.Items → FROM "dbo"."Items")
            var ctx = o.Count >= 2 && o[^1].IsOp(".") && o[^2].K == K.QId ? o.Take(o.Count - 2).ToList() : o;
            if (!IsKeyword(u) && IsFromContext(ctx) && (ctx == o || o[^1].IsOp(".")) && (next?.K != K.Group || ctx[^1].Is("INTO")))
            { o.Add(new Tok(K.QId, t.S)); continue; }
            if (next != null && next.K == K.Group && !IsKeyword(u))
            {
                if (FunctionCall(u, next, i + 2 < s.Count ? s[i + 2] : null, o)) { i++; continue; }
            }
            switch (u)
            {
                // This applies to every LIKE, whatever the collation of the column or database, so
                // a case-sensitive collation that SQL Server would honour is ignored here.
                case "LIKE": o.Add(Tok.W("ILIKE")); continue; // SQL Server's default collation is case-insensitive
                case "ASC": case "DESC": // SQL Server sorts NULLs as the lowest values
                    o.AddRange(new[] { t, Tok.W("NULLS"), Tok.W(u == "ASC" ? "FIRST" : "LAST") }); continue;
                case "CURRENT_TIMESTAMP": o.Add(Tok.W("LOCALTIMESTAMP")); continue;
                case "WITH" when next?.K == K.Group && next.Kids.All(k => k.K == K.Word || k.IsOp(",")): i++; continue; // table hints
                case "CROSS" when next != null && next.Is("APPLY"):
                    o.Add(Tok.W("CROSS")); o.Add(Tok.W("JOIN")); o.Add(Tok.W("LATERAL")); i++; continue;
                case "OUTER" when next != null && next.Is("APPLY"):
                    {
                        o.Add(Tok.W("LEFT")); o.Add(Tok.W("JOIN")); o.Add(Tok.W("LATERAL")); i += 2;
                        if (i < s.Count) o.Add(s[i].K == K.Group ? Tok.G(Xlate(s[i].Kids)) : s[i]);
                        if (i + 1 < s.Count && s[i + 1].Is("AS")) { o.Add(s[++i]); }
                        if (i + 1 < s.Count && s[i + 1].IsName) o.Add(s[++i]);
                        o.Add(Tok.W("ON")); o.Add(Tok.W("true"));
                        continue;
                    }
            }
            o.Add(t);
        }
        return TopToLimit(o);
    }

    static bool IsFromContext(List<Tok> o) => o.Count > 0 && (o[^1].Is("FROM") || o[^1].Is("JOIN") || o[^1].Is("INTO") || o[^1].Is("UPDATE"));

    static List<List<Tok>> Args(List<Tok> kids)
    {
        var res = new List<List<Tok>> { new() };
        foreach (var k in kids) { if (k.IsOp(",")) res.Add(new()); else res[^1].Add(k); }
        return res;
    }

    static List<Tok> Join(List<List<Tok>> args)
    {
        var r = new List<Tok>();
        for (int i = 0; i < args.Count; i++) { if (i > 0) r.Add(new Tok(K.Op, ",")); r.AddRange(args[i]); }
        return r;
    }

    /// <summary>Function-call rewrites; returns false when the call is kept as it is.</summary>
    static bool FunctionCall(string name, Tok group, Tok after, List<Tok> o)
    {
        var args = Args(group.Kids);
        switch (name)
        {
            case "CAST": case "TRY_CAST":
                {
                    var kids = Xlate(group.Kids);
                    int a = kids.FindLastIndex(k => k.Is("AS"));
                    if (a < 0) return false;
                    var type = MapType(kids.Skip(a + 1).ToList());
                    o.Add(Tok.W("CAST")); o.Add(Tok.G(kids.Take(a + 1).Concat(type).ToList()));
                    return true;
                }
            case "CONVERT": case "TRY_CONVERT":
                {
                    if (args.Count < 2) return false;
                    var type = MapType(args[0]);
                    if (args.Count == 3 && args[2].Count == 1 && args[2][0].S == "102")
                    {   // style 102 (yyyy.mm.dd), as in EF's TruncateTime: convert(datetime2, convert(varchar(255), x, 102), 102)
                        bool toText = type.Count > 0 && (type[0].Is("text") || type[0].Is("varchar") || type[0].Is("char"));
                        o.AddRange(toText ? new[] { Tok.W("to_char"), Tok.G(Xlate(args[1]).Append(new Tok(K.Op, ",")).Append(new Tok(K.Str, "YYYY.MM.DD")).ToList()) }
                                          : new[] { Tok.W("CAST"), Tok.G(new List<Tok> { Tok.W("to_timestamp"), Tok.G(Xlate(args[1]).Append(new Tok(K.Op, ",")).Append(new Tok(K.Str, "YYYY.MM.DD")).ToList()), Tok.W("AS") }.Concat(type).ToList()) });
                        return true;
                    }
                    o.Add(Tok.W("CAST")); o.Add(Tok.G(Xlate(args[1]).Append(Tok.W("AS")).Concat(type).ToList()));
                    return true;
                }
            case "ISNULL": o.Add(Tok.W("COALESCE")); o.Add(Tok.G(Xlate(group.Kids))); return true;
            case "OBJECT_ID" when args.Count == 1 && args[0].Count == 1 && args[0][0].K == K.Str:
                {
                    var parts = args[0][0].S.Split('.').Select(p => p.Trim('[', ']', '"')).ToList();
                    string obj = parts[^1], schema = parts.Count >= 2 && parts[^2] != "" ? parts[^2] : null;
                    // SQL Server returns the real object id, but here OBJECT_ID of sysdatabases or
                    // sys.databases gives the fixed value 1. Other names are looked up through
                    // to_regclass instead of SQL Server's catalog.
                    if (obj.Equals("sysdatabases", StringComparison.OrdinalIgnoreCase) || (obj.Equals("databases", StringComparison.OrdinalIgnoreCase) && schema == "sys"))
                    { o.Add(Tok.W("1")); return true; }
                    string reg = (schema != null ? "\"" + schema.Replace("\"", "\"\"") + "\"." : "") + "\"" + obj.Replace("\"", "\"\"") + "\"";
                    o.AddRange(Tokenize($"to_regclass('{reg.Replace("'", "''")}')::oid::int"));
                    return true;
                }
            case "SERVERPROPERTY" when args.Count == 1 && args[0].Count == 1 && args[0][0].K == K.Str:
                {
                    // SQL Server reports the actual server's values and more property names, but
                    // here six property names return fixed strings and every other name returns
                    // NULL.
                    string v = args[0][0].S.ToLowerInvariant() switch
                    {
                        "engineedition" => "3", "productversion" => "11.0.3128.0", "edition" => "Standard Edition",
                        "productlevel" => "RTM", "servername" => "SQLSTANDIN", "collation" => "SQL_Latin1_General_CP1_CI_AS", _ => null
                    };
                    o.Add(v == null ? Tok.W("NULL") : new Tok(K.Str, v));
                    return true;
                }
            case "COUNT":
                if (after != null && after.Is("OVER")) return false;
                o.Add(Tok.W("CAST"));
                o.Add(Tok.G(new List<Tok> { Tok.W("COUNT"), Tok.G(Xlate(group.Kids)), Tok.W("AS"), Tok.W("int") }));
                return true;
            case "COUNT_BIG": o.Add(Tok.W("COUNT")); o.Add(Tok.G(Xlate(group.Kids))); return true;
            case "SUM": o.Add(Tok.W("tsql_sum")); o.Add(Tok.G(Xlate(group.Kids))); return true;
            case "NEWID": o.Add(Tok.W("gen_random_uuid")); o.Add(Tok.G(new())); return true;
            // PostgreSQL's lastval returns the value most recently produced by nextval anywhere in
            // the session. SCOPE_IDENTITY, by contrast, is limited to identity values inserted in
            // the current scope, so a trigger's insert can change the result here but not in SQL
            // Server.
            case "SCOPE_IDENTITY": o.Add(Tok.W("lastval")); o.Add(Tok.G(new())); return true;
            case "DATEPART": case "DATEADD": case "DATEDIFF": case "DATENAME": case "DATEDIFF_BIG":
                {
                    if (args.Count < 2 || args[0].Count != 1 || !args[0][0].IsName) return false;
                    string unit = DateUnits.TryGetValue(args[0][0].S, out var un) ? un : args[0][0].S.ToLowerInvariant();
                    var rest = args.Skip(1).Select(Xlate).ToList();
                    rest.Insert(0, new List<Tok> { new Tok(K.Str, unit) });
                    o.Add(Tok.W(name == "DATEDIFF_BIG" ? "datediff" : name.ToLowerInvariant())); o.Add(Tok.G(Join(rest)));
                    return true;
                }
        }
        return false;
    }

    /// <summary>T-SQL type name (+ its group) → PostgreSQL type tokens.</summary>
    static List<Tok> MapType(List<Tok> t)
    {
        if (t.Count == 0 || t[0].K is not (K.Word or K.QId)) return t;
        string n = t[0].S.ToLowerInvariant();
        var g = t.Count > 1 && t[1].K == K.Group ? t[1] : null;
        bool max = g != null && g.Kids.Count == 1 && g.Kids[0].Is("max");
        List<Tok> W(string s) => s.Split(' ').Select(Tok.W).ToList();
        return n switch
        {
            "bit" => W("boolean"),
            "tinyint" => W("tinyint"),
            "datetime" or "datetime2" or "smalldatetime" => W("timestamp"),
            "datetimeoffset" => W("timestamptz"),
            "float" => W("double precision"),
            "money" => W("numeric(19,4)"),
            "smallmoney" => W("numeric(10,4)"),
            "uniqueidentifier" => W("uuid"),
            "varbinary" or "binary" or "image" or "rowversion" or "timestamp" => W("bytea"),
            "ntext" or "text" or "sql_variant" or "sysname" => W("text"),
            "nvarchar" or "varchar" => max || g == null ? W("text") : new List<Tok> { Tok.W("varchar"), g },
            "nchar" or "char" => g == null ? W("char") : new List<Tok> { Tok.W("char"), g },
            "decimal" or "numeric" => g == null ? W("numeric(18,0)") : new List<Tok> { Tok.W("numeric"), g },
            "time" => W("time"),
            _ => t
        };
    }

    /// <summary>SELECT [DISTINCT] TOP (n) ... → SELECT [DISTINCT] ... LIMIT n, at this level.</summary>
    static List<Tok> TopToLimit(List<Tok> o)
    {
        for (int i = 0; i < o.Count; i++)
        {
            if (!o[i].Is("SELECT")) continue;
            int j = i + 1;
            if (j < o.Count && (o[j].Is("DISTINCT") || o[j].Is("ALL"))) j++;
            if (j + 1 >= o.Count || !o[j].Is("TOP")) continue;
            var limit = o[j + 1];
            // SQL Server supports TOP ... PERCENT and TOP ... WITH TIES, but here both throw
            // instead of being translated.
            if (j + 2 < o.Count && (o[j + 2].Is("PERCENT") || o[j + 2].Is("WITH"))) throw new TranslateException("TOP ... PERCENT / WITH TIES is not supported");
            o.RemoveRange(j, 2);
            int end = i + 1;
            while (end < o.Count && !o[end].Is("UNION") && !o[end].Is("EXCEPT") && !o[end].Is("INTERSECT") && !o[end].Is("RETURNING")) end++;
            var lim = new List<Tok> { Tok.W("LIMIT"), limit };
            bool inUnion = (end < o.Count && !o[end].Is("RETURNING")) || (i > 0 && (o[i - 1].Is("UNION") || o[i - 1].Is("ALL") || o[i - 1].Is("EXCEPT") || o[i - 1].Is("INTERSECT")));
            if (inUnion)
            {
                var branch = o.GetRange(i, end - i); branch.AddRange(lim);
                o.RemoveRange(i, end - i); o.Insert(i, Tok.G(branch));
            }
            else o.InsertRange(end, lim);
        }
        return o;
    }
}
