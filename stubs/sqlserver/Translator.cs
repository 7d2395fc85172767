// Stand-in for SQL Server: turns one parsed T-SQL statement (ScriptDom) into PostgreSQL text.
// Tokens are copied with edits laid over them: names lower-cased and quoted (SQL Server's names are
// case-insensitive), variables replaced by their values, hints and storage options dropped, T-SQL-only forms
// (TOP, UPDATE/DELETE ... FROM, CONVERT styles, IDENTITY, ALTER TABLE ADD) rewritten.
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace EvveRo.Stubs.SqlServer;

class SelectItem { public string Name; public char Kind; }

class Translator : TSqlFragmentVisitor
{
    readonly IList<TSqlParserToken> T;
    readonly Session S;
    readonly Dictionary<int, List<(int end, Func<string> f)>> edits = new();
    public List<SelectItem> Items;      // names and kinds of the outer select list, as SQL Server would name them
    public List<string> After = new();  // statements run after the main one (column names kept as comments)
    QuerySpecification outer;

    public Translator(TSqlFragment f, Session s) { T = f.ScriptTokenStream; S = s; }

    public static string Q(string n) => "\"" + n.ToLowerInvariant().Replace("\"", "\"\"") + "\"";
    public static string Lit(string s) => "'" + s.Replace("'", "''") + "'";

    void Edit(int a, int b, Func<string> f)
    {
        if (!edits.TryGetValue(a, out var l)) edits[a] = l = new();
        l.Add((b, f));
    }
    void Edit(TSqlFragment f, Func<string> g) { if (f != null && f.FirstTokenIndex >= 0) Edit(f.FirstTokenIndex, f.LastTokenIndex, g); }

    public string R(TSqlFragment f) => f == null || f.FirstTokenIndex < 0 ? "" : R(f.FirstTokenIndex, f.LastTokenIndex);
    readonly HashSet<Func<string>> active = new();
    public string R(int a, int b)
    {
        var sb = new StringBuilder();
        for (int i = a; i <= b;)
        {
            if (edits.TryGetValue(i, out var l))
            {
                var best = l.Where(e => e.end <= b && !active.Contains(e.f)).Select((e, k) => (e, k)).OrderByDescending(x => x.e.end).ThenByDescending(x => x.k).Select(x => x.e).FirstOrDefault();
                if (best.f != null)
                {
                    active.Add(best.f); sb.Append(best.f()); active.Remove(best.f);
                    i = best.end + 1; continue;
                }
            }
            sb.Append(Tok(T[i])); i++;
        }
        return sb.ToString();
    }

    static readonly HashSet<string> Bare = new(StringComparer.OrdinalIgnoreCase)
        { "matched", "rows", "only", "next", "first", "offset", "ties", "percent", "nulls", "last", "partition", "over",
          "preceding", "following", "unbounded", "current", "row", "include", "target", "source", "cast", "nullif", "at", "zone", "within", "filter", "using" };

    string Tok(TSqlParserToken t)
    {
        switch (t.TokenType)
        {
            case TSqlTokenType.QuotedIdentifier:
                {
                    var x = t.Text; x = x[0] == '[' ? x.Substring(1, x.Length - 2).Replace("]]", "]") : x.Substring(1, x.Length - 2).Replace("\"\"", "\"");
                    return Q(x);
                }
            case TSqlTokenType.Identifier: return Bare.Contains(t.Text) ? t.Text : Q(t.Text);
            case TSqlTokenType.Variable: return S.VarLiteral(t.Text);
            case TSqlTokenType.UnicodeStringLiteral: return t.Text == "N''" ? "''::citext" : t.Text.Substring(1);
            case TSqlTokenType.AsciiStringLiteral: return t.Text == "''" ? "''::citext" : t.Text;   // '' meets dates and numbers as in SQL Server
            case TSqlTokenType.Semicolon: return " ";
            case TSqlTokenType.Integer: case TSqlTokenType.Numeric: case TSqlTokenType.Real: case TSqlTokenType.Money: return t.Text + " ";   // "0AS x"
            case TSqlTokenType.SingleLineComment: return t.Text.EndsWith("\n") ? t.Text : t.Text + "\n";
            default: return t.Text;
        }
    }

    public static string Name(SchemaObjectName n)
    {
        var b = n.BaseIdentifier.Value;
        var sch = n.SchemaIdentifier?.Value;
        if (b.StartsWith("#")) return Q(b);
        if (sch != null && sch.Equals("INFORMATION_SCHEMA", StringComparison.OrdinalIgnoreCase)) sch = "tsql_information_schema";
        return sch == null ? Q(b) : Q(sch) + "." + Q(b);
    }

