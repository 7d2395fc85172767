// Stand-in for SQL Server: one client connection. Runs the batch's control flow (DECLARE, SET, IF, WHILE, TRY/CATCH,
// THROW, cursors, EXEC, transactions, WAITFOR, PRINT) itself and sends every other statement, translated, to PostgreSQL.
using System.Globalization;
using System.Text;
using Microsoft.SqlServer.TransactSql.ScriptDom;
using Npgsql;

namespace EvveRo.Stubs.SqlServer;

class TsqlError : Exception
{
    public int Number, Severity, State;
    public TsqlError(int number, string message, int severity = 16, int state = 1) : base(message) { Number = number; Severity = severity; State = state; }
}
class BreakSignal : Exception { }
class ContinueSignal : Exception { }
class ReturnSignal : Exception { }

class Var { public string Type; public object Value; }

partial class Session
{
    public NpgsqlConnection Pg;
    public TdsWriter Out;
    public bool InProc;
    public Func<bool> Cancelled = () => false;   // the client sent an attention (anything arriving mid-batch) or went away
    NpgsqlTransaction tx;
    int tranCount, rowCount, fetchStatus = -1, lastError;
    long txId;
    TsqlError caught;
    Dictionary<string, Var> vars = new(StringComparer.OrdinalIgnoreCase);
    readonly Dictionary<string, List<object[]>> cursors = new(StringComparer.OrdinalIgnoreCase);
    readonly Dictionary<string, SelectStatement> cursorQueries = new(StringComparer.OrdinalIgnoreCase);
    readonly HashSet<string> identityInsert = new(StringComparer.OrdinalIgnoreCase), tableVars = new(StringComparer.OrdinalIgnoreCase);
    readonly Dictionary<(uint, int), (bool bit, string name, bool identity)> colInfo = new();

    static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
    public static string Text(object v) => v switch
    {
        null => null, DBNull => null, string s => s, DateTime d => d.ToString("yyyy-MM-dd HH:mm:ss.fff", Inv),
        bool b => b ? "1" : "0", byte[] x => Convert.ToHexString(x), IFormattable f => f.ToString(null, Inv), _ => v.ToString()
    };

    // ---------------------------------------------------------------- values inlined into PostgreSQL text
    public static string Literal(object v, string type = null)
    {
        if (v == null || v is DBNull) return "NULL";
        switch (v)
        {
            case string s: return s.Length == 0 ? "''::citext" : Translator.Lit(s);
            case bool b: return b ? "1" : "0";
            case DateTime d: return "'" + d.ToString("yyyy-MM-dd HH:mm:ss.ffffff", Inv) + "'::timestamp";
            case DateTimeOffset o: return "'" + o.DateTime.ToString("yyyy-MM-dd HH:mm:ss.ffffff", Inv) + "'::timestamp";
            case Guid g: return "'" + g + "'::uuid";
            case byte[] x: return "'\\x" + Convert.ToHexString(x) + "'::bytea";
            case TimeSpan t: return "'" + t.ToString("c", Inv) + "'::time";
            case IFormattable f:
                {
                    var s = f.ToString(null, Inv); s = s.StartsWith("-") ? "(" + s + ")" : s;
                    var t = type?.ToUpperInvariant();   // a bigint, smallint or decimal variable keeps its type
                    return t == "BIGINT" || t == "SMALLINT" || t == "TINYINT" || t == "FLOAT" || t == "REAL" || t?.StartsWith("DEC") == true || t?.StartsWith("NUM") == true
                        ? s + "::" + PgTypeOf(t) : s;
                }
        }
        return Translator.Lit(v.ToString());
    }

