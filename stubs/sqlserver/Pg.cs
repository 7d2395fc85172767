// Stand-in for SQL Server: runs translated statements on PostgreSQL and sends their results back as TDS tokens,
// with SQL Server's error numbers and messages where the program branches on them.
using System.Text.RegularExpressions;
using Microsoft.SqlServer.TransactSql.ScriptDom;
using Npgsql;

namespace EvveRo.Stubs.SqlServer;

partial class Session
{
    bool fmtOnly, noCount;
    record ResultSet(List<(string name, Type type, string pgType, uint table, int attnum, int scale)> Fields, List<object[]> Rows);

    void RunPg(string pg, List<object[]> capture, List<SelectItem> items, int cmd = 0, string original = null)
    {
        if (fmtOnly && capture == null && cmd == 0xC1) pg = "SELECT * FROM (" + pg + ") tsql_fmt LIMIT 0";
        bool sp = tx != null;
        var sets = new List<ResultSet>(); var counts = new List<int>();
        try
        {
            if (sp) Plain("SAVEPOINT tsql_sp");
            using (var c = new NpgsqlCommand(pg, Pg))
            using (new Timer(_ => { if (Cancelled()) try { c.Cancel(); } catch { } }, null, 200, 200))   // the client's attention (its timeout) cancels the statement
            using (var r = c.ExecuteReader())
            {
                do
                {
                    if (r.FieldCount > 0)
                    {
                        var schema = r.GetColumnSchema();
                        var f = schema.Select(s => (s.ColumnName, r.GetFieldType(s.ColumnOrdinal ?? 0), s.DataTypeName, s.TableOID, (int)(s.ColumnAttributeNumber ?? 0), s.NumericScale ?? -1)).ToList();
                        var rows = new List<object[]>();
                        while (r.Read()) { var a = new object[r.FieldCount]; r.GetValues(a); rows.Add(a); }
                        sets.Add(new ResultSet(f, rows));
                    }
                    else counts.Add(r.RecordsAffected);
                } while (r.NextResult());
            }
            if (sp) Plain("RELEASE SAVEPOINT tsql_sp");
        }
        catch (PostgresException e)
        {
            if (sp) try { Plain("ROLLBACK TO SAVEPOINT tsql_sp"); } catch { }
            var err = Map(e, original);
            if (!(firstTry && TypeClash(err))) Program.Log("PG " + e.SqlState, original ?? pg, e.MessageText + "\n    PG: " + pg);
            throw err;
        }
        catch (Exception e) when (e is NpgsqlException || e is OperationCanceledException)
        {
            if (sp) try { Plain("ROLLBACK TO SAVEPOINT tsql_sp"); } catch { }
            throw new TsqlError(-2, "Execution Timeout Expired. " + e.Message, 11);
        }
        int token = InProc ? 0xFF : 0xFD;
        if (capture != null) { foreach (var s in sets) capture.AddRange(s.Rows); rowCount = sets.Sum(s => s.Rows.Count); return; }
        foreach (var s in sets)
        {
            Send(s, items);
            rowCount = s.Rows.Count;
            Out.Done(token, 0x0011, 0xC1, s.Rows.Count);
        }
        if (sets.Count == 0)
        {
            rowCount = counts.Count > 0 ? Math.Max(0, counts[0]) : 0;
            bool dml = cmd == 0xC3 || cmd == 0xC4 || cmd == 0xC5 || cmd == 0x117;
            Out.Done(token, dml && !noCount ? 0x0011 : 0x0001, dml ? cmd : 0, dml ? rowCount : 0);
        }
    }

    // the types of a query's columns, described without running it (null when PostgreSQL refuses it)
    List<string> ColumnTypes(string sql)
    {
        bool sp = tx != null;
        try
        {
            if (sp) Plain("SAVEPOINT tsql_probe");
            using var c = new NpgsqlCommand(sql, Pg);
            using (var r = c.ExecuteReader(System.Data.CommandBehavior.SchemaOnly))
                return r.GetColumnSchema().Select(x => x.DataTypeName).ToList();
        }
        catch (PostgresException) { if (sp) try { Plain("ROLLBACK TO SAVEPOINT tsql_probe"); Plain("RELEASE SAVEPOINT tsql_probe"); } catch { } sp = false; return null; }
        finally { if (sp) Plain("RELEASE SAVEPOINT tsql_probe"); }
    }