    // SQL Server type -> PostgreSQL type.
    public static string PgType(DataTypeReference d, out char kind)
    {
        kind = 's';
        var name = d.Name.BaseIdentifier.Value.ToLowerInvariant();
        var pars = d is ParameterizedDataTypeReference p ? p.Parameters : null;
        string P(int i) => pars != null && pars.Count > i ? pars[i].Value : null;
        switch (name)
        {
            case "int": kind = 'i'; return "integer";
            case "bigint": kind = 'l'; return "bigint";
            // tinyint becomes smallint here, so values from -32768 to 32767 are stored, unlike SQL
            // Server, where tinyint holds only 0 to 255 and a value outside that raises an
            // arithmetic overflow error.
            case "smallint": case "tinyint": kind = 'h'; return "smallint";
            case "bit": kind = 'b'; return "public.tsql_bit";
            case "decimal": case "numeric": kind = 'm'; return P(0) == null ? "numeric(18,0)" : "numeric(" + P(0) + "," + (P(1) ?? "0") + ")";
            case "money": case "smallmoney": kind = 'm'; return "numeric(19,4)";
            // float always maps to double precision here, even when written float(1) to float(24),
            // which SQL Server treats as real with about seven digits of precision.
            case "float": kind = 'f'; return "double precision";
            case "real": kind = 'f'; return "real";
            // Milliseconds are kept as written here, unlike SQL Server: there datetime rounds to
            // steps of .000, .003 and .007 seconds, and smalldatetime rounds to the minute.
            case "datetime": case "smalldatetime": kind = 'd'; return "timestamp(3)";
            // datetimeoffset becomes a timestamp without time zone here, so the offset that SQL
            // Server stores with each value is dropped.
            case "datetime2": case "datetimeoffset": kind = 'd'; return "timestamp";
            case "date": kind = 'D'; return "date";
            case "time": return "time";
            case "uniqueidentifier": kind = 'g'; return "uuid";
            // timestamp and rowversion columns become plain bytea here and hold only what is
            // written to them, unlike SQL Server, which sets a new row version on every insert and
            // update.
            case "varbinary": case "binary": case "image": case "timestamp": case "rowversion": kind = 'x'; return "bytea";
            // char, varchar, nvarchar and every other unlisted type become unbounded citext here,
            // so a declared length is not enforced, whereas SQL Server rejects a value too long
            // for its column with a truncation error.
            default: return "citext";
        }
    }

    // ---------------------------------------------------------------- edits
    public override void ExplicitVisit(SchemaObjectName n) { Edit(n, () => Name(n)); }

    public override void ExplicitVisit(NamedTableReference n)
    {
        base.ExplicitVisit(n);
        var other = S.OtherDatabase(n.SchemaObject, n.Alias?.Value ?? n.SchemaObject.BaseIdentifier.Value);   // [db].[dbo].[t] of another database
        if (other != null) Edit(n.SchemaObject.FirstTokenIndex, n.Alias?.LastTokenIndex ?? n.SchemaObject.LastTokenIndex, () => other);
        // Table hints such as NOLOCK or UPDLOCK are cut out here and have no effect, whereas SQL
        // Server changes how it locks and reads the table for them.
        if (n.TableHints.Count > 0)
        {
            int from = Math.Max(n.SchemaObject.LastTokenIndex, n.Alias?.LastTokenIndex ?? -1) + 1;
            Edit(from, n.LastTokenIndex, () => " ");
        }
    }

    public override void ExplicitVisit(SqlDataTypeReference d) { Edit(d, () => PgType(d, out _)); }
    public override void ExplicitVisit(UserDataTypeReference d) { Edit(d, () => PgType(d, out _)); }
    public override void ExplicitVisit(XmlDataTypeReference d) { Edit(d, () => "citext"); }

    public override void ExplicitVisit(GlobalVariableExpression g) { Edit(g, () => S.VarLiteral(g.Name)); }