    public string VarLiteral(string name)
    {
        // @@SPID is always 51, and @@SERVERNAME and @@VERSION are fixed strings, unlike SQL
        // Server, where they give the session id, the server name and the build.
        if (name.StartsWith("@@"))
            return name.ToUpperInvariant() switch
            {
                "@@ROWCOUNT" => rowCount.ToString(), "@@TRANCOUNT" => tranCount.ToString(), "@@FETCH_STATUS" => fetchStatus.ToString(),
                "@@ERROR" => lastError.ToString(), "@@IDENTITY" => "public.scope_identity()", "@@SPID" => "51",
                "@@SERVERNAME" => "'EVVERO'", "@@VERSION" => "'Microsoft SQL Server 2019 - EvveRo stand-in on PostgreSQL'",
                _ => throw new TsqlError(137, "Must declare the scalar variable \"" + name + "\".", 15)
            };
        if (tableVars.Contains(name)) return Translator.Q("#tv_" + name.TrimStart('@'));
        if (!vars.TryGetValue(name, out var v)) throw new TsqlError(137, "Must declare the scalar variable \"" + name + "\".", 15);
        if (v.Value == null) return "NULL" + (PgTypeOf(v.Type) is string t ? "::" + t : "");
        return Literal(v.Value, v.Type);
    }

    static string PgTypeOf(string type)
    {
        if (type == null) return null;
        var t = type.ToUpperInvariant();
        if (t.StartsWith("INT")) return "integer"; if (t == "BIGINT") return "bigint"; if (t == "SMALLINT" || t == "TINYINT" || t == "BIT") return "smallint";
        if (t.StartsWith("DATE") || t.StartsWith("SMALLDATE")) return "timestamp"; if (t.StartsWith("DEC") || t.StartsWith("NUM") || t.Contains("MONEY")) return "numeric";
        if (t == "FLOAT" || t == "REAL") return "double precision"; if (t == "UNIQUEIDENTIFIER") return "uuid"; if (t.Contains("BINARY")) return "bytea";
        return "citext";
    }

    static object Coerce(object v, string type)
    {
        if (v == null || v is DBNull) return null;
        if (type == null) return v;
        var t = type.ToUpperInvariant();
        try
        {
            if (t == "INT" || t == "INTEGER") return Convert.ToInt32(v is string s0 ? s0.Trim() : v, Inv);
            if (t == "BIGINT") return Convert.ToInt64(v is string s1 ? s1.Trim() : v, Inv);
            if (t == "SMALLINT" || t == "TINYINT") return Convert.ToInt16(v, Inv);
            if (t == "BIT") return v is bool b ? (b ? 1 : 0) : v is string bs ? (bs == "1" || bs.Equals("true", StringComparison.OrdinalIgnoreCase) ? 1 : 0) : Convert.ToInt32(v, Inv) != 0 ? 1 : 0;
            if (t.StartsWith("DEC") || t.StartsWith("NUM") || t.Contains("MONEY")) return Convert.ToDecimal(v, Inv);
            if (t == "FLOAT" || t == "REAL") return Convert.ToDouble(v, Inv);
            if (t.StartsWith("DATE") || t == "SMALLDATETIME") return v is DateTime ? v : Convert.ToDateTime(v, Inv);
            if (t.Contains("CHAR") || t == "SYSNAME" || t.Contains("TEXT")) return Text(v);
        }
        catch (Exception e) when (e is FormatException || e is InvalidCastException || e is OverflowException)
        {
            throw new TsqlError(245, "Conversion failed when converting the value '" + Text(v) + "' to data type " + type.ToLowerInvariant() + ".");
        }
        return v;
    }

    /// <summary>
    /// ERROR_LINE is always 1 and XACT_STATE is never -1 here, whereas SQL Server gives the error's
    /// line and -1 for a transaction that can no longer commit.
    /// </summary>
    public string ErrorFunction(string n) => caught == null ? "NULL" : n switch
    {
        "ERROR_MESSAGE" => Literal(caught.Message), "ERROR_NUMBER" => caught.Number.ToString(), "ERROR_SEVERITY" => caught.Severity.ToString(),
        "ERROR_STATE" => caught.State.ToString(), "ERROR_LINE" => "1", "XACT_STATE" => tranCount > 0 ? "1" : "0", _ => "NULL"
    };

