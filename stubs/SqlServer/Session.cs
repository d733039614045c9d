// A stand-in for SQL Server used by this project's tests and example: it speaks TDS 7.4 to SqlClient
// and translates every statement and procedure call to PostgreSQL.
// This file: one client session — login, SQL batches, RPCs (stored procedures and sp_executesql),
// transactions, and the conversion of PostgreSQL results into TDS result sets.
using System.Data;
using System.Net.Sockets;
using System.Text;
using Npgsql;
using Npgsql.Schema;
using NpgsqlTypes;

namespace SqlServerStandIn;

sealed class Options { public int Port; public string PgHost = "127.0.0.1"; public int PgPort = 5432; public bool Log; }

sealed class RpcParam
{
    public string Name; public byte Status; public TdsType Type; public object Value; public int Ordinal;
    public bool IsOutput => (Status & 0x01) != 0;
    public bool IsDefault => (Status & 0x02) != 0;   // sent without a value: the procedure's default applies
    public string Bare => Name.TrimStart('@');
}

/// <summary>A PostgreSQL function standing for a stored procedure.</summary>
sealed class PgFunction
{
    public string QName, RetType;
    public List<(string name, char mode, string type, string typname)> Args = new();
    public List<string> ResultTypnames = new(); // declared types of the result columns
    public bool HasOutColumns => Args.Any(a => a.mode is 'o' or 'b' or 't');
}

sealed class ResultSet { public List<NpgsqlDbColumn> Cols; public List<object[]> Rows = new(); public List<string> Declared; }

sealed class SqlError : Exception { public int Number; public SqlError(int number, string msg) : base(msg) { Number = number; } }

sealed class Session
{
    readonly TcpClient client; readonly Options opt; readonly Stream stream; readonly int id;
    int packetSize = 4096;
    NpgsqlConnection pg; NpgsqlTransaction tx; long txId; static long txCounter;
    readonly Dictionary<string, PgFunction> functions = new(StringComparer.OrdinalIgnoreCase);
    readonly Dictionary<uint, HashSet<short>> tinyintColumns = new();

    public Session(TcpClient c, Options o, int id) { client = c; opt = o; stream = c.GetStream(); this.id = id; }

    void Log(string what, string text) { if (opt.Log) Console.Error.WriteLine($"[{id}] {what}: {text}"); }

    static bool IsIo(Exception e) => e is IOException or SocketException or ObjectDisposedException;

    public void Run()
    {
        try { Loop(); }
        catch (Exception e) when (IsIo(e)) { }
        catch (Exception e) { Console.Error.WriteLine($"[{id}] session ended: {e}"); }
        finally { try { pg?.Dispose(); } catch { } client.Dispose(); }
    }

    void Loop()
    {
        while (Tds.ReadMessage(stream) is (byte type, byte status, byte[] data))
        {
            if ((status & 0x18) != 0 && tx != null) { try { tx.Rollback(); } catch { } tx = null; } // pooled connection reset
            var w = new TdsWriter();
            try
            {
                switch (type)
                {
                    case Tds.PKT_PRELOGIN: Tds.SendMessage(stream, Tds.PKT_RESPONSE, Prelogin(), packetSize); continue;
                    case Tds.PKT_LOGIN7: if (!Login(data)) return; continue;
                    case Tds.PKT_SQLBATCH:
                        var r = new TdsReader(data); r.SkipAllHeaders();
                        string sql = r.Unicode(r.Remaining / 2);
                        Log("batch", sql);
                        RunText(sql, new List<RpcParam>(), w, Tds.TOK_DONE);
                        break;
                    case Tds.PKT_RPC: Rpc(data, w); break;
                    case Tds.PKT_TM: Tm(data, w); break;
                    // Requests run to completion before the next message is read, so an attention
                    // only gets its acknowledgement here and cancels nothing, unlike SQL Server,
                    // which stops the running request.
                    case Tds.PKT_ATTENTION: w.Done(Tds.TOK_DONE, Tds.DONE_ATTN, 0, 0); break;
                    default: throw new SqlError(50000, $"TDS message type 0x{type:X2} is not supported by the SQL Server stand-in");
                }
            }
            catch (Exception e) when (!IsIo(e))
            {
                WriteError(w, e, null);
                w.Done(Tds.TOK_DONE, Tds.DONE_ERROR, 0, 0);
            }
            if (!w.FinishDone() && type != Tds.PKT_RPC) w.Done(Tds.TOK_DONE, 0, 0, 0);
            Tds.SendMessage(stream, Tds.PKT_RESPONSE, w.ToArray(), packetSize);
        }
    }