    public override void ExplicitVisit(FunctionCall f)
    {
        base.ExplicitVisit(f);
        var n = f.FunctionName.Value.ToUpperInvariant();
        int ni = f.FunctionName.FirstTokenIndex;
        switch (n)
        {
            // Without Unify, ISNULL becomes coalesce, whose result type PostgreSQL resolves from
            // all its arguments. SQL Server's ISNULL instead returns the type of its first
            // argument, so a longer replacement string is truncated to fit.
            case "ISNULL":
                Edit(ni, ni, () => "coalesce");
                if (Unify && f.Parameters.Count == 2) Edit(f, () => Chain("public.tsql_isnull", f.Parameters));
                break;
            case "COUNT": case "COUNT_BIG":
                Edit(ni, ni, () => "count");
                if (n == "COUNT") Edit(f, () => "(" + R(f) + ")::int");
                break;
            case "DATEADD": case "DATEDIFF": case "DATEPART": case "DATENAME": case "DATEDIFF_BIG":
                Edit(ni, ni, () => n == "DATEDIFF_BIG" ? "datediff" : n.ToLowerInvariant());
                if (f.Parameters.Count > 0) { var u = f.Parameters[0]; Edit(u, () => Lit(T[u.FirstTokenIndex].Text.Trim('[', ']', '\''))); }
                break;
            case "ERROR_MESSAGE": case "ERROR_NUMBER": case "ERROR_LINE": case "ERROR_SEVERITY": case "ERROR_STATE":
            case "ERROR_PROCEDURE": case "XACT_STATE":
                Edit(f, () => S.ErrorFunction(n)); break;
            case "SCOPE_IDENTITY": Edit(ni, ni, () => "public.scope_identity"); break;
            case "CHAR": case "FORMAT": case "SUM": case "UPPER": case "LOWER": Edit(ni, ni, () => "public.tsql_" + n.ToLowerInvariant()); break;
            case "STRING_AGG" when f.WithinGroupClause != null && f.Parameters.Count == 2:
                Edit(f, () => "string_agg((" + R(f.Parameters[0]) + ")::text, " + R(f.Parameters[1]) + " " + R(f.WithinGroupClause.OrderByClause) + ")");
                break;
            case "LEFT": case "RIGHT": Edit(ni, ni, () => n.ToLowerInvariant()); break;
            default:
                if (f.CallTarget == null) Edit(ni, ni, () => n.ToLowerInvariant());
                break;
        }
    }

    // A T-SQL LIKE pattern may hold character classes ('%-rd 7[^0-9]%'), which PostgreSQL's LIKE reads as plain
    // text: such a pattern is matched with SIMILAR TO, which takes % and _ as LIKE does and the classes as SQL Server.
    public override void ExplicitVisit(LikePredicate l)
    {
        base.ExplicitVisit(l);
        Edit(l, () =>
        {
            var p = R(l.SecondExpression);
            if (!p.Contains('[')) return R(l);
            return R(l.FirstExpression) + (l.NotDefined ? " NOT" : "") + " SIMILAR TO (" + p + ")" + (l.EscapeExpression != null ? " ESCAPE " + R(l.EscapeExpression) : "") + " ";
        });
    }

    public override void ExplicitVisit(NextValueForExpression n) { Edit(n, () => "nextval(" + Lit(Name(n.SequenceName)) + ")"); }

    public override void ExplicitVisit(ParameterlessCall p)
    {
        // Every parameterless call other than CURRENT_TIMESTAMP gives the fixed text 'dbo' here.
        // This covers CURRENT_USER, SESSION_USER, SYSTEM_USER and USER, for which SQL Server
        // returns the actual user or login name.
        if (p.ParameterlessCallType == ParameterlessCallType.CurrentTimestamp) Edit(p, () => "public.getdate()");
        else Edit(p, () => "'dbo'");
    }

    public override void ExplicitVisit(ConvertCall c) { base.ExplicitVisit(c); Edit(c, () => Convert(c.DataType, c.Parameter, c.Style)); }
    public override void ExplicitVisit(TryConvertCall c) { base.ExplicitVisit(c); Edit(c, () => Convert(c.DataType, c.Parameter, c.Style)); }
    public override void ExplicitVisit(TryCastCall c) { base.ExplicitVisit(c); Edit(c, () => "CAST(" + R(c.Parameter) + " AS " + PgType(c.DataType, out _) + ")"); }

    string Convert(DataTypeReference d, ScalarExpression e, ScalarExpression style)
    {
        var t = PgType(d, out var k);
        if (style != null && k == 's' && style is IntegerLiteral il)
        {
            string fmt = il.Value switch
            {
                "120" or "20" => "YYYY-MM-DD HH24:MI:SS", "121" or "21" => "YYYY-MM-DD HH24:MI:SS.MS",
                "126" or "127" => "YYYY-MM-DD\"T\"HH24:MI:SS.MS", "23" => "YYYY-MM-DD", "112" => "YYYYMMDD", "102" => "YYYY.MM.DD",
                "111" => "YYYY/MM/DD", "108" or "114" => "HH24:MI:SS", "103" => "DD/MM/YYYY", "101" => "MM/DD/YYYY", "104" => "DD.MM.YYYY",
                _ => null
            };
            var len = d is ParameterizedDataTypeReference pd && pd.Parameters.Count > 0 && int.TryParse(pd.Parameters[0].Value, out var n) ? n : 0;
            if (fmt == null) { }
            else if (il.Value == "126" || il.Value == "127")   // no fraction when the milliseconds are 0
                return (len > 0 ? "left(" : "") + "public.tsql_iso8601(CAST(" + R(e) + " AS timestamp))" + (len > 0 ? ", " + len + ")" : "") + "::citext";
            else return (len > 0 ? "left(" : "") + "to_char(CAST(" + R(e) + " AS timestamp), '" + fmt + "')" + (len > 0 ? ", " + len + ")" : "") + "::citext";
        }
        return "CAST(" + R(e) + " AS " + t + ")";
    }