    // ---------------------------------------------------------------- batches
    public void RunBatch(string sql, Dictionary<string, Var> parameters)
    {
        vars = parameters ?? new(StringComparer.OrdinalIgnoreCase); tableVars.Clear();
        try { RunText(sql); }
        catch (TsqlError e) { SendError(e); }
        catch (ReturnSignal) { }
    }

    void SendError(TsqlError e)
    {
        lastError = e.Number;
        Out.Message(true, e.Number, e.State, e.Severity, e.Message);
        Out.Done(InProc ? 0xFF : 0xFD, 0x0003, 0, 0);
    }

    void RunText(string sql)
    {
        var parser = new TSql160Parser(true);
        var script = (TSqlScript)parser.Parse(new StringReader(sql), out var errors);
        if (errors.Count > 0)
        {
            Program.Log("PARSE", sql, errors[0].Message);
            throw new TsqlError(102, "Incorrect syntax near '" + NearToken(sql, errors[0]) + "'.", 15);
        }
        foreach (var b in script.Batches)
            foreach (var st in b.Statements) Exec(st);
    }

    static string NearToken(string sql, ParseError e)
    {
        int o = Math.Clamp(e.Offset, 0, sql.Length);
        var rest = sql.Substring(o).TrimStart(); int n = 0;
        while (n < rest.Length && !char.IsWhiteSpace(rest[n]) && n < 30) n++;
        return rest.Substring(0, n);
    }

    void ExecList(StatementList l) { if (l != null) foreach (var s in l.Statements) Exec(s); }