    // ================================================================ login

    static byte[] Prelogin()
    {
        // VERSION, ENCRYPTION = ENCRYPT_NOT_SUP (everything, login included, stays plain), INSTOPT, THREADID, MARS
        var opts = new (byte token, byte[] data)[]
        {
            (0, new byte[] { 11, 0, 0x0C, 0x38, 0, 0 }), (1, new byte[] { 0x02 }), (2, new byte[] { 0 }), (3, new byte[0]), (4, new byte[] { 0 })
        };
        var ms = new MemoryStream();
        int off = opts.Length * 5 + 1;
        foreach (var (t, d) in opts) { ms.Write(new[] { t, (byte)(off >> 8), (byte)off, (byte)(d.Length >> 8), (byte)d.Length }); off += d.Length; }
        ms.WriteByte(0xFF);
        foreach (var (_, d) in opts) ms.Write(d);
        return ms.ToArray();
    }

    bool Login(byte[] data)
    {
        string Field(int at, bool password = false)
        {
            int off = BitConverter.ToUInt16(data, at), len = BitConverter.ToUInt16(data, at + 2);
            var b = new byte[len * 2]; Array.Copy(data, off, b, 0, b.Length);
            if (password) for (int i = 0; i < b.Length; i++) { int x = b[i] ^ 0xA5; b[i] = (byte)(((x & 0x0F) << 4) | (x >> 4)); }
            return Encoding.Unicode.GetString(b);
        }
        string user = Field(40), database = Field(68);
        int pkt = BitConverter.ToInt32(data, 8);
        if (pkt >= 512 && pkt <= 32767) packetSize = pkt;
        Log("login", $"user={user} database={database} packet={packetSize}");
        var w = new TdsWriter();
        try
        {
            // There is no master database here: an empty name or master opens the PostgreSQL
            // database postgres, though the reply below still names master.
            pg = new NpgsqlConnection(new NpgsqlConnectionStringBuilder
            {
                Host = opt.PgHost, Port = opt.PgPort, Username = user, Password = Field(44, true),
                Database = database == "" || database.Equals("master", StringComparison.OrdinalIgnoreCase) ? "postgres" : database,
                Pooling = false, SearchPath = "dbo, public", CommandTimeout = 0, IncludeErrorDetail = true, Enlist = false,
                ApplicationName = "sqlserver-standin",
                Timezone = TimeZoneInfo.Local.Id.Contains('/') ? TimeZoneInfo.Local.Id : null // GETDATE() = the clients' local time
            }.ConnectionString);
            pg.Open();
        }
        catch (Exception e)
        {
            Log("login failed", e.Message);
            // always 18456: SqlClient treats SQL Server's 4060 (no such database) as transient and retries for 10 s
            bool noDb = e is PostgresException { SqlState: "3D000" };
            w.Message(true, 18456, 14, (noDb ? $"Cannot open database \"{database}\" requested by the login. " : "") + $"Login failed for user '{user}'.");
            w.Done(Tds.TOK_DONE, Tds.DONE_ERROR, 0, 0);
            Tds.SendMessage(stream, Tds.PKT_RESPONSE, w.ToArray(), packetSize);
            return false;
        }
        string db = database == "" ? "master" : database;
        w.EnvChange(1, db, "master");
        w.EnvChangeBinary(7, Tds.Collation, Array.Empty<byte>());
        w.EnvChange(2, "us_english", "");
        w.LoginAck("Microsoft SQL Server");
        w.EnvChange(4, packetSize.ToString(), "4096");
        w.Done(Tds.TOK_DONE, 0, 0, 0);
        Tds.SendMessage(stream, Tds.PKT_RESPONSE, w.ToArray(), packetSize);
        return true;
    }

    // ================================================================ transactions

    void Begin(TdsWriter w, IsolationLevel iso = IsolationLevel.ReadCommitted)
    {
        if (tx != null) throw new SqlError(50000, "a transaction is already open (the SQL Server stand-in does not nest transactions)");
        tx = pg.BeginTransaction(iso);
        txId = Interlocked.Increment(ref txCounter);
        w.EnvChangeBinary(8, BitConverter.GetBytes(txId), Array.Empty<byte>());
    }