    // Set after PostgreSQL refused to mix the result types of a COALESCE, ISNULL or CASE: they become calls of
    // compat.sql's tsql_coalesce, tsql_isnull and tsql_pick, whose overloads convert the string side to the number
    // or date side, as SQL Server's implicit conversion does (ISNULL keeps the type of its first argument).
    public bool Unify;
    static readonly Regex Unknown = new(@"^\s*'(?:[^']|'')*'\s*$");
    string Arg(ScalarExpression x) { var r = R(x); return Unknown.IsMatch(r) ? "CAST(" + r + " AS citext)" : r; }
    static bool IsNull(ScalarExpression x) => x is NullLiteral || x is ParenthesisExpression p && IsNull(p.Expression);
    string Chain(string fn, IList<ScalarExpression> args)
    {
        var a = args.Where(x => !IsNull(x)).ToList();
        if (a.Count == 0) return "NULL";
        var r = Arg(a[^1]);
        for (int i = a.Count - 2; i >= 0; i--) r = fn + "(" + Arg(a[i]) + ", " + r + ")";
        return r;
    }
    // CASE WHEN p1 THEN r1 WHEN p2 THEN r2 ELSE e END -> tsql_pick(p1, r1, tsql_pick(p2, r2, e)); the last branch
    // without an ELSE stays a CASE of one result type.
    string Pick(IList<(string when, ScalarExpression then)> branches, ScalarExpression otherwise)
    {
        var e = otherwise == null || IsNull(otherwise) ? null : Arg(otherwise);
        for (int i = branches.Count - 1; i >= 0; i--)
            e = e == null ? "CASE WHEN " + branches[i].when + " THEN " + R(branches[i].then) + " END"
                : "public.tsql_pick(" + branches[i].when + ", " + Arg(branches[i].then) + ", " + e + ")";
        return e;
    }
    public override void ExplicitVisit(CoalesceExpression c)
    {
        base.ExplicitVisit(c);
        if (Unify) Edit(c, () => Chain("public.tsql_coalesce", c.Expressions));
    }
    public override void ExplicitVisit(SearchedCaseExpression c)
    {
        base.ExplicitVisit(c);
        if (Unify) Edit(c, () => Pick(c.WhenClauses.Select(w => ("(" + R(w.WhenExpression) + ")", w.ThenExpression)).ToList(), c.ElseExpression));
    }
    public override void ExplicitVisit(SimpleCaseExpression c)
    {
        base.ExplicitVisit(c);
        if (Unify) Edit(c, () => Pick(c.WhenClauses.Select(w => ("(" + R(c.InputExpression) + ") = (" + R(w.WhenExpression) + ")", w.ThenExpression)).ToList(), c.ElseExpression));
    }

    public override void ExplicitVisit(IIfCall c)
    {
        base.ExplicitVisit(c);
        Edit(c, () => Unify ? Pick(new List<(string, ScalarExpression)> { ("(" + R(c.Predicate) + ")", c.ThenExpression) }, c.ElseExpression)
            : "CASE WHEN " + R(c.Predicate) + " THEN " + R(c.ThenExpression) + " ELSE " + R(c.ElseExpression) + " END");
    }

    public override void ExplicitVisit(QuerySpecification q)
    {
        outer ??= q;
        base.ExplicitVisit(q);
        if (q.TopRowFilter != null)
        {
            var top = q.TopRowFilter;
            Edit(top, () => " ");
            bool paren = inUnion.Contains(q);
            Edit(q, () => (paren ? "(" : "") + R(q) + " LIMIT (" + R(top.Expression) + ")" + (paren ? ")" : ""));
        }
        foreach (var e in q.SelectElements)
            if (e is SelectScalarExpression se && se.ColumnName != null && se.ColumnName.FirstTokenIndex < se.Expression.FirstTokenIndex)
                Edit(se, () => R(se.Expression) + " AS " + Q(se.ColumnName.Value));
            else if (e is SelectScalarExpression se2 && se2.ColumnName != null)
                Edit(se2.ColumnName, () => Q(se2.ColumnName.Value));
            else if (e is SelectSetVariable sv)
                Edit(sv, () => R(sv.Expression));
    }

    readonly HashSet<QueryExpression> inUnion = new();
    public override void ExplicitVisit(BinaryQueryExpression b)
    {
        bool top = !inUnion.Contains(b);
        inUnion.Add(b.FirstQueryExpression); inUnion.Add(b.SecondQueryExpression);
        base.ExplicitVisit(b);
        if (Unify && top && Probe != null) UnifyUnion(b);
    }

    // The column types of a UNION's branches as PostgreSQL sees them (null when it can't tell); set with Unify.
    public Func<string, List<string>> Probe;
    static readonly string[] Precedence = { "timestamp without time zone", "date", "double precision", "real", "numeric", "bigint", "integer", "smallint", "boolean" };