    void Exec(TSqlStatement st)
    {
        switch (st)
        {
            case BeginEndBlockStatement b: ExecList(b.StatementList); return;
            case DeclareVariableStatement d:
                foreach (var e in d.Declarations)
                {
                    var type = e.DataType?.Name?.BaseIdentifier?.Value ?? "sql_variant";
                    vars[e.VariableName.Value] = new Var { Type = type, Value = e.Value == null ? null : Coerce(Eval(e.Value), type) };
                }
                return;
            case DeclareTableVariableStatement tv:   // a table variable is a temporary table of the connection
                {
                    var n = tv.Body.VariableName.Value;
                    tableVars.Add(n);
                    RunPg("DROP TABLE IF EXISTS " + Translator.Q("#tv_" + n.TrimStart('@')), null, null);
                    var saved = vars;
                    try { RunText(System.Text.RegularExpressions.Regex.Replace(Fragment(tv), @"^\s*DECLARE\s+@(\w+)\s+(AS\s+)?TABLE", "CREATE TABLE [#tv_$1]", System.Text.RegularExpressions.RegexOptions.IgnoreCase)); }
                    finally { vars = saved; }
                    return;
                }
            case SetVariableStatement sv:
                {
                    var v = GetVar(sv.Variable.Name);
                    object val;
                    if (sv.CursorDefinition != null) { cursorQueries[sv.Variable.Name] = sv.CursorDefinition.Select; return; }
                    if (sv.AssignmentKind == AssignmentKind.Equals) val = Eval(sv.Expression);
                    else val = EvalSql(VarLiteral(sv.Variable.Name) + (sv.AssignmentKind == AssignmentKind.SubtractEquals ? " - " : sv.AssignmentKind == AssignmentKind.MultiplyEquals ? " * " : sv.AssignmentKind == AssignmentKind.DivideEquals ? " / " : " + ") + new Translator(sv, this).RenderExpr(sv.Expression));
                    v.Value = Coerce(val, v.Type); return;
                }
            case IfStatement i:
                if (Cond(i.Predicate)) Exec(i.ThenStatement); else if (i.ElseStatement != null) Exec(i.ElseStatement);
                return;
            case WhileStatement w:
                while (Cond(w.Predicate))
                {
                    if (Cancelled()) throw new ReturnSignal();
                    try { Exec(w.Statement); }
                    catch (BreakSignal) { break; }
                    catch (ContinueSignal) { }
                }
                return;
            case BreakStatement: throw new BreakSignal();
            case ContinueStatement: throw new ContinueSignal();
            case ReturnStatement: throw new ReturnSignal();
            case TryCatchStatement tc:
                try { ExecList(tc.TryStatements); }
                catch (TsqlError e)
                {
                    var before = caught; caught = e; lastError = e.Number;
                    try { ExecList(tc.CatchStatements); } finally { caught = before; }
                }
                return;
            case ThrowStatement th:
                if (th.ErrorNumber == null) throw caught ?? new TsqlError(10704, "To rethrow an error, a THROW statement must be used inside a CATCH block.");
                throw new TsqlError(Convert.ToInt32(Eval(th.ErrorNumber)), Text(Eval(th.Message)), 16, Convert.ToInt32(Eval(th.State)));
            case RaiseErrorStatement re:
                {
                    var msg = Text(Eval(re.FirstParameter)); int sev = Convert.ToInt32(Eval(re.SecondParameter));
                    var args = re.OptionalParameters.Select(p => Eval(p)).ToList(); int k = 0;
                    // Only %d, %i, %s, %l and %u style markers are filled, in order, with each
                    // argument's plain text, and their flags and width are dropped, unlike SQL
                    // Server, which applies them.
                    msg = System.Text.RegularExpressions.Regex.Replace(msg ?? "", "%[-+ 0#]*[0-9]*[dislu]", m => k < args.Count ? Text(args[k++]) : m.Value);
                    if (sev <= 10) { Out.Message(false, 50000, 1, sev, msg); return; }
                    throw new TsqlError(50000, msg, sev, Convert.ToInt32(Eval(re.ThirdParameter)));
                }
            case PrintStatement p: Out.Message(false, 0, 1, 0, Text(Eval(p.Expression)) ?? ""); return;
            case WaitForStatement wf:
                {
                    var s = Text(Eval(wf.Parameter));
                    // Only WAITFOR DELAY waits; WAITFOR TIME, and a delay that does not parse as a
                    // TimeSpan, return at once, unlike SQL Server.
                    if (wf.WaitForOption == WaitForOption.Delay && TimeSpan.TryParse(s, Inv, out var ts))
                        for (var end = DateTime.UtcNow + ts; DateTime.UtcNow < end; Thread.Sleep(50)) if (Cancelled()) throw new ReturnSignal();
                    return;
                }
            case BeginTransactionStatement: BeginTran(); return;
            case CommitTransactionStatement: CommitTran(); return;
            case RollbackTransactionStatement: RollbackTran(); return;
            // SAVE TRANSACTION sets no savepoint, so a later ROLLBACK to that name rolls back the
            // whole transaction (RollbackTran ignores the name), unlike SQL Server.
            case SaveTransactionStatement: return;
            case SetIdentityInsertStatement ii:
                if (ii.IsOn) identityInsert.Add(ii.Table.BaseIdentifier.Value); else identityInsert.Remove(ii.Table.BaseIdentifier.Value);
                return;
            case PredicateSetStatement ps:
                if ((ps.Options & SetOptions.FmtOnly) != 0) fmtOnly = ps.IsOn;
                if ((ps.Options & SetOptions.NoCount) != 0) noCount = ps.IsOn;
                return;
            // These statements are accepted and ignored: SET ROWCOUNT limits nothing, the
            // isolation level stays PostgreSQL's, and USE does not switch databases, all unlike
            // SQL Server.
            case SetCommandStatement: case SetTransactionIsolationLevelStatement: case SetRowCountStatement:
            case SetOnOffStatement: case UseStatement: case AlterTableConstraintModificationStatement:
                return;
            case CreateDatabaseStatement cd:   // its own PostgreSQL database, made as for a login to it
                // File, size and collation options of CREATE DATABASE are ignored here.
                if (!Program.EnsureDatabase(cd.DatabaseName.Value)) throw new TsqlError(1801, "Database '" + cd.DatabaseName.Value + "' already exists. Choose a different database name.");
                return;
            case AlterDatabaseStatement: return;   // recovery model and other options: nothing to set
            case ExecuteStatement ex: Execute(ex); return;
            case DeclareCursorStatement dc: cursorQueries[dc.Name.Value] = dc.CursorDefinition.Select; return;
            case OpenCursorStatement oc:
                {
                    var n = oc.Cursor.Name.Value; var q = cursorQueries[n];
                    var rows = new List<object[]>();
                    // A cursor reads all its rows at OPEN and later fetches take them from memory,
                    // so it never sees changes made after OPEN, unlike a dynamic or keyset cursor
                    // in SQL Server.
                    RunPg(new Translator(q, this).Translate(q), rows, null);
                    cursors[n] = rows; return;
                }
            case FetchCursorStatement fc:
                {
                    var rows = cursors[fc.Cursor.Name.Value];
                    if (rows.Count == 0) { fetchStatus = -1; return; }
                    // Every FETCH takes the next row whatever its direction (PRIOR, FIRST,
                    // ABSOLUTE and so on), unlike SQL Server; @@FETCH_STATUS becomes -1 once the
                    // rows run out.
                    var row = rows[0]; rows.RemoveAt(0); fetchStatus = 0;
                    for (int i = 0; i < fc.IntoVariables.Count && i < row.Length; i++) { var v = GetVar(fc.IntoVariables[i].Name); v.Value = Coerce(row[i], v.Type); }
                    return;
                }
            case CloseCursorStatement cc: cursors.Remove(cc.Cursor.Name.Value); return;
            case DeallocateCursorStatement dc2: cursorQueries.Remove(dc2.Cursor.Name.Value); return;
            case SelectStatement sel when sel.QueryExpression is QuerySpecification qs && qs.SelectElements.Any(e => e is SelectSetVariable):
                {
                    var t = new Translator(sel, this); var pg = t.Translate(sel);
                    var rows = new List<object[]>(); RunPg(pg, rows, null);
                    if (rows.Count > 0)
                    {
                        var last = rows[rows.Count - 1]; int k = 0;
                        foreach (var e in qs.SelectElements.OfType<SelectSetVariable>())
                        {
                            var v = GetVar(e.Variable.Name); var val = last[k++];
                            if (e.AssignmentKind == AssignmentKind.AddEquals) val = v.Value is string || val is string ? Text(v.Value) + Text(val) : Convert.ToDecimal(v.Value, Inv) + Convert.ToDecimal(val, Inv);
                            v.Value = Coerce(val, v.Type);
                        }
                    }
                    rowCount = rows.Count; return;
                }
        }
        Statement(st);
    }