    void End(TdsWriter w, bool commit, string savepoint = null)
    {
        if (tx == null) return;
        if (!string.IsNullOrEmpty(savepoint)) { tx.Rollback(savepoint); return; }
        try { if (commit) tx.Commit(); else tx.Rollback(); }
        finally { tx.Dispose(); tx = null; w.EnvChangeBinary(commit ? (byte)9 : (byte)10, Array.Empty<byte>(), BitConverter.GetBytes(txId)); }
    }

    void Save(string name)
    {
        if (tx == null) throw new SqlError(628, "Cannot issue SAVE TRANSACTION when there is no active transaction.");
        tx.Save(name);
    }

    /// <summary>Transaction manager request: 5 begin, 7 commit, 8 rollback, 9 save.</summary>
    void Tm(byte[] data, TdsWriter w)
    {
        var r = new TdsReader(data); r.SkipAllHeaders();
        int type = r.UShort();
        Log("tm", type.ToString());
        // Read uncommitted and any unknown level run as read committed, and snapshot (5) as
        // repeatable read, where SQL Server keeps each level as requested.
        IsolationLevel Iso(byte b) => b switch { 3 or 5 => IsolationLevel.RepeatableRead, 4 => IsolationLevel.Serializable, _ => IsolationLevel.ReadCommitted };
        switch (type)
        {
            case 5: Begin(w, Iso(r.Byte())); break;
            case 7: case 8:
                string name = r.BVarChar();
                End(w, type == 7, type == 8 ? name : null);
                if ((r.Byte() & 1) != 0) Begin(w, Iso(r.Remaining > 0 ? r.Byte() : (byte)2)); // and begin a new one
                break;
            case 9: Save(r.BVarChar()); break;
            default: throw new SqlError(50000, $"transaction manager request {type} is not supported by the SQL Server stand-in");
        }
        w.Done(Tds.TOK_DONE, 0, 0, 0);
    }

    // ================================================================ statements (SQL batches, sp_executesql)

    /// <summary>Translates and runs a T-SQL text; false after an error.</summary>
    bool RunText(string sql, List<RpcParam> prms, TdsWriter w, byte doneToken)
    {
        List<PgStatement> stmts;
        try { stmts = Translator.Translate(sql); }
        catch (TranslateException e)
        {
            Console.Error.WriteLine($"[{id}] cannot translate: {e.Message}: {sql}");
            // A statement the translator cannot handle fails with 102, SQL Server's syntax error
            // number, even when SQL Server itself would run it.
            w.Message(true, 102, 15, $"The SQL Server stand-in cannot translate this statement: {e.Message}. Statement: {sql}");
            w.Done(doneToken, Tds.DONE_ERROR | Tds.DONE_MORE, 0, 0);
            return false;
        }
        return stmts.All(st => RunStatement(st, prms, w, doneToken));
    }

    bool RunStatement(PgStatement st, List<RpcParam> prms, TdsWriter w, byte doneToken)
    {
        if (st.Kind != StmtKind.Ignore) Log("pg", st.Kind + " " + st.Sql);
        RpcParam Find(string name) => prms.FirstOrDefault(x => string.Equals(x.Name, name, StringComparison.OrdinalIgnoreCase))
                                      ?? throw new SqlError(137, $"Must declare the scalar variable \"{name}\".");
        try
        {
            switch (st.Kind)
            {
                case StmtKind.Ignore: return true;
                case StmtKind.Begin: Begin(w); break;
                case StmtKind.Commit: End(w, true); break;
                case StmtKind.Rollback: End(w, false, st.Name); break;
                case StmtKind.Save: Save(st.Name); break;
                case StmtKind.Exec: // EXEC sp_executesql N'...', N'<declarations>', @inner = @outer | literal
                    RpcParam Arg(string name, Tok v) => v.K == K.Param ? new RpcParam { Name = name, Type = Find(v.S).Type, Value = Find(v.S).Value }
                        : v.K == K.Str ? new RpcParam { Name = name, Type = TdsType.NVarChar(-1), Value = v.S }
                        : new RpcParam { Name = name, Type = TdsType.Int(8), Value = long.Parse(v.S) };
                    return RunText(st.Inner, st.ExecArgs.Select(a => Arg(a.name, a.value)).ToList(), w, doneToken);
            }
            if (st.Kind is StmtKind.Begin or StmtKind.Commit or StmtKind.Rollback or StmtKind.Save)
            {
                w.Done(doneToken, Tds.DONE_MORE, 0, 0);
                return true;
            }
            var values = st.Params.Select(n => Bind(Find(n))).ToList();
            var (rs, affected) = Guarded(() =>
            {
                ResultSet res; int n;
                using (var cmd = new NpgsqlCommand(st.Sql, pg, tx))
                {
                    cmd.Parameters.AddRange(values.ToArray());
                    using var rd = cmd.ExecuteReader();
                    res = rd.FieldCount > 0 ? Buffer(rd) : null;
                    rd.Close();
                    n = rd.RecordsAffected;
                }
                if (res != null && st.Kind == StmtKind.Select) ComputedTinyints(res, st.Sql, values);
                return (res, n);
            });
            if (st.Kind == StmtKind.If)
                return (rs?.Rows.Count > 0 && Convert.ToInt32(rs.Rows[0][0]) == 1 ? st.Then : st.Else).All(b => RunStatement(b, prms, w, doneToken));
            ushort curCmd = st.Kind switch { StmtKind.Insert => 0xC3, StmtKind.Update => 0xC5, StmtKind.Delete => 0xC4, _ => 0xC1 };
            if (rs != null) SendResult(w, rs);
            w.Done(doneToken, Tds.DONE_MORE | Tds.DONE_COUNT, curCmd, rs?.Rows.Count ?? Math.Max(0, affected));
            return true;
        }
        catch (Exception e) when (!IsIo(e))
        {
            WriteError(w, e, st.Sql);
            w.Done(doneToken, Tds.DONE_ERROR | Tds.DONE_MORE, 0, 0);
            return false;
        }
    }