    // SQL Server gives each column of a UNION the type of highest precedence among its branches: the others are cast to it.
    void UnifyUnion(BinaryQueryExpression b)
    {
        var leaves = new List<QueryExpression>();
        void Walk(QueryExpression q) { if (q is BinaryQueryExpression x) { Walk(x.FirstQueryExpression); Walk(x.SecondQueryExpression); } else leaves.Add(q); }
        Walk(b);
        var specs = leaves.Select(q => (q is QueryParenthesisExpression p ? p.QueryExpression : q) as QuerySpecification).ToList();
        if (specs.Any(q => q == null)) return;
        var types = leaves.Select(q => Probe("SELECT * FROM (" + R(q) + ") AS \"tsql_u\" LIMIT 0")).ToList();
        if (types.Any(t => t == null) || types.Select(t => t.Count).Distinct().Count() != 1) return;
        for (int c = 0; c < types[0].Count; c++)
        {
            var target = Precedence.FirstOrDefault(p => types.Any(t => t[c] == p));
            if (target == null) continue;
            for (int k = 0; k < specs.Count; k++)
                if (types[k][c] != target && specs[k].SelectElements[c] is SelectScalarExpression se)
                {
                    var e = se.Expression; var to = target == "timestamp without time zone" ? "timestamp" : target;
                    Edit(e, () => "CAST((" + R(e) + ") AS " + to + ")");
                }
        }
    }

    public override void ExplicitVisit(SelectStatement s)
    {
        base.ExplicitVisit(s);
        if (s.Into != null && s.Into.BaseIdentifier.Value.StartsWith("#")) Edit(s.Into, () => "TEMP " + Name(s.Into));
        if (s.Into == null) return;
        var names = Enumerable.Range(s.FirstTokenIndex, s.LastTokenIndex - s.FirstTokenIndex + 1).Select(i => T[i])
            .Where(t => t.TokenType == TSqlTokenType.Identifier || t.TokenType == TSqlTokenType.QuotedIdentifier).Select(t => Lit(t.Text.Trim('[', ']', '"')));
        var tables = new Tables(); s.Accept(tables);
        After.Add("DO $n$BEGIN PERFORM public.tsql_name_columns(" + Lit(Name(s.Into)) + "::regclass, ARRAY[" + string.Join(", ", names) + "]::text[], ARRAY["
            + string.Join(", ", tables.L) + "]::text[]); END$n$");
    }
    class Tables : TSqlFragmentVisitor
    {
        public List<string> L = new();
        public override void Visit(NamedTableReference n) => L.Add(Lit(Name(n.SchemaObject)));
    }

    public override void ExplicitVisit(AssignmentSetClause a)
    {
        base.ExplicitVisit(a);
        if (a.Column != null)
        {
            var ids = a.Column.MultiPartIdentifier.Identifiers; var col = Q(ids[ids.Count - 1].Value);
            Edit(a, () => col + " = " + (a.AssignmentKind == AssignmentKind.Equals ? "" : col + Op(a.AssignmentKind)) + R(a.NewValue));
        }
    }
    static string Op(AssignmentKind k) => k switch { AssignmentKind.AddEquals => " + ", AssignmentKind.SubtractEquals => " - ", AssignmentKind.MultiplyEquals => " * ", AssignmentKind.DivideEquals => " / ", _ => " + " };

    public override void ExplicitVisit(InsertSpecification i)
    {
        base.ExplicitVisit(i);
        int k = i.FirstTokenIndex + 1; while (T[k].TokenType == TSqlTokenType.WhiteSpace) k++;
        if (T[k].TokenType != TSqlTokenType.Into) Edit(i.Target, () => " INTO " + R(i.Target));
    }

    public override void ExplicitVisit(UnqualifiedJoin j)
    {
        base.ExplicitVisit(j);
        if (j.UnqualifiedJoinType == UnqualifiedJoinType.CrossApply || j.UnqualifiedJoinType == UnqualifiedJoinType.OuterApply)
        {
            bool outerApply = j.UnqualifiedJoinType == UnqualifiedJoinType.OuterApply;
            Edit(j, () => R(j.FirstTableReference) + (outerApply ? " LEFT JOIN LATERAL " : " CROSS JOIN LATERAL ") + R(j.SecondTableReference) + (outerApply ? " ON true" : ""));
        }
    }

    public string RenderExpr(TSqlFragment f) { f.Accept(this); return R(f); }