    Var GetVar(string n) => vars.TryGetValue(n, out var v) ? v : throw new TsqlError(137, "Must declare the scalar variable \"" + n + "\".", 15);

    object Eval(ScalarExpression e)
    {
        switch (e)
        {
            case null: return null;
            case IntegerLiteral i: return int.TryParse(i.Value, out var n) ? n : long.Parse(i.Value);
            case StringLiteral s: return s.Value;
            case NullLiteral: return null;
            case VariableReference v: return GetVar(v.Name).Value;
        }
        return EvalSql(u => new Translator(e, this) { Unify = u }.RenderExpr(e));
    }

    object EvalSql(string expr)
    {
        var rows = new List<object[]>(); RunPg("SELECT " + expr, rows, null);
        return rows.Count == 0 ? null : rows[0][0];
    }

    // an expression rendered as written, and once more with its result types unified when PostgreSQL refused to mix them
    object EvalSql(Func<bool, string> render)
    {
        try { firstTry = true; return EvalSql(render(false)); }
        catch (TsqlError e) when (TypeClash(e)) { firstTry = false; return EvalSql(render(true)); }
        finally { firstTry = false; }
    }

    bool firstTry;
    static bool TypeClash(TsqlError e) => e.Number == 206 && System.Text.RegularExpressions.Regex.IsMatch(e.Message, "(COALESCE|CASE|UNION) types");

