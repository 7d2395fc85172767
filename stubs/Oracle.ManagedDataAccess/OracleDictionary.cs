// Part of the stand-in for Oracle.ManagedDataAccess (ODP.NET managed driver): the Oracle data
// dictionary views that EvveRo queries (ALL_TABLES, ALL_VIEWS, ALL_TAB_COLS, ALL_CONSTRAINTS,
// USER_CONSTRAINTS, ALL_CONS_COLUMNS) and Oracle's TO_DATE, made on the PostgreSQL database from
// its catalogs. A PostgreSQL schema plays the part of an Oracle owner, and PostgreSQL types are
// shown under the Oracle type names, lengths, precisions and scales that hold the same values.
using System.Collections.Generic;
using Npgsql;

namespace Oracle.ManagedDataAccess.Client
{
    static class OracleDictionary
    {
        internal const string Schema = "oracle_dictionary";

        static readonly HashSet<string> ready = new HashSet<string>();

        const string Skip = "('pg_catalog','information_schema','pg_toast','" + Schema + "')";

        /// <summary>
        /// user_constraints keeps constraints on tables owned by the current_user role, in any
        /// schema, while Oracle's USER_CONSTRAINTS lists those on tables in the current user's own
        /// schema.
        /// </summary>
        const string Create = @"
CREATE SCHEMA IF NOT EXISTS " + Schema + @";
CREATE OR REPLACE VIEW " + Schema + @".all_tables AS
    SELECT table_schema::text AS owner, table_name::text AS table_name
    FROM information_schema.tables WHERE table_type = 'BASE TABLE' AND table_schema NOT IN " + Skip + @";
CREATE OR REPLACE VIEW " + Schema + @".all_views AS
    SELECT table_schema::text AS owner, table_name::text AS view_name
    FROM information_schema.views WHERE table_schema NOT IN " + Skip + @";
CREATE OR REPLACE VIEW " + Schema + @".all_tab_cols AS
    SELECT c.table_schema::text AS owner, c.table_name::text AS table_name, c.column_name::text AS column_name,
        CASE
            WHEN c.udt_name = 'varchar' AND c.character_maximum_length IS NOT NULL THEN 'VARCHAR2'
            WHEN c.udt_name IN ('varchar', 'text') THEN 'CLOB'
            WHEN c.udt_name = 'bpchar' THEN 'CHAR'
            WHEN c.udt_name IN ('int2', 'int4', 'int8', 'numeric') THEN 'NUMBER'
            WHEN c.udt_name IN ('float4', 'float8') THEN 'FLOAT'
            WHEN c.udt_name = 'date' THEN 'DATE'
            WHEN c.udt_name = 'timestamp' THEN 'TIMESTAMP(' || c.datetime_precision || ')'
            WHEN c.udt_name = 'timestamptz' THEN 'TIMESTAMP(' || c.datetime_precision || ') WITH TIME ZONE'
            WHEN c.udt_name = 'bool' THEN 'BOOLEAN'
            WHEN c.udt_name = 'bytea' THEN 'BLOB'
            ELSE upper(c.udt_name::text)
        END AS data_type,
        CASE
            WHEN c.udt_name IN ('varchar', 'bpchar') AND c.character_maximum_length IS NOT NULL THEN c.character_maximum_length
            WHEN c.udt_name IN ('int2', 'int4', 'int8', 'numeric', 'float4', 'float8') THEN 22
            WHEN c.udt_name = 'date' THEN 7
            WHEN c.udt_name = 'timestamp' THEN 11
            WHEN c.udt_name = 'timestamptz' THEN 13
            WHEN c.udt_name = 'bool' THEN 1
            ELSE 4000
        END::integer AS data_length,
        CASE c.udt_name
            WHEN 'int2' THEN 5 WHEN 'int4' THEN 10 WHEN 'int8' THEN 19
            WHEN 'numeric' THEN c.numeric_precision WHEN 'float4' THEN 63 WHEN 'float8' THEN 126
        END::integer AS data_precision,
        CASE
            WHEN c.udt_name IN ('int2', 'int4', 'int8') THEN 0
            WHEN c.udt_name = 'numeric' THEN c.numeric_scale
            WHEN c.udt_name IN ('timestamp', 'timestamptz') THEN c.datetime_precision
        END::integer AS data_scale,
        CASE c.is_nullable WHEN 'YES' THEN 'Y' ELSE 'N' END AS nullable,
        c.ordinal_position::integer AS column_id,
        'NO'::text AS hidden_column
    FROM information_schema.columns c WHERE c.table_schema NOT IN " + Skip + @";
CREATE OR REPLACE VIEW " + Schema + @".all_constraints AS
    SELECT n.nspname::text AS owner, con.conname::text AS constraint_name,
        CASE con.contype WHEN 'p' THEN 'P' WHEN 'u' THEN 'U' WHEN 'f' THEN 'R' WHEN 'c' THEN 'C' ELSE upper(con.contype::text) END AS constraint_type,
        cl.relname::text AS table_name
    FROM pg_constraint con JOIN pg_class cl ON cl.oid = con.conrelid JOIN pg_namespace n ON n.oid = cl.relnamespace
    WHERE n.nspname NOT IN " + Skip + @";
CREATE OR REPLACE VIEW " + Schema + @".user_constraints AS
    SELECT a.* FROM " + Schema + @".all_constraints a
    JOIN pg_namespace n ON n.nspname = a.owner JOIN pg_class cl ON cl.relnamespace = n.oid AND cl.relname = a.table_name
    WHERE pg_get_userbyid(cl.relowner) = current_user;
CREATE OR REPLACE VIEW " + Schema + @".all_cons_columns AS
    SELECT n.nspname::text AS owner, con.conname::text AS constraint_name, cl.relname::text AS table_name,
        a.attname::text AS column_name, k.ord::integer AS position
    FROM pg_constraint con JOIN pg_class cl ON cl.oid = con.conrelid JOIN pg_namespace n ON n.oid = cl.relnamespace
    CROSS JOIN LATERAL unnest(con.conkey) WITH ORDINALITY AS k(attnum, ord)
    JOIN pg_attribute a ON a.attrelid = con.conrelid AND a.attnum = k.attnum
    WHERE n.nspname NOT IN " + Skip + @";
CREATE OR REPLACE FUNCTION " + Schema + @".to_date(text, text) RETURNS timestamp
    LANGUAGE sql STABLE AS 'SELECT pg_catalog.to_timestamp($1, $2)::timestamp';";

        /// <summary>
        /// Makes the views once a database, unless they are there already.
        /// </summary>
        internal static void Ensure(NpgsqlConnection connection)
        {
            string key = connection.Host + ":" + connection.Port + "/" + connection.Database;
            lock (ready)
            {
                if (ready.Contains(key))
                    return;
                using (var check = new NpgsqlCommand("SELECT to_regprocedure('" + Schema + ".to_date(text,text)') IS NOT NULL", connection))
                {
                    if (!(bool)check.ExecuteScalar())
                    {
                        using (var transaction = connection.BeginTransaction())
                        using (var create = new NpgsqlCommand(Create, connection, transaction))
                        {
                            create.ExecuteNonQuery();
                            transaction.Commit();
                        }
                    }
                }
                ready.Add(key);
            }
        }
    }
}