    /// <summary>Runs f; inside a user transaction within a savepoint, so that an error (which SQL Server confines to the
    /// statement) does not leave the PostgreSQL transaction aborted.</summary>
    T Guarded<T>(Func<T> f, string savepoint = "tds_stmt")
    {
        if (tx == null) return f();
        tx.Save(savepoint);
        try { var r = f(); tx.Release(savepoint); return r; }
        catch { tx.Rollback(savepoint); throw; }
    }

    void WriteError(TdsWriter w, Exception e, string sql)
    {
        int number = 50000; string msg = e.Message;
        switch (e)
        {
            case SqlError se: number = se.Number; break;
            case PostgresException pe:
                msg = pe.MessageText + (pe.Detail != null ? $" ({pe.Detail})" : "") + (pe.Where != null ? $" [{pe.Where}]" : "");
                // Only these SQLSTATEs get a matching SQL Server error number; every other
                // PostgreSQL error comes as 50000, the number SQL Server uses for user-raised
                // messages, and every error is sent with severity 16 whatever SQL Server would
                // use.
                number = pe.SqlState switch
                {
                    "23505" => 2627, "23503" => 547, "23502" => 515, "42P01" => 208, "42703" => 207, "40P01" => 1205,
                    "22012" => 8134, "42883" => 4121, _ => 50000
                };
                // SQL Server messages never carry the statement text; here it is added when the
                // statement is known, except for P0001, a RAISE EXCEPTION in a function, whose
                // text stays as written.
                if (sql != null && pe.SqlState != "P0001") msg += " -- PostgreSQL statement: " + sql;
                break;
            case NpgsqlException: msg = "PostgreSQL: " + e.Message; break;
            case TranslateException or NotSupportedException: break;
            default: Console.Error.WriteLine($"[{id}] {e}"); break;
        }
        Console.Error.WriteLine($"[{id}] error {number}: {msg}");
        w.Message(true, number, 16, msg);
    }

    // ================================================================ RPC