    // A table or view that a three-part name finds in another database of this server, read there through dblink:
    // dblink(...) AS alias(its columns); null for this database, master and tempdb (their catalog views and # tables are here).
    public string OtherDatabase(SchemaObjectName n, string alias)
    {
        var db = n.DatabaseIdentifier?.Value.ToLowerInvariant();
        if (db == null || db == Pg.Database || db == "master" || db == "tempdb") return null;
        var b = new NpgsqlConnectionStringBuilder(Pg.ConnectionString) { Database = db };
        var cols = new List<string>();
        try
        {
            using var c = new NpgsqlConnection(b.ConnectionString); c.Open();
            using var q = new NpgsqlCommand("SELECT a.attname, format_type(a.atttypid, a.atttypmod) FROM pg_attribute a WHERE a.attrelid = to_regclass(@n) AND a.attnum > 0 AND NOT a.attisdropped ORDER BY a.attnum", c);
            q.Parameters.AddWithValue("n", Translator.Name(n));
            using var r = q.ExecuteReader();
            while (r.Read()) cols.Add(Translator.Q(r.GetString(0)) + " " + r.GetString(1));
        }
        catch (PostgresException) { }   // no such database
        if (cols.Count == 0) throw new TsqlError(208, "Invalid object name '" + Fragment(n) + "'.");
        var conn = "host=" + b.Host + " port=" + b.Port + " user=" + b.Username + " dbname='" + db.Replace("\\", "\\\\").Replace("'", "\\'") + "'";
        return "public.dblink(" + Translator.Lit(conn) + ", " + Translator.Lit("SELECT * FROM " + Translator.Name(n)) + ") AS " + Translator.Q(alias) + "(" + string.Join(", ", cols) + ")";
    }

    void Plain(string sql) { using var c = new NpgsqlCommand(sql, Pg); c.ExecuteNonQuery(); }

    (bool bit, string name, bool identity) Column(uint table, int attnum)
    {
        if (table == 0 || attnum <= 0) return (false, null, false);
        if (colInfo.TryGetValue((table, attnum), out var v)) return v;
        using (var c = new NpgsqlCommand("SELECT a.atttypid = 'public.tsql_bit'::regtype, col_description(a.attrelid, a.attnum), a.attidentity <> '' FROM pg_attribute a WHERE a.attrelid = " + table + " AND a.attnum = " + attnum, Pg))
        using (var r = c.ExecuteReader())
            v = r.Read() ? (r.GetBoolean(0), r.IsDBNull(1) ? null : r.GetString(1), r.GetBoolean(2)) : (false, null, false);
        return colInfo[(table, attnum)] = v;
    }

    void Send(ResultSet s, List<SelectItem> items)
    {
        var cols = new List<OutColumn>();
        bool useItems = items != null && items.Count == s.Fields.Count;
        for (int i = 0; i < s.Fields.Count; i++)
        {
            var f = s.Fields[i]; var info = Column(f.table, f.attnum);
            var c = new OutColumn { Name = useItems ? items[i].Name : info.name ?? f.name, Kind = 's', Len = fmtOnly ? 0xFFFF : 8000, Identity = info.identity };
            var t = f.type;
            if (t == typeof(int)) { c.Kind = 'i'; c.Len = 4; }
            else if (t == typeof(short)) { c.Kind = info.bit ? 'b' : 'i'; c.Len = 2; }
            else if (t == typeof(long) || t == typeof(uint)) { c.Kind = 'i'; c.Len = 8; }
            else if (t == typeof(bool)) c.Kind = 'b';
            else if (t == typeof(double) || t == typeof(float)) c.Kind = 'f';
            else if (t == typeof(decimal))
            {
                // Precision is always 38 here, unlike SQL Server, which reports the column's
                // declared precision; the scale comes from the column or, failing that, from the
                // largest scale among the returned rows.
                c.Kind = 'm'; c.Prec = 38;
                c.Scale = (byte)(f.scale >= 0 ? f.scale : s.Rows.Select(r => r[i] is decimal d ? (int)d.Scale : 0).DefaultIfEmpty(0).Max());
            }
            else if (t == typeof(DateTime)) c.Kind = f.pgType == "date" ? 'D' : 'd';
            else if (t == typeof(DateTimeOffset)) c.Kind = 'd';
            else if (t == typeof(Guid)) c.Kind = 'g';
            else if (t == typeof(byte[])) { c.Kind = 'x'; c.Len = fmtOnly || s.Rows.Any(r => r[i] is byte[] b && b.Length > 8000) ? 0xFFFF : 8000; }
            else if (s.Rows.Any(r => r[i] is not DBNull && (Text(r[i])?.Length ?? 0) > 4000)) c.Len = 0xFFFF;
            if (useItems && items[i].Kind == 'b' && c.Kind == 'i') c.Kind = 'b';
            cols.Add(c);
        }
        Out.ColMetadata(cols);
        foreach (var r in s.Rows) Out.Row(cols, r);
    }