    // ---------------------------------------------------------------- statements
    public string Translate(TSqlStatement st)
    {
        st.Accept(this);
        if (outer != null)
            Items = outer.SelectElements.Select(e => e switch
            {
                SelectScalarExpression se when se.ColumnName != null => new SelectItem { Name = se.ColumnName.Value, Kind = KindOf(se.Expression) },
                SelectScalarExpression se when se.Expression is ColumnReferenceExpression cr && cr.MultiPartIdentifier != null =>
                    new SelectItem { Name = cr.MultiPartIdentifier.Identifiers.Last().Value, Kind = KindOf(se.Expression) },
                SelectScalarExpression se => new SelectItem { Name = "", Kind = KindOf(se.Expression) },
                _ => null
            }).ToList();
        if (Items != null && Items.Any(i => i == null)) Items = null;
        switch (st)
        {
            case UpdateStatement u: return Update(u.UpdateSpecification);
            case DeleteStatement d: return Delete(d.DeleteSpecification);
            case CreateTableStatement c: return CreateTable(c);
            case AlterTableAddTableElementStatement a: return AlterAdd(a);
            case AlterTableAlterColumnStatement a:
                {
                    var n = "ALTER TABLE " + Name(a.SchemaObjectName) + " "; var c = Q(a.ColumnIdentifier.Value); var parts = new List<string>();
                    if (a.DataType != null) { var t = PgType(a.DataType, out _); parts.Add("ALTER COLUMN " + c + " TYPE " + t + " USING " + c + "::" + t); }
                    if (a.AlterTableAlterColumnOption == AlterTableAlterColumnOption.Null) parts.Add("ALTER COLUMN " + c + " DROP NOT NULL");
                    if (a.AlterTableAlterColumnOption == AlterTableAlterColumnOption.NotNull) parts.Add("ALTER COLUMN " + c + " SET NOT NULL");
                    return parts.Count == 0 ? null : n + string.Join(", ", parts);
                }
            // IF EXISTS makes dropping a missing column or constraint a silent no-op here, while
            // SQL Server raises an error unless the statement itself says IF EXISTS.
            case AlterTableDropTableElementStatement a:
                return "ALTER TABLE " + Name(a.SchemaObjectName) + " " + string.Join(", ", a.AlterTableDropTableElements.Select(e =>
                    "DROP " + (e.TableElementType == TableElementType.Column ? "COLUMN" : "CONSTRAINT") + " IF EXISTS " + Q(e.Name.Value)));
            // Enabling or disabling constraints and DROP TRIGGER produce no statement here, so
            // they change nothing, and CREATE TRIGGER throws. SQL Server carries out all of these.
            case AlterTableConstraintModificationStatement: case DropTriggerStatement: return null;
            case CreateTriggerStatement: throw new NotSupportedException("triggers");
            case CreateIndexStatement ci:
                // IF NOT EXISTS turns an index whose name is already taken into a silent no-op
                // here, where SQL Server raises an error.
                return "CREATE " + (ci.Unique ? "UNIQUE " : "") + "INDEX IF NOT EXISTS " + Q(ci.Name.Value) + " ON " + Name(ci.OnName) + " (" +
                    string.Join(", ", ci.Columns.Select(c => R(c.Column) + (c.SortOrder == SortOrder.Descending ? " DESC" : ""))) + ")" +
                    (ci.IncludeColumns.Count > 0 ? " INCLUDE (" + string.Join(", ", ci.IncludeColumns.Select(R)) + ")" : "") +
                    (ci.FilterPredicate != null ? " WHERE " + R(ci.FilterPredicate) : "");
            case DropIndexStatement di:
                // A missing index is skipped silently here because of IF EXISTS, unlike a plain
                // DROP INDEX in SQL Server, which fails.
                return string.Join("; ", di.DropIndexClauses.OfType<DropIndexClause>().Select(c =>
                    "DROP INDEX IF EXISTS " + (c.Object.SchemaIdentifier != null ? Q(c.Object.SchemaIdentifier.Value) : "\"dbo\"") + "." + Q(c.Index.Value)));
            case CreateSequenceStatement sq:
                return "CREATE SEQUENCE " + Name(sq.Name) + " " + string.Concat(Enumerable.Range(sq.Name.LastTokenIndex + 1, sq.LastTokenIndex - sq.Name.LastTokenIndex)
                    .Select(i => T[i].TokenType == TSqlTokenType.Variable ? S.VarLiteral(T[i].Text) : T[i].TokenType == TSqlTokenType.Semicolon ? "" : T[i].Text));
            case DropSequenceStatement ds: return "DROP SEQUENCE " + string.Join(", ", ds.Objects.Select(Name));
            case CreateSchemaStatement cs:
                After.Add("COMMENT ON SCHEMA " + Q(cs.Name.Value) + " IS " + Lit(cs.Name.Value));
                // An existing schema is accepted silently here, while CREATE SCHEMA in SQL Server
                // fails when the schema already exists.
                return "CREATE SCHEMA IF NOT EXISTS " + Q(cs.Name.Value);
            case ViewStatementBody v: return View(v);
            case MergeStatement m:
                {
                    var s = R(m);
                    s = Regex.Replace(s, @"\bBY\s+TARGET\b", "", RegexOptions.IgnoreCase);
                    if (!Regex.IsMatch(s, @"^\s*MERGE\s+INTO\b", RegexOptions.IgnoreCase)) s = Regex.Replace(s, @"^\s*MERGE\b", "MERGE INTO", RegexOptions.IgnoreCase);
                    return s;
                }
        }
        return R(st);
    }