    void Rpc(byte[] data, TdsWriter w)
    {
        var r = new TdsReader(data); r.SkipAllHeaders();
        while (r.Remaining > 0)
        {
            ushort nl = r.UShort();
            string name = nl == 0xFFFF ? null : r.Unicode(nl);
            int procId = nl == 0xFFFF ? r.UShort() : 0;
            r.UShort(); // option flags
            var ps = new List<RpcParam>();
            bool ok;
            try
            {
                while (r.Remaining > 0 && r.Peek() is not (0xFF or 0x80 or 0xFE)) // batch separators
                {
                    var p = new RpcParam { Ordinal = ps.Count, Name = r.BVarChar(), Status = r.Byte(), Type = r.TypeInfo() };
                    p.Value = r.Value(p.Type);
                    ps.Add(p);
                }
                if (r.Remaining > 0) r.Byte();
                if (opt.Log) Log("rpc", (name ?? "#" + procId) + " " + string.Join(", ", ps.Select(p => $"{p.Name}{(p.IsOutput ? " OUT" : "")}{(p.IsDefault ? " DEFAULT" : "")}={Show(p.Value)}")));
                // Only system procedure id 10, sp_executesql, is handled; other ids, such as those
                // of sp_prepare or sp_prepexec, fail with 50000, where SQL Server runs them.
                if (procId == 10 || (name != null && name.Trim('[', ']').Equals("sp_executesql", StringComparison.OrdinalIgnoreCase)))
                {
                    // sp_executesql: @stmt, @params (declarations), then the named values
                    ok = RunText(ps.Count > 0 ? ps[0].Value as string ?? "" : "", ps.Skip(2).ToList(), w, Tds.TOK_DONEINPROC);
                    w.ReturnStatus(ok ? 0 : 1);
                }
                else if (name == null) throw new SqlError(50000, $"system procedure #{procId} is not supported by the SQL Server stand-in");
                else ok = CallProcedure(name, ps, w);
            }
            catch (Exception e) when (!IsIo(e))
            {
                WriteError(w, e, null);
                ok = false;
                r.Pos = data.Length;
            }
            w.Done(Tds.TOK_DONEPROC, (ushort)((ok ? 0 : Tds.DONE_ERROR) | (r.Remaining > 0 ? Tds.DONE_MORE : 0)), 0, 0);
        }
    }

    static string Show(object v) => v switch
    {
        null => "NULL", string s => "'" + (s.Length > 300 ? s[..300] + "..." : s) + "'",
        byte[] b => "0x" + Convert.ToHexString(b), List<object[]> rows => $"[{rows.Count} rows]", _ => v.ToString()
    };

    List<object[]> Query(string sql, params object[] args)
    {
        using var cmd = new NpgsqlCommand(sql, pg, tx);
        foreach (var a in args) cmd.Parameters.Add(a is uint ? new NpgsqlParameter { Value = a, NpgsqlDbType = NpgsqlDbType.Oid } : new NpgsqlParameter { Value = a });
        using var rd = cmd.ExecuteReader();
        var rows = new List<object[]>();
        while (rd.Read()) { var row = new object[rd.FieldCount]; rd.GetValues(row); rows.Add(row); }
        return rows;
    }

