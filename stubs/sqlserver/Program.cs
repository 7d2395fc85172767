// Stand-in for SQL Server (the metadata and warehouse server of EvveRo): a TDS server on 127.0.0.1 that
// Microsoft.Data.SqlClient reaches with Encrypt=False, handing the work on to PostgreSQL. Each database named in a
// connection string is its own PostgreSQL database, created on first use; compat.sql is brought up to date in each.
//   sqlserver-standin [--port N] [--pg "Host=...;Port=...;Username=..."] [--init Database[=script.sql]]...
// Environment: EVVERO_SQLSERVER_PORT, EVVERO_PG.
using System.Net;
using System.Net.Sockets;
using System.Text;
using Npgsql;

namespace EvveRo.Stubs.SqlServer;

static class Program
{
    static string pgBase;
    static readonly object dbLock = new();

    public static void Log(string kind, string tsql, string msg)
    {
        lock (dbLock) Console.Error.WriteLine("[" + DateTime.Now.ToString("HH:mm:ss") + "] " + kind + ": " + msg + "\n    T-SQL: " + tsql?.Trim().Replace("\n", "\n    "));
    }

    static int Main(string[] args)
    {
        int port = int.TryParse(Environment.GetEnvironmentVariable("EVVERO_SQLSERVER_PORT"), out var p) ? p : 14330;
        pgBase = Environment.GetEnvironmentVariable("EVVERO_PG") ?? "Host=127.0.0.1;Port=54330;Username=postgres";
        var inits = new List<string>();
        for (int i = 0; i < args.Length - 1; i++)
            switch (args[i]) { case "--port": port = int.Parse(args[++i]); break; case "--pg": pgBase = args[++i]; break; case "--init": inits.Add(args[++i]); break; }
        foreach (var init in inits)
        {
            var parts = init.Split('=', 2);
            if (EnsureDatabase(parts[0]) && parts.Length > 1) RunScript(parts[0], parts[1]);
        }
        var listener = new TcpListener(IPAddress.Loopback, port);
        listener.Start();
        Console.Error.WriteLine("SQL Server stand-in listening on 127.0.0.1:" + port + ", PostgreSQL: " + pgBase);
        while (true)
        {
            var client = listener.AcceptTcpClient();
            new Thread(() => Serve(client)) { IsBackground = true }.Start();
        }
    }

    static string PgName(string db) => string.IsNullOrEmpty(db) ? "master" : db.ToLowerInvariant();

    static readonly HashSet<string> current = new();