    static string Quoted(string msg, string fallback = "")
    {
        var m = Regex.Match(msg ?? "", "\"([^\"]+)\"");
        return m.Success ? m.Groups[1].Value : fallback;
    }

    // the name as the T-SQL wrote it
    static string Spelled(string name, string tsql)
    {
        var m = tsql == null ? null : Regex.Match(tsql, @"(?<![\w@#])" + Regex.Escape(name) + @"(?!\w)", RegexOptions.IgnoreCase);
        return m != null && m.Success ? m.Value : name;
    }

    TsqlError Map(PostgresException e, string tsql)
    {
        var m = e.MessageText;
        switch (e.SqlState)
        {
            case "42P01": return new TsqlError(208, "Invalid object name '" + string.Join(".", Quoted(m).Split('.').Select(x => Spelled(x, tsql))) + "'.");
            case "42703":
                {
                    var col = Quoted(m); if (col == "") col = Regex.Match(m, @"column (\S+) does").Groups[1].Value;
                    return new TsqlError(207, "Invalid column name '" + Spelled(col.Split('.').Last(), tsql) + "'.");
                }
            case "42P07": case "42710": return new TsqlError(2714, "There is already an object named '" + Quoted(m) + "' in the database.");
            case "42701": return new TsqlError(2705, "Column names in each table must be unique. Column name '" + Quoted(m) + "' in table '" + e.TableName + "' is specified more than once.");
            // Every unique violation is reported as a PRIMARY KEY violation with number 2627,
            // unlike SQL Server, which names a UNIQUE KEY constraint in this message and uses 2601
            // for a unique index.
            case "23505": return new TsqlError(2627, "Violation of PRIMARY KEY constraint '" + e.ConstraintName + "'. Cannot insert duplicate key in object '" + e.TableName + "'. " + e.Detail, 14);
            case "23502": return new TsqlError(515, "Cannot insert the value NULL into column '" + e.ColumnName + "', table '" + e.TableName + "'; column does not allow nulls. INSERT fails.");
            case "23503": return new TsqlError(547, "The statement conflicted with the FOREIGN KEY constraint \"" + e.ConstraintName + "\".");
            case "22P02": case "22007": case "22008": case "22003": return new TsqlError(245, "Conversion failed: " + m);
            case "22001": return new TsqlError(8152, "String or binary data would be truncated.");
            case "22012": return new TsqlError(8134, "Divide by zero error encountered.");
            case "40P01": return new TsqlError(1205, "Transaction was deadlocked on lock resources with another process and has been chosen as the deadlock victim. Rerun the transaction.", 13);
            case "57014": case "55P03": return new TsqlError(-2, "Execution Timeout Expired. The timeout period elapsed prior to completion of the operation or the server is not responding.", 11);
            case "42883": return new TsqlError(195, "'" + Regex.Match(m, @"function ([^(\s]+)").Groups[1].Value + "' is not a recognized built-in function name. (" + m + ")", 15);
            case "42804": case "42846": case "42725": return new TsqlError(206, "Operand type clash: " + m);
            case "25P02": return new TsqlError(3930, "The current transaction cannot be committed and cannot support operations that write to the log file. Roll back the transaction.");
            case "42501": return new TsqlError(229, "The permission was denied: " + m, 14);
            case "42601": return new TsqlError(8180, "Statement(s) could not be prepared (stand-in translation): " + m);
        }
        // A PostgreSQL error with no mapping above comes back as number 50000 with PostgreSQL's
        // own text, a number SQL Server uses for RAISERROR messages rather than for its own
        // errors.
        return new TsqlError(50000, m);
    }
}