    bool Cond(BooleanExpression b)
    {
        var v = EvalSql(u =>
        {
            var text = new Translator(b, this) { Unify = u }.RenderExpr(b);
            var first = b; while (first is BooleanBinaryExpression bb) first = bb.FirstExpression;   // IF/WHILE EXISTS: the keyword is the statement's
            if (first is ExistsPredicate && b.ScriptTokenStream[b.FirstTokenIndex].TokenType != TSqlTokenType.Exists) text = "EXISTS " + text;
            return "CASE WHEN " + text + " THEN 1 ELSE 0 END";
        });
        return Convert.ToInt32(v) == 1;
    }

    void Execute(ExecuteStatement ex)
    {
        var ent = ex.ExecuteSpecification.ExecutableEntity;
        if (ent is ExecutableStringList sl)
        {
            var sql = string.Concat(sl.Strings.Select(s => Text(Eval(s))));
            var saved = vars; vars = new(StringComparer.OrdinalIgnoreCase);
            try { RunText(sql); } finally { vars = saved; }
            return;
        }
        var pr = (ExecutableProcedureReference)ent;
        var name = pr.ProcedureReference.ProcedureReference.Name.BaseIdentifier.Value.ToLowerInvariant();
        var args = pr.Parameters.Select(p => (name: p.Variable?.Name, value: Eval(p.ParameterValue))).ToList();
        switch (name)
        {
            case "sp_executesql":
                {
                    var saved = vars; vars = new(StringComparer.OrdinalIgnoreCase);
                    // The parameter definition is ignored and each variable keeps its argument's
                    // value untyped, and OUTPUT parameters are never written back, unlike SQL
                    // Server, which converts to the declared types and returns outputs.
                    foreach (var a in args.Skip(2)) if (a.name != null) vars[a.name] = new Var { Value = a.value };
                    try { RunText(Text(args[0].value)); } finally { vars = saved; }
                    return;
                }
            case "sp_rename":
                {
                    var from = Text(args[0].value).Replace("[", "").Replace("]", "").Split('.'); var to = Text(args[1].value);
                    var kind = args.Count > 2 ? Text(args[2].value)?.ToUpperInvariant() : "OBJECT";
                    var table = string.Join(".", from.Take(from.Length - 1).Select(Translator.Q));
                    string pg = kind == "COLUMN"
                        ? "ALTER TABLE " + table + " RENAME COLUMN " + Translator.Q(from[^1]) + " TO " + Translator.Q(to) + "; COMMENT ON COLUMN " + table + "." + Translator.Q(to) + " IS " + Translator.Lit(to)
                        : kind == "INDEX" ? "ALTER INDEX IF EXISTS " + Translator.Q(from[^1]) + " RENAME TO " + Translator.Q(to)
                        : "ALTER TABLE " + string.Join(".", from.Select(Translator.Q)) + " RENAME TO " + Translator.Q(to) + "; COMMENT ON TABLE " + (from.Length > 1 ? table + "." : "") + Translator.Q(to) + " IS " + Translator.Lit(to);
                    colInfo.Clear();
                    RunPg(pg, null, null); return;
                }
            case "sp_tablecollations_100": BulkCollations(Text(args[0].value)); return;
        }
        // Any procedure other than the three above, including one created in the database, gives
        // error 2812 here.
        throw new TsqlError(2812, "Could not find stored procedure '" + name + "'.");
    }