    // Creates the PostgreSQL database for a SQL Server database name when it is missing (true then), and brings
    // compat.sql up to date in it once per run.
    internal static bool EnsureDatabase(string db)
    {
        lock (dbLock)
        {
            bool created = false;
            if (current.Contains(PgName(db))) return false;
            using (var c = new NpgsqlConnection(pgBase + ";Database=postgres;Pooling=false"))
            {
                c.Open();
                using var q = new NpgsqlCommand("SELECT 1 FROM pg_database WHERE datname = @n", c);
                q.Parameters.AddWithValue("n", PgName(db));
                if (q.ExecuteScalar() == null)
                {
                    new NpgsqlCommand("CREATE DATABASE \"" + PgName(db) + "\"", c).ExecuteNonQuery();
                    new NpgsqlCommand("ALTER DATABASE \"" + PgName(db) + "\" SET search_path = dbo, public", c).ExecuteNonQuery();
                    new NpgsqlCommand("COMMENT ON DATABASE \"" + PgName(db) + "\" IS '" + db.Replace("'", "''") + "'", c).ExecuteNonQuery();
                    Console.Error.WriteLine("created database " + PgName(db));
                    created = true;
                }
            }
            var text = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "compat.sql"));
            var hash = Convert.ToHexString(System.Security.Cryptography.SHA1.HashData(Encoding.UTF8.GetBytes(text)));
            using var d = new NpgsqlConnection(pgBase + ";Database=" + PgName(db) + ";Pooling=false"); d.Open();
            if (new NpgsqlCommand("SELECT obj_description(oid, 'pg_namespace') FROM pg_namespace WHERE nspname = 'sys'", d).ExecuteScalar() as string != hash)
            {
                // the catalog views are made anew; functions and operators are replaced or kept
                new NpgsqlCommand("DROP SCHEMA IF EXISTS sys CASCADE; DROP SCHEMA IF EXISTS tsql_information_schema CASCADE", d).ExecuteNonQuery();
                foreach (var st in Statements(text))
                    try { new NpgsqlCommand(st, d).ExecuteNonQuery(); }
                    catch (PostgresException e) when (e.SqlState is "42710" or "42P07" or "42723" or "42P06" or "42704") { }
                    catch (PostgresException e) { Log("COMPAT " + e.SqlState, st, e.MessageText); }
                new NpgsqlCommand("COMMENT ON SCHEMA sys IS '" + hash + "'", d).ExecuteNonQuery();
            }
            current.Add(PgName(db));
            return created;
        }
    }

    // compat.sql split into statements: a ';' at the end of a line, outside $$ bodies.
    static IEnumerable<string> Statements(string text)
    {
        var sb = new StringBuilder(); int dollars = 0;
        foreach (var line in text.Split('\n'))
        {
            if (line.TrimStart().StartsWith("--") && sb.Length == 0) continue;
            sb.Append(line).Append('\n');
            int i = 0; while ((i = line.IndexOf("$$", i)) >= 0) { dollars++; i += 2; }
            if (dollars % 2 == 0 && line.TrimEnd().EndsWith(";")) { yield return sb.ToString(); sb.Clear(); }
        }
        if (sb.ToString().Trim().Length > 0) yield return sb.ToString();
    }

    static NpgsqlConnection Open(string db)
    {
        EnsureDatabase(db);
        var c = new NpgsqlConnection(pgBase + ";Database=" + PgName(db)); c.Open(); return c;
    }

    static void RunScript(string db, string file)
    {
        using var pg = Open(db);
        var s = new Session { Pg = pg, Out = new TdsWriter() };
        s.RunBatch(File.ReadAllText(file), null);
        var r = new TdsReader(s.Out.M.ToArray());
        while (r.P < r.B.Length)   // report the errors the script gave
        {
            int tok = r.U8();
            if (tok == 0xAA || tok == 0xAB) { int len = r.U16(); int end = r.P + len; int num = r.I32(); r.U8(); r.U8(); var msg = r.UsVarChar(); r.P = end; if (tok == 0xAA) Console.Error.WriteLine(file + ": error " + num + ": " + msg); }
            else if (tok == 0xFD || tok == 0xFF || tok == 0xFE) r.P += 12;
            else if (tok == 0xE3) { int len = r.U16(); r.P += len; }
            else break;
        }
        Console.Error.WriteLine("ran " + file + " on " + PgName(db));
    }

    static void Serve(TcpClient client)
    {
        Session ses = null;
        try
        {
            var tds = new TdsConnection(client.GetStream());
            while (true)
            {
                var m = tds.Read();
                var w = new TdsWriter();
                if (ses != null) { ses.Out = w; ses.InProc = false; if ((m.Status & 0x18) != 0) ses.Reset(); }
                switch (m.Type)
                {
                    case 0x12: // PRELOGIN: no encryption
                        {
                            // This PRELOGIN reply always declares that encryption is not
                            // supported, whatever the client asks for, unlike SQL Server, which
                            // can offer or require it.
                            byte[] opts = { 0, 0, 26, 0, 6, 1, 0, 32, 0, 1, 2, 0, 33, 0, 1, 3, 0, 34, 0, 0, 4, 0, 34, 0, 1, 0xFF };
                            w.M.Write(opts); w.M.Write(new byte[] { 15, 0, 0x07, 0xD0, 0, 0, 2, 0, 0 });
                            tds.Send(4, w.M.ToArray()); continue;
                        }
                    case 0x10:
                        {
                            var r = new TdsReader(m.Data);
                            string Str(int off) { r.P = off; int ib = r.U16(), cch = r.U16(); return Encoding.Unicode.GetString(m.Data, ib, cch * 2); }
                            int packet = BitConverter.ToInt32(m.Data, 8);
                            // Only the database and user are read from LOGIN7; the password is
                            // never checked and any login is accepted, unlike SQL Server.
                            string db = Str(68), user = Str(40);
                            var stream = client.GetStream();
                            // A database named at login that does not exist is created here,
                            // because Open calls EnsureDatabase, where SQL Server refuses such a
                            // login with error 4060.
                            try { ses = new Session { Pg = Open(db), Out = w, Cancelled = () => stream.DataAvailable || client.Client.Poll(0, SelectMode.SelectRead) && client.Client.Available == 0 }; }
                            catch (Exception e)
                            {
                                w.Message(true, 4060, 1, 11, "Cannot open database \"" + db + "\" requested by the login. The login failed. " + e.Message);
                                w.Done(0xFD, 0x0002, 0, 0); tds.Send(4, w.M.ToArray()); return;
                            }
                            w.EnvChange(1, string.IsNullOrEmpty(db) ? "master" : db, "master");
                            w.Message(false, 5701, 2, 0, "Changed database context to '" + db + "'.");
                            w.EnvChangeBytes(7, TdsWriter.Collation, Array.Empty<byte>());
                            w.EnvChange(2, "us_english", "");
                            if (packet >= 512 && packet <= 32767) tds.PacketSize = packet;
                            w.EnvChange(4, tds.PacketSize.ToString(), tds.PacketSize.ToString());
                            w.LoginAck();
                            if ((m.Data[27] & 0x10) != 0) { w.U8(0xAE); w.U8(0xFF); }
                            w.Done(0xFD, 0, 0, 0);
                            tds.Send(4, w.M.ToArray()); continue;
                        }
                    case 0x01:
                        {
                            var r = new TdsReader(m.Data); r.SkipAllHeaders();
                            var sql = Encoding.Unicode.GetString(m.Data, r.P, m.Data.Length - r.P);
                            if (!ses.Bulk(sql)) ses.RunBatch(sql, null);
                            w.Done(0xFD, 0, 0, 0); break;
                        }
                    case 0x03: Rpc(ses, m.Data, w); break;
                    case 0x0E:
                        {
                            var r = new TdsReader(m.Data); r.SkipAllHeaders(); int type = r.U16();
                            try
                            {
                                // Only begin, commit and rollback requests act; any other
                                // transaction-manager request is answered with a plain DONE and
                                // changes nothing.
                                if (type == 5) ses.BeginTran();
                                else if (type == 7) ses.CommitAll();
                                else if (type == 8) ses.RollbackTran();
                                w.Done(0xFD, 0, 0, 0);
                            }
                            catch (TsqlError e) { w.Message(true, e.Number, e.State, e.Severity, e.Message); w.Done(0xFD, 0x0002, 0, 0); }
                            catch (Exception e) { w.Message(true, 3930, 1, 16, e.Message); w.Done(0xFD, 0x0002, 0, 0); }
                            break;
                        }
                    case 0x06: w.Done(0xFD, 0x0020, 0, 0); break;
                    case 0x07: ses.BulkLoad(m.Data); break;
                    default: throw new InvalidDataException("TDS message type " + m.Type);
                }
                tds.Send(4, w.M.ToArray());
            }
        }
        catch (Exception e) when (e is EndOfStreamException || e is IOException) { }
        catch (Exception e) { Log("CONNECTION", null, e.ToString()); }
        finally { try { ses?.Reset(); ses?.Pg?.Dispose(); } catch { } client.Close(); }
    }

    static string TypeName(TdsType t) => t.Code switch
    {
        0x26 => t.Len == 8 ? "BIGINT" : t.Len == 2 ? "SMALLINT" : t.Len == 1 ? "TINYINT" : "INT", 0x38 => "INT", 0x7F => "BIGINT", 0x34 => "SMALLINT", 0x30 => "TINYINT",
        0x68 => "BIT", 0x32 => "BIT", 0x6F => "DATETIME", 0x3D => "DATETIME", 0x2A => "DATETIME2", 0x28 => "DATE", 0x6A or 0x6C => "DECIMAL",
        0x6D => "FLOAT", 0x3E => "FLOAT", 0x24 => "UNIQUEIDENTIFIER", 0xA5 or 0xAD or 0x22 => "VARBINARY", _ => "NVARCHAR"
    };

    static void Rpc(Session ses, byte[] data, TdsWriter w)
    {
        var r = new TdsReader(data); r.SkipAllHeaders();
        int nameLen = r.U16(); string proc;
        if (nameLen == 0xFFFF) { int id = r.U16(); proc = id == 10 ? "sp_executesql" : "proc#" + id; } else proc = r.UStr(nameLen);
        r.U16();
        var pars = new List<(string name, TdsType type, object value)>();
        while (r.P < data.Length && data[r.P] != 0x80 && data[r.P] != 0xFF)
        {
            var name = r.BVarChar(); r.U8(); var t = r.TypeInfo(); pars.Add((name, t, r.Value(t)));
        }
        ses.InProc = true;
        // Only sp_executesql runs; any other procedure, including one created in the database,
        // gets error 2812, unlike SQL Server.
        if (proc.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase) && pars.Count > 0)
        {
            var vars = new Dictionary<string, Var>(StringComparer.OrdinalIgnoreCase);
            // The parameter definition string (the second parameter) is ignored, and each variable
            // is typed from its TDS type alone, unlike SQL Server, which types the parameters by
            // that definition.
            foreach (var p in pars.Skip(2)) vars[p.name] = new Var { Type = TypeName(p.type), Value = p.type.Code == 0x68 && p.value is bool b ? (b ? 1 : 0) : p.value };
            ses.RunBatch(Session.Text(pars[0].value), vars);
        }
        else
        {
            w.Message(true, 2812, 62, 16, "Could not find stored procedure '" + proc + "'.");
            w.Done(0xFF, 0x0002, 0, 0);
        }
        w.ReturnStatus(0);
        w.Done(0xFE, 0, 0, 0);
    }
}