    /// <summary>Procedure name (dbo.X, [dbo].[X], X) → PostgreSQL function dbo."X"; cached per session.</summary>
    PgFunction Function(string procName)
    {
        if (functions.TryGetValue(procName, out var f)) return f;
        var parts = Translator.Tokenize(procName).Where(t => t.IsName).Select(t => t.S).ToList();
        string schema = parts.Count >= 2 ? parts[^2] : "dbo", name = parts.LastOrDefault() ?? "";
        var fn = Query("select p.oid, n.nspname, p.proname, t.typname, t.typrelid from pg_proc p join pg_namespace n on n.oid = p.pronamespace " +
                       "join pg_type t on t.oid = p.prorettype where lower(n.nspname) = lower($1) and lower(p.proname) = lower($2) " +
                       "order by (p.proname = $2) desc, p.pronargs desc limit 1", schema, name).FirstOrDefault()
                 ?? throw new SqlError(2812, $"Could not find stored procedure '{procName}' (no PostgreSQL function {schema}.\"{name}\").");
        f = new PgFunction { QName = $"\"{((string)fn[1]).Replace("\"", "\"\"")}\".\"{((string)fn[2]).Replace("\"", "\"\"")}\"", RetType = (string)fn[3] };
        foreach (var a in Query("select a.n, coalesce(a.m, 'i'), format_type(a.t, null), ty.typname from pg_proc p, " +
                 "unnest(coalesce(p.proallargtypes, p.proargtypes::oid[]), p.proargnames, p.proargmodes::text[]) with ordinality a(t, n, m, o) " +
                 "join pg_type ty on ty.oid = a.t where p.oid = $1 order by a.o", fn[0]))
            f.Args.Add((a[0] as string ?? "", ((string)a[1])[0], (string)a[2], (string)a[3]));
        if (f.HasOutColumns) f.ResultTypnames = f.Args.Where(a => a.mode is 'o' or 'b' or 't').Select(a => a.typname).ToList();
        else if ((uint)fn[4] != 0) // setof a table's row type
            f.ResultTypnames = Query("select t.typname from pg_attribute a join pg_type t on t.oid = a.atttypid where a.attrelid = $1 " +
                                     "and a.attnum > 0 and not a.attisdropped order by a.attnum", fn[4]).Select(x => (string)x[0]).ToList();
        else f.ResultTypnames.Add(f.RetType);
        return functions[procName] = f;
    }

    bool CallProcedure(string procName, List<RpcParam> ps, TdsWriter w)
    {
        var f = Function(procName);
        var args = new List<string>();
        var values = new List<NpgsqlParameter>();
        foreach (var p in ps)
        {
            var a = f.Args.FirstOrDefault(x => string.Equals(x.name, p.Bare, StringComparison.OrdinalIgnoreCase));
            if (a.name == null) throw new SqlError(8145, $"{p.Name} is not a parameter for procedure {procName}.");
            if (a.mode is 'o' or 't' || (p.IsDefault && p.Type.Code != Tds.TVP)) continue; // (an empty TVP comes as "default")
            values.Add(Bind(p));
            args.Add($"\"{a.name.Replace("\"", "\"\"")}\" => ${values.Count}::{a.type}");
        }
        string sql = $"select * from {f.QName}({string.Join(", ", args)})";
        Log("pg", sql);
        bool outputs = ps.Any(p => p.IsOutput) && f.HasOutColumns;
        var sets = Guarded(() => Execute(f, sql, values, outputs));
        // When an OUTPUT parameter meets a function with OUT columns, no result set is sent and
        // only the first row fills the output values, whereas SQL Server sends a procedure's
        // result sets and its output values together.
        if (!outputs)
            foreach (var rs in sets) { SendResult(w, rs); w.Done(Tds.TOK_DONEINPROC, Tds.DONE_MORE | Tds.DONE_COUNT, 0xC1, rs.Rows.Count); }
        // The return status is always 0 here; SQL Server sends the value the procedure returns.
        w.ReturnStatus(0);
        var row = outputs && sets.Count > 0 && sets[0].Rows.Count > 0 ? sets[0] : null;
        foreach (var p in ps.Where(p => p.IsOutput))
        {
            int col = row?.Cols.FindIndex(c => string.Equals(c.ColumnName, p.Bare, StringComparison.OrdinalIgnoreCase)) ?? -1;
            // An output with no matching column comes back null when the call used outputs, and
            // otherwise as the value sent in, not as anything the function set.
            w.ReturnValue(p.Ordinal, p.Name, OutputType(p.Type), col >= 0 ? row.Rows[0][col] : outputs ? null : p.Value);
        }
        return true;
    }

    /// <summary>Runs the call; returns its result sets (each refcursor of a "setof refcursor" function fetched as one).</summary>
    List<ResultSet> Execute(PgFunction f, string sql, List<NpgsqlParameter> values, bool outputs)
    {
        var res = new List<ResultSet>();
        bool cursors = f.RetType == "refcursor" && !outputs;
        using var own = cursors && tx == null ? pg.BeginTransaction() : null; // cursors live in a transaction
        var names = new List<string>();
        using (var cmd = new NpgsqlCommand(sql, pg, tx ?? own))
        {
            cmd.Parameters.AddRange(values.ToArray());
            using var rd = cmd.ExecuteReader();
            if (cursors) { while (rd.Read()) if (!rd.IsDBNull(0)) names.Add(rd.GetString(0)); }
            else if (f.RetType != "void") res.Add(Buffer(rd, f.ResultTypnames));
        }
        foreach (var q in names.Select(c => "\"" + c.Replace("\"", "\"\"") + "\""))
        {
            using (var cmd = new NpgsqlCommand($"fetch all from {q}", pg, tx ?? own))
            using (var rd = cmd.ExecuteReader()) res.Add(Buffer(rd));
            using (var cmd = new NpgsqlCommand($"close {q}", pg, tx ?? own)) cmd.ExecuteNonQuery();
        }
        own?.Commit();
        return res;
    }

    /// <summary>A RETURNVALUE goes back in the type the RPC declared for it, lengths widened.</summary>
    static TdsType OutputType(TdsType t)
    {
        var o = new TdsType { Code = t.Code, Len = t.Len, Prec = t.Prec, Scale = t.Scale, Collation = t.Collation ?? Tds.Collation };
        switch (t.Code)
        {
            case Tds.NVARCHAR: case Tds.NCHAR: case Tds.BIGVARCHAR: case Tds.BIGCHAR: case Tds.BIGVARBINARY:
                o.Code = t.Code switch { Tds.NCHAR => Tds.NVARCHAR, Tds.BIGCHAR => Tds.BIGVARCHAR, _ => t.Code };
                if (o.Len != 0xFFFF) o.Len = 8000;
                break;
            case Tds.BIGBINARY: if (o.Len == 8) o.UserType = 0x50; break; // timestamp
            case Tds.DECIMALN: case Tds.NUMERICN: if (o.Prec == 0) o.Prec = 38; o.Len = Tds.DecimalLen(o.Prec); break;
            case Tds.INT1: case Tds.INT2: case Tds.INT4: case Tds.INT8: o.Code = Tds.INTN; break;
            case Tds.BIT: o.Code = Tds.BITN; break;
            case Tds.DATETIME: o.Code = Tds.DATETIMN; break;
            case Tds.FLT4: case Tds.FLT8: o.Code = Tds.FLTN; break;
        }
        return o;
    }

    // ================================================================ parameters

    static NpgsqlParameter Bind(RpcParam p)
    {
        var t = p.Type;
        object v = p.Value;
        NpgsqlDbType dt;
        switch (t.Code)
        {
            case Tds.INTN: case Tds.INT1: case Tds.INT2: case Tds.INT4: case Tds.INT8:
                dt = t.Len switch { 1 or 2 => NpgsqlDbType.Smallint, 4 => NpgsqlDbType.Integer, _ => NpgsqlDbType.Bigint };
                if (v is byte b) v = (short)b;
                break;
            case Tds.BIT: case Tds.BITN: dt = NpgsqlDbType.Boolean; break;
            case Tds.DECIMALN: case Tds.NUMERICN: dt = NpgsqlDbType.Numeric; break;
            case Tds.DATETIME: case Tds.DATETIMN: case Tds.DATETIME2N: dt = NpgsqlDbType.Timestamp; break;
            case Tds.DATEN: dt = NpgsqlDbType.Date; break;
            case Tds.TIMEN: dt = NpgsqlDbType.Time; break;
            case Tds.FLT4: case Tds.FLT8: case Tds.FLTN: dt = t.Len == 4 ? NpgsqlDbType.Real : NpgsqlDbType.Double; break;
            case Tds.GUIDN: dt = NpgsqlDbType.Uuid; break;
            case Tds.BIGVARBINARY: case Tds.BIGBINARY: dt = NpgsqlDbType.Bytea; break;
            case Tds.TVP: // a table-valued parameter (one column) becomes a PostgreSQL array
                {
                    // Only the first TVP column is used and null values are dropped, so a table
                    // parameter with more columns loses the rest, unlike SQL Server, which passes
                    // the whole table.
                    var rows = (List<object[]>)v ?? new List<object[]>();
                    var col = t.TvpColumns.FirstOrDefault() ?? TdsType.Int(4);
                    var vals = rows.Select(x => x[0]).Where(x => x != null);
                    if (col.IsChar) { dt = NpgsqlDbType.Array | NpgsqlDbType.Text; v = vals.Cast<string>().ToArray(); }
                    else if (col.Len == 8) { dt = NpgsqlDbType.Array | NpgsqlDbType.Bigint; v = vals.Select(Convert.ToInt64).ToArray(); }
                    else { dt = NpgsqlDbType.Array | NpgsqlDbType.Integer; v = vals.Select(Convert.ToInt32).ToArray(); }
                    break;
                }
            case Tds.NULLTYPE: dt = NpgsqlDbType.Unknown; break;
            default: dt = NpgsqlDbType.Text; break;
        }
        if (v is DateTime d) v = DateTime.SpecifyKind(d, DateTimeKind.Unspecified);
        return new NpgsqlParameter { NpgsqlDbType = dt, Value = v ?? DBNull.Value };
    }

    // ================================================================ results

    static ResultSet Buffer(NpgsqlDataReader rd, List<string> declared = null)
    {
        var rs = new ResultSet { Cols = rd.GetColumnSchema().ToList(), Declared = declared };
        while (rd.Read())
        {
            var row = new object[rd.FieldCount];
            for (int i = 0; i < row.Length; i++) row[i] = rd.IsDBNull(i) ? null : rd.GetValue(i);
            rs.Rows.Add(row);
        }
        return rs;
    }

    /// <summary>A computed smallint column (CAST(x AS tinyint), MAX of a tinyint column, a UNION, ...) may be of the tinyint
    /// domain, which PostgreSQL describes by its base type; pg_typeof over the same query tells.</summary>
    void ComputedTinyints(ResultSet rs, string sql, List<NpgsqlParameter> values)
    {
        var names = rs.Cols.Select(c => c.ColumnName).ToList();
        var idx = Enumerable.Range(0, names.Count).Where(i => rs.Cols[i].TypeOID == 21 && rs.Cols[i].TableOID == 0).ToList();
        if (idx.Count == 0 || rs.Rows.Count == 0 || idx.Any(i => names.Count(n => n == names[i]) > 1)) return;
        string q = $"select {string.Join(", ", idx.Select(i => $"pg_typeof(q.\"{names[i].Replace("\"", "\"\"")}\")::text"))} from ({sql}) as q limit 1";
        try
        {
            var types = Guarded(() =>
            {
                using var cmd = new NpgsqlCommand(q, pg, tx);
                foreach (var v in values) cmd.Parameters.Add(v.Clone());
                using var rd = cmd.ExecuteReader();
                return rd.Read() ? idx.Select((_, k) => rd.GetString(k)).ToList() : null;
            }, "tds_types");
            if (types == null) return;
            rs.Declared = new List<string>(new string[names.Count]);
            for (int k = 0; k < idx.Count; k++) rs.Declared[idx[k]] = types[k];
        }
        catch (PostgresException e) { Log("type probe failed", e.MessageText); }
    }

    bool IsTinyint(NpgsqlDbColumn c)
    {
        if (c.TypeOID != 21 || c.TableOID == 0 || c.ColumnAttributeNumber is not short attnum) return false;
        if (!tinyintColumns.TryGetValue(c.TableOID, out var set))
            tinyintColumns[c.TableOID] = set = Query("select a.attnum from pg_attribute a join pg_type t on t.oid = a.atttypid " +
                                                     "where a.attrelid = $1 and t.typname = 'tinyint'", c.TableOID).Select(r => (short)r[0]).ToHashSet();
        return set.Contains(attnum);
    }

    /// <summary>The SQL Server type a PostgreSQL result column is sent as.</summary>
    TdsType ColumnType(ResultSet rs, int i)
    {
        var c = rs.Cols[i];
        if ((rs.Declared != null && i < rs.Declared.Count && rs.Declared[i] == "tinyint") || IsTinyint(c)) return TdsType.Int(1);
        switch (c.TypeOID)
        {
            case 16: return TdsType.Bit();
            case 20: case 26: return TdsType.Int(8);
            case 21: return TdsType.Int(2);
            case 23: return TdsType.Int(4);
            case 700: return TdsType.Float(4);
            case 701: return TdsType.Float(8);
            // money goes out as decimal(19, 4), not as SQL Server's money type.
            case 790: return TdsType.Decimal(19, 4);
            case 1700:
                int p = c.NumericPrecision ?? 0, s = c.NumericScale ?? 0;
                if (p is <= 0 or > 38) // unconstrained numeric (SUM, arithmetic): decimal(38, the largest scale among the values)
                    (p, s) = (38, rs.Rows.Count == 0 ? 6 : rs.Rows.Max(r => r[i] is decimal d ? (decimal.GetBits(d)[3] >> 16) & 0xFF : 0));
                return TdsType.Decimal((byte)p, (byte)Math.Min(s, p));
            // date and timestamptz values go out as datetime, so a date column reaches the client
            // as datetime rather than SQL Server's date type.
            case 1114: case 1184: case 1082: return TdsType.DateTime();
            case 17: return TdsType.VarBinary(rs.Rows.Any(r => r[i] is byte[] { Length: > 8000 }) ? -1 : 8000);
            case 2950: return TdsType.Guid();
            default:
                int longest = rs.Rows.Select(r => r[i] == null ? 0 : Convert.ToString(r[i], System.Globalization.CultureInfo.InvariantCulture).Length).DefaultIfEmpty(0).Max();
                return TdsType.NVarChar(c.ColumnSize is > 0 and <= 4000 && longest <= c.ColumnSize ? c.ColumnSize.Value : longest <= 4000 ? 4000 : -1);
        }
    }

    void SendResult(TdsWriter w, ResultSet rs)
    {
        var types = Enumerable.Range(0, rs.Cols.Count).Select(i => ColumnType(rs, i)).ToList();
        w.ColMetadata(rs.Cols.Select((c, i) => (c.ColumnName == "?column?" ? "" : c.ColumnName, types[i])).ToList());
        foreach (var row in rs.Rows) w.Row(types, row);
    }
}