    static char KindOf(ScalarExpression e) => e switch
    {
        CastCall c => K(c.DataType), ConvertCall c => K(c.DataType),
        FunctionCall f when f.FunctionName.Value.Equals("COUNT", StringComparison.OrdinalIgnoreCase) => 'i',
        _ => '\0'
    };
    static char K(DataTypeReference d) { PgType(d, out var k); return k == 'b' ? 'b' : '\0'; }

    string Where(WhereClause w) => w?.SearchCondition == null ? null : R(w.SearchCondition);

    // The table reference in FROM that an UPDATE/DELETE target names (by alias or by table name).
    static NamedTableReference Find(TableReference r, string name)
    {
        switch (r)
        {
            case NamedTableReference n:
                if (n.Alias != null ? n.Alias.Value.Equals(name, StringComparison.OrdinalIgnoreCase)
                    : n.SchemaObject.BaseIdentifier.Value.Equals(name, StringComparison.OrdinalIgnoreCase)) return n;
                return null;
            case JoinTableReference j: return Find(j.FirstTableReference, name) ?? Find(j.SecondTableReference, name);
            case JoinParenthesisTableReference p: return Find(p.Join, name);
        }
        return null;
    }

    string Rewrite(bool update, TableReference target, FromClause from, WhereClause where, TopRowFilter top, IList<SetClause> sets)
    {
        var tn = target as NamedTableReference;
        var cond = Where(where);
        var limit = top != null ? " LIMIT (" + R(top.Expression) + ")" : "";
        if (from != null && tn != null)
        {
            // through a subquery, so that the names in SET and WHERE resolve as in T-SQL
            var hit = from.TableReferences.Select(r => Find(r, tn.SchemaObject.BaseIdentifier.Value)).FirstOrDefault(x => x != null);
            var tables = string.Join(", ", from.TableReferences.Select(R));
            var table = Name((hit ?? tn).SchemaObject);
            var refName = hit == null ? table : hit.Alias != null ? Q(hit.Alias.Value) : Q(hit.SchemaObject.BaseIdentifier.Value);
            if (hit == null) tables = table + ", " + tables;
            if (!update)
                return "DELETE FROM " + table + " WHERE ctid IN (SELECT " + refName + ".ctid FROM " + tables + (cond != null ? " WHERE " + cond : "") + limit + ")";
            var a = sets.OfType<AssignmentSetClause>().Where(x => x.Column != null).ToList();
            var cols = a.Select(x => Q(x.Column.MultiPartIdentifier.Identifiers.Last().Value)).ToList();
            var exprs = a.Select((x, k) => (x.AssignmentKind == AssignmentKind.Equals ? "" : refName + "." + cols[k] + Op(x.AssignmentKind)) + "(" + R(x.NewValue) + ") AS \"tsql_c" + k + "\"");
            return "UPDATE " + table + " AS \"tsql_t\" SET " + string.Join(", ", cols.Select((c, k) => c + " = \"tsql_s\".\"tsql_c" + k + "\"")) +
                " FROM (SELECT " + refName + ".ctid AS \"tsql_ctid\", " + string.Join(", ", exprs) + " FROM " + tables + (cond != null ? " WHERE " + cond : "") + limit +
                ") AS \"tsql_s\" WHERE \"tsql_t\".ctid = \"tsql_s\".\"tsql_ctid\"";
        }
        var name = tn != null ? Name(tn.SchemaObject) : R(target);
        var alias = tn?.Alias != null ? " AS " + Q(tn.Alias.Value) : "";
        string head(string al) => update ? "UPDATE " + name + al + " SET " + string.Join(", ", sets.Select(R)) : "DELETE FROM " + name + al;
        if (top != null)
            return head("") + " WHERE ctid IN (SELECT ctid FROM " + name + alias + (cond != null ? " WHERE " + cond : "") + limit + ")";
        return head(alias) + (cond != null ? " WHERE " + cond : "");
    }

    string Update(UpdateSpecification u) =>
        Rewrite(true, u.Target, u.FromClause, u.WhereClause, u.TopRowFilter, u.SetClauses);
    string Delete(DeleteSpecification d) => Rewrite(false, d.Target, d.FromClause, d.WhereClause, d.TopRowFilter, null);

