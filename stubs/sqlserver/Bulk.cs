// Stand-in for SQL Server: the bulk load that SqlBulkCopy sends. Its probe ("select @@trancount; SET FMTONLY ON
// select * from T SET FMTONLY OFF exec ..sp_tablecollations_100 N'T'") runs as an ordinary batch; "insert bulk T (...)"
// names the table; the BulkLoad message (COLMETADATA and ROW tokens) then becomes multi-row INSERTs.
using System.Text.RegularExpressions;

namespace EvveRo.Stubs.SqlServer;

partial class Session
{
    string bulkTable; bool bulkKeepIdentity;

    public bool Bulk(string sql)
    {
        var m = Regex.Match(sql, @"^\s*insert\s+bulk\s+(.+?)\s*\((.*)\)\s*(with\s*\((.*)\))?\s*$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
        if (!m.Success) return false;
        // The database part of the name is dropped (TableName keeps only the last two parts), so
        // the rows always go to this database, unlike SQL Server, which loads into the database
        // that is named.
        bulkTable = TableName(m.Groups[1].Value);
        bulkKeepIdentity = m.Groups[4].Value.IndexOf("KEEP_IDENTITY", StringComparison.OrdinalIgnoreCase) >= 0;
        Out.Done(0xFD, 0x0001, 0, 0);
        return true;
    }

    // [db].[schema].[table] -> "schema"."table"
    static string TableName(string name)
    {
        var parts = Regex.Matches(name, @"\[((?:[^\]]|\]\])+)\]|""([^""]+)""|([^.\s]+)").Select(p => p.Groups[1].Success ? p.Groups[1].Value.Replace("]]", "]") : p.Groups[2].Success ? p.Groups[2].Value : p.Groups[3].Value).ToList();
        if (parts.Count > 2) parts = parts.Skip(parts.Count - 2).ToList();
        if (parts.Count == 1 && parts[0].StartsWith("#")) return Translator.Q(parts[0]);
        if (parts.Count == 1) parts.Insert(0, "dbo");
        if (parts[0].Equals("INFORMATION_SCHEMA", StringComparison.OrdinalIgnoreCase)) parts[0] = "tsql_information_schema";
        return string.Join(".", parts.Select(Translator.Q));
    }

    void BulkCollations(string table)
    {
        var t = TableName(table);
        var items = new[] { "colid", "name", "tds_collation", "collation" }.Select(n => new SelectItem { Name = n }).ToList();
        // Every citext column reports the same fixed collation and every other column reports
        // none, whereas SQL Server reports each character column's own collation.
        RunPg("SELECT a.attnum::int, a.attname::citext, CASE WHEN a.atttypid = 'citext'::regtype THEN '\\x0904d00034'::bytea END, " +
              "CASE WHEN a.atttypid = 'citext'::regtype THEN 'SQL_Latin1_General_CP1_CI_AS' END FROM pg_attribute a " +
              "WHERE a.attrelid = " + Translator.Lit(t) + "::regclass AND a.attnum > 0 AND NOT a.attisdropped ORDER BY a.attnum", null, items, 0xC1);
    }

    public void BulkLoad(byte[] data)
    {
        try
        {
            if (bulkTable == null) throw new TsqlError(4804, "While reading current row from host, a premature end-of-message was encountered.");
            var r = new TdsReader(data);
            if (r.U8() != 0x81) throw new TsqlError(4804, "The bulk load stream does not start with column metadata.");
            int n = r.U16(); var types = new List<TdsType>(); var names = new List<string>();
            for (int i = 0; i < n; i++) { r.I32(); r.U16(); types.Add(r.TypeInfo()); names.Add(r.BVarChar()); }
            var skip = new HashSet<int>();
            if (!bulkKeepIdentity)
            {
                var ident = new List<object[]>();
                RunPg("SELECT a.attname::text FROM pg_attribute a WHERE a.attrelid = " + Translator.Lit(bulkTable) + "::regclass AND a.attidentity <> ''", ident, null);
                for (int i = 0; i < n; i++) if (ident.Any(x => ((string)x[0]).Equals(names[i], StringComparison.OrdinalIgnoreCase))) skip.Add(i);
            }
            var rows = new List<string>();
            while (r.P < data.Length && r.B[r.P] == 0xD1)
            {
                r.U8();
                var vals = new List<string>();
                for (int i = 0; i < n; i++) { var v = r.Value(types[i], true); if (!skip.Contains(i)) vals.Add(Literal(v)); }
                rows.Add("(" + string.Join(", ", vals) + ")");
            }
            var cols = string.Join(", ", names.Where((_, i) => !skip.Contains(i)).Select(Translator.Q));
            int total = 0;
            for (int k = 0; k < rows.Count; k += 500)
            {
                var pg = "INSERT INTO " + bulkTable + " (" + cols + ") VALUES " + string.Join(", ", rows.Skip(k).Take(500));
                var discard = Out; Out = new TdsWriter();
                try { RunPg(pg, null, null, 0xC3); } finally { Out = discard; }
                total += rowCount;
            }
            Out.Done(0xFD, 0x0010, 0xC3, total);
        }
        catch (TsqlError e) { Out.Message(true, e.Number, e.State, e.Severity, e.Message); Out.Done(0xFD, 0x0002, 0, 0); }
        finally { bulkTable = null; }
    }
}