    // ---------------------------------------------------------------- transactions
    byte[] TxBytes() => BitConverter.GetBytes(txId);
    public void BeginTran()
    {
        if (tranCount++ > 0) return;
        tx = Pg.BeginTransaction(); txId++;
        Out.EnvChangeBytes(8, TxBytes(), Array.Empty<byte>());
    }
    public void CommitTran()
    {
        if (tranCount == 0) throw new TsqlError(3902, "The COMMIT TRANSACTION request has no corresponding BEGIN TRANSACTION.");
        if (--tranCount > 0) return;
        try { tx.Commit(); } finally { tx = null; Out.EnvChangeBytes(9, Array.Empty<byte>(), TxBytes()); }
    }
    public void RollbackTran()
    {
        if (tranCount == 0) throw new TsqlError(3903, "The ROLLBACK TRANSACTION request has no corresponding BEGIN TRANSACTION.");
        tranCount = 0;
        try { tx.Rollback(); } finally { tx = null; Out.EnvChangeBytes(10, Array.Empty<byte>(), TxBytes()); }
    }
    public void CommitAll() { if (tranCount > 0) { tranCount = 1; CommitTran(); } }
    public void Reset()
    {
        if (tx != null) { try { tx.Rollback(); } catch { } tx = null; tranCount = 0; }
        identityInsert.Clear(); cursors.Clear(); cursorQueries.Clear(); noCount = false;
    }

    // ---------------------------------------------------------------- plain statements
    void Statement(TSqlStatement st)
    {
        var t = new Translator(st, this);
        string pg;
        try { pg = t.Translate(st); }
        catch (TsqlError) { throw; }
        catch (Exception e)
        {
            Program.Log("UNTRANSLATED", Fragment(st), e.Message);
            throw new TsqlError(50000, "The stand-in cannot translate this statement (" + st.GetType().Name + "): " + e.Message);
        }
        if (pg == null) { Out.Done(InProc ? 0xFF : 0xFD, 0x0001, 0, 0); return; }
        int cmd = st switch { InsertStatement => 0xC3, UpdateStatement => 0xC5, DeleteStatement => 0xC4, MergeStatement => 0x117, SelectStatement => 0xC1, _ => 0 };
        var original = Fragment(st);
        try { firstTry = true; RunPg(pg, null, t.Items, cmd, original); }
        catch (TsqlError e) when (TypeClash(e))
        {
            firstTry = false;
            t = new Translator(st, this) { Unify = true, Probe = ColumnTypes };
            RunPg(t.Translate(st), null, t.Items, cmd, original);
        }
        finally { firstTry = false; }
        if (t.After.Count > 0) RunPg(string.Join(";\n", t.After), null, null);
        if (st is CreateTableStatement || st is AlterTableStatement) colInfo.Clear();
        if (st is InsertStatement ins && ins.InsertSpecification.Target is NamedTableReference nt && identityInsert.Contains(nt.SchemaObject.BaseIdentifier.Value))
            RunPg(Resync(Translator.Name(nt.SchemaObject)), null, null);
    }

    static string Resync(string table) =>
        "DO $$DECLARE q text; c text; m bigint; BEGIN SELECT pg_get_serial_sequence('" + table.Replace("'", "''") + "', a.attname), a.attname INTO q, c FROM pg_attribute a " +
        "WHERE a.attrelid = '" + table.Replace("'", "''") + "'::regclass AND a.attidentity <> ''; IF q IS NOT NULL THEN EXECUTE format('SELECT max(%I) FROM " + table.Replace("'", "''") + "', c) INTO m; " +
        "IF m IS NOT NULL THEN PERFORM setval(q, m); END IF; END IF; END$$";

    public static string Fragment(TSqlFragment f)
    {
        var sb = new StringBuilder();
        for (int i = f.FirstTokenIndex; i <= f.LastTokenIndex; i++) sb.Append(f.ScriptTokenStream[i].Text);
        return sb.ToString();
    }
}