    string Column(ColumnDefinition c, string table)
    {
        var t = c.DataType == null ? "citext" : PgType(c.DataType, out _);
        var sb = new StringBuilder(Q(c.ColumnIdentifier.Value) + " ");
        // Computed columns here are always citext and always STORED. SQL Server gives them the
        // type of their expression and, unless they are PERSISTED, computes them when they are
        // read.
        if (c.ComputedColumnExpression != null) sb.Append("citext GENERATED ALWAYS AS (" + R(c.ComputedColumnExpression) + ") STORED");
        else sb.Append(c.IdentityOptions != null && t.StartsWith("numeric") ? "bigint" : t);
        if (c.IdentityOptions != null) sb.Append(" GENERATED BY DEFAULT AS IDENTITY" + (c.IdentityOptions.IdentitySeed != null ?
            " (START WITH " + R(c.IdentityOptions.IdentitySeed) + " INCREMENT BY " + R(c.IdentityOptions.IdentityIncrement) + ")" : ""));
        if (c.DefaultConstraint != null) sb.Append(" DEFAULT " + R(c.DefaultConstraint.Expression));
        // A column-level REFERENCES constraint falls to the empty case and is dropped here, and
        // the names of column constraints are not kept, whereas SQL Server creates and names them.
        foreach (var k in c.Constraints)
            sb.Append(k switch
            {
                NullableConstraintDefinition n => n.Nullable ? " NULL" : " NOT NULL",
                UniqueConstraintDefinition u => u.IsPrimaryKey ? " PRIMARY KEY" : " UNIQUE",
                DefaultConstraintDefinition d => " DEFAULT " + R(d.Expression),
                CheckConstraintDefinition ch => " CHECK (" + R(ch.CheckCondition) + ")",
                _ => ""
            });
        After.Add("COMMENT ON COLUMN " + table + "." + Q(c.ColumnIdentifier.Value) + " IS " + Lit(c.ColumnIdentifier.Value));
        return sb.ToString();
    }

    string Constraint(ConstraintDefinition k) => k switch
    {
        UniqueConstraintDefinition u => (u.ConstraintIdentifier != null ? "CONSTRAINT " + Q(u.ConstraintIdentifier.Value) + " " : "") +
            (u.IsPrimaryKey ? "PRIMARY KEY (" : "UNIQUE (") + string.Join(", ", u.Columns.Select(c => R(c.Column))) + ")",
        CheckConstraintDefinition ch => "CHECK (" + R(ch.CheckCondition) + ")",
        ForeignKeyConstraintDefinition f => (f.ConstraintIdentifier != null ? "CONSTRAINT " + Q(f.ConstraintIdentifier.Value) + " " : "") +
            "FOREIGN KEY (" + string.Join(", ", f.Columns.Select(c => Q(c.Value))) + ") REFERENCES " + Name(f.ReferenceTableName) +
            " (" + string.Join(", ", f.ReferencedTableColumns.Select(c => Q(c.Value))) + ")",
        _ => null
    };

    string CreateTable(CreateTableStatement c)
    {
        var name = Name(c.SchemaObjectName);
        var parts = c.Definition.ColumnDefinitions.Select(x => Column(x, name))
            .Concat(c.Definition.TableConstraints.Select(Constraint).Where(x => x != null));
        After.Add("COMMENT ON TABLE " + name + " IS " + Lit(c.SchemaObjectName.BaseIdentifier.Value));
        return "CREATE " + (c.SchemaObjectName.BaseIdentifier.Value.StartsWith("#") ? "TEMP " : "") + "TABLE " + name + " (" + string.Join(", ", parts) + ")";
    }

    // the view's T-SQL text is kept for sys.sql_modules.definition, its name as written in its comment
    string View(ViewStatementBody v)
    {
        var name = Name(v.SchemaObjectName);
        var text = string.Concat(Enumerable.Range(v.FirstTokenIndex, v.LastTokenIndex - v.FirstTokenIndex + 1).Select(i => T[i].Text));
        After.Add("COMMENT ON VIEW " + name + " IS " + Lit(v.SchemaObjectName.BaseIdentifier.Value));
        After.Add("INSERT INTO public.tsql_modules VALUES (" + Lit(name) + "::regclass, " + Lit(text) + ") ON CONFLICT (object_id) DO UPDATE SET definition = EXCLUDED.definition");
        // CREATE VIEW quietly replaces an existing view of the same name here, whereas SQL Server
        // raises an error for it.
        return "CREATE OR REPLACE VIEW " + name + " AS " + R(v.SelectStatement);
    }

    string AlterAdd(AlterTableAddTableElementStatement a)
    {
        var name = Name(a.SchemaObjectName);
        var parts = a.Definition.ColumnDefinitions.Select(x => "ADD COLUMN " + Column(x, name)).ToList();
        foreach (var k in a.Definition.TableConstraints)
            if (k is DefaultConstraintDefinition d) parts.Add("ALTER COLUMN " + Q(d.Column.Value) + " SET DEFAULT " + R(d.Expression));
            else { var s = Constraint(k); if (s != null) parts.Add("ADD " + s); }
        return parts.Count == 0 ? null : "ALTER TABLE " + name + " " + string.Join(", ", parts);
    }
}
