-- Stand-in for SQL Server: what each new PostgreSQL database gets so that translated T-SQL runs on it
-- (case-insensitive text, dbo, T-SQL functions, the sys.* and INFORMATION_SCHEMA views the code reads; names as
-- created, kept in the objects' comments).
-- The stand-in runs it statement by statement on each database whenever it changed; what exists already stays.
CREATE EXTENSION IF NOT EXISTS citext;
-- a three-part name of another database is read there through dblink (Pg.cs, OtherDatabase)
CREATE EXTENSION IF NOT EXISTS dblink SCHEMA public;
CREATE SCHEMA IF NOT EXISTS dbo;
CREATE SCHEMA IF NOT EXISTS sys;
CREATE SCHEMA IF NOT EXISTS tsql_information_schema;
CREATE DOMAIN public.tsql_bit AS smallint;

CREATE OR REPLACE FUNCTION public.tsql_concat(text, text) RETURNS text LANGUAGE sql IMMUTABLE AS 'SELECT $1 || $2';
CREATE OPERATOR public.+ (LEFTARG = text, RIGHTARG = text, FUNCTION = public.tsql_concat);
CREATE OR REPLACE FUNCTION public.getdate() RETURNS timestamp LANGUAGE sql STABLE AS 'SELECT clock_timestamp()::timestamp(3)';
CREATE OR REPLACE FUNCTION public.sysdatetime() RETURNS timestamp LANGUAGE sql STABLE AS 'SELECT clock_timestamp()::timestamp';
CREATE OR REPLACE FUNCTION public.getutcdate() RETURNS timestamp LANGUAGE sql STABLE AS 'SELECT (clock_timestamp() AT TIME ZONE ''UTC'')::timestamp(3)';
CREATE OR REPLACE FUNCTION public.len(text) RETURNS int LANGUAGE sql IMMUTABLE AS 'SELECT length(rtrim($1))';
CREATE OR REPLACE FUNCTION public.datalength(text) RETURNS int LANGUAGE sql IMMUTABLE AS 'SELECT octet_length($1)';
CREATE OR REPLACE FUNCTION public.charindex(text, text, int DEFAULT 1) RETURNS int LANGUAGE sql IMMUTABLE AS
  'SELECT CASE WHEN strpos(lower(substr($2, $3)), lower($1)) = 0 THEN 0 ELSE strpos(lower(substr($2, $3)), lower($1)) + $3 - 1 END';
CREATE OR REPLACE FUNCTION public.newid() RETURNS uuid LANGUAGE sql VOLATILE AS 'SELECT gen_random_uuid()';
CREATE OR REPLACE FUNCTION public.char(int) RETURNS text LANGUAGE sql IMMUTABLE AS 'SELECT chr($1)';
CREATE OR REPLACE FUNCTION public.space(int) RETURNS text LANGUAGE sql IMMUTABLE AS 'SELECT repeat('' '', $1)';
CREATE OR REPLACE FUNCTION public.quotename(text) RETURNS text LANGUAGE sql IMMUTABLE AS 'SELECT ''['' || replace($1, '']'', '']]'') || '']''';
CREATE OR REPLACE FUNCTION public.str(double precision, int DEFAULT 10, int DEFAULT 0) RETURNS text LANGUAGE sql IMMUTABLE AS 'SELECT lpad(round($1::numeric, $3)::text, $2)';
CREATE OR REPLACE FUNCTION public.isnumeric(text) RETURNS int LANGUAGE sql IMMUTABLE AS 'SELECT CASE WHEN $1 ~ ''^\s*[-+]?([0-9]+\.?[0-9]*|\.[0-9]+)\s*$'' THEN 1 ELSE 0 END';
CREATE OR REPLACE FUNCTION public.db_name() RETURNS citext LANGUAGE sql STABLE AS
  'SELECT coalesce(shobj_description(oid, ''pg_database''), datname)::citext FROM pg_database WHERE datname = current_database()';
CREATE OR REPLACE FUNCTION public.db_id() RETURNS int LANGUAGE sql STABLE AS 'SELECT 1';
CREATE OR REPLACE FUNCTION public.user_name() RETURNS citext LANGUAGE sql STABLE AS 'SELECT ''dbo''::citext';
CREATE OR REPLACE FUNCTION public.suser_sname() RETURNS citext LANGUAGE sql STABLE AS 'SELECT ''sa''::citext';
CREATE OR REPLACE FUNCTION public.host_name() RETURNS citext LANGUAGE sql STABLE AS 'SELECT ''localhost''::citext';
CREATE OR REPLACE FUNCTION public.year(timestamp) RETURNS int LANGUAGE sql IMMUTABLE AS 'SELECT extract(year FROM $1)::int';
CREATE OR REPLACE FUNCTION public.month(timestamp) RETURNS int LANGUAGE sql IMMUTABLE AS 'SELECT extract(month FROM $1)::int';
CREATE OR REPLACE FUNCTION public.day(timestamp) RETURNS int LANGUAGE sql IMMUTABLE AS 'SELECT extract(day FROM $1)::int';
CREATE OR REPLACE FUNCTION public.tsql_unit(text) RETURNS text LANGUAGE sql IMMUTABLE AS $$
  SELECT CASE lower($1) WHEN 'yy' THEN 'year' WHEN 'yyyy' THEN 'year' WHEN 'mm' THEN 'month' WHEN 'm' THEN 'month'
    WHEN 'dd' THEN 'day' WHEN 'd' THEN 'day' WHEN 'dy' THEN 'doy' WHEN 'dayofyear' THEN 'doy' WHEN 'hh' THEN 'hour'
    WHEN 'mi' THEN 'minute' WHEN 'n' THEN 'minute' WHEN 'ss' THEN 'second' WHEN 's' THEN 'second' WHEN 'ms' THEN 'millisecond'
    WHEN 'wk' THEN 'week' WHEN 'ww' THEN 'week' WHEN 'dw' THEN 'dow' WHEN 'weekday' THEN 'dow' WHEN 'qq' THEN 'quarter' WHEN 'q' THEN 'quarter'
    ELSE lower($1) END $$;
CREATE OR REPLACE FUNCTION public.dateadd(text, double precision, timestamp) RETURNS timestamp LANGUAGE sql IMMUTABLE AS $$
  SELECT CASE public.tsql_unit($1) WHEN 'quarter' THEN $3 + make_interval(months => 3 * trunc($2)::int)
    WHEN 'week' THEN $3 + make_interval(weeks => trunc($2)::int) WHEN 'millisecond' THEN $3 + $2 * interval '1 millisecond'
    WHEN 'doy' THEN $3 + make_interval(days => trunc($2)::int)
    ELSE $3 + (trunc($2) || ' ' || public.tsql_unit($1))::interval END $$;
CREATE OR REPLACE FUNCTION public.datediff(text, timestamp, timestamp) RETURNS int LANGUAGE sql IMMUTABLE AS $$
  SELECT (CASE public.tsql_unit($1)
    WHEN 'year' THEN extract(year FROM $3) - extract(year FROM $2)
    WHEN 'quarter' THEN (extract(year FROM $3) - extract(year FROM $2)) * 4 + extract(quarter FROM $3) - extract(quarter FROM $2)
    WHEN 'month' THEN (extract(year FROM $3) - extract(year FROM $2)) * 12 + extract(month FROM $3) - extract(month FROM $2)
    WHEN 'week' THEN (date_trunc('day', $3)::date - extract(dow FROM $3)::int - (date_trunc('day', $2)::date - extract(dow FROM $2)::int)) / 7
    WHEN 'millisecond' THEN floor(extract(epoch FROM date_trunc('milliseconds', $3)) * 1000) - floor(extract(epoch FROM date_trunc('milliseconds', $2)) * 1000)
    WHEN 'doy' THEN date_trunc('day', $3)::date - date_trunc('day', $2)::date
    ELSE floor(extract(epoch FROM date_trunc(public.tsql_unit($1), $3) - date_trunc(public.tsql_unit($1), $2))
      / extract(epoch FROM ('1 ' || public.tsql_unit($1))::interval)) END)::int $$;
CREATE OR REPLACE FUNCTION public.datepart(text, timestamp) RETURNS int LANGUAGE sql IMMUTABLE AS
  $$ SELECT CASE public.tsql_unit($1) WHEN 'dow' THEN extract(dow FROM $2)::int + 1 ELSE date_part(public.tsql_unit($1), $2)::int END $$;

CREATE OR REPLACE FUNCTION public.tsql_relation(n text, OUT o oid, OUT k "char") LANGUAGE plpgsql STABLE AS $$
DECLARE p text[]; s text;
BEGIN
  p := string_to_array(lower(replace(replace(replace(n, '[', ''), ']', ''), '"', '')), '.');
  n := p[array_length(p, 1)];
  s := CASE WHEN array_length(p, 1) >= 2 THEN p[array_length(p, 1) - 1] END;
  IF n LIKE '#%' THEN
    SELECT c.oid, c.relkind INTO o, k FROM pg_class c WHERE c.relname = n AND c.relnamespace = pg_my_temp_schema();
    RETURN;
  END IF;
  IF s IS NULL OR s = '' THEN s := 'dbo'; END IF;
  SELECT c.oid, c.relkind INTO o, k FROM pg_class c JOIN pg_namespace ns ON ns.oid = c.relnamespace WHERE c.relname = n AND ns.nspname = s;
  IF o IS NULL THEN
    SELECT x.oid, 'C' INTO o, k FROM pg_constraint x JOIN pg_namespace ns ON ns.oid = x.connamespace WHERE x.conname = n AND ns.nspname = s LIMIT 1;
  END IF;
END $$;
CREATE OR REPLACE FUNCTION public.object_id(n text, t text DEFAULT NULL) RETURNS int LANGUAGE sql STABLE AS $$
  SELECT CASE WHEN t IS NULL OR (upper(trim(t)) = 'U' AND r.k IN ('r', 'p')) OR (upper(trim(t)) = 'V' AND r.k = 'v')
    OR (upper(trim(t)) IN ('PK', 'F', 'UQ', 'D', 'C') AND r.k = 'C') THEN r.o::int END FROM public.tsql_relation(n) r $$;
CREATE OR REPLACE FUNCTION public.object_name(int) RETURNS citext LANGUAGE sql STABLE AS 'SELECT coalesce(obj_description(oid, ''pg_class''), relname)::citext FROM pg_class WHERE oid = $1::oid';
CREATE OR REPLACE FUNCTION public.object_schema_name(int) RETURNS citext LANGUAGE sql STABLE AS
  'SELECT ns.nspname::citext FROM pg_class c JOIN pg_namespace ns ON ns.oid = c.relnamespace WHERE c.oid = $1::oid';
CREATE OR REPLACE FUNCTION public.schema_name(int) RETURNS citext LANGUAGE sql STABLE AS 'SELECT coalesce(obj_description(oid, ''pg_namespace''), nspname)::citext FROM pg_namespace WHERE oid = $1::oid';
CREATE OR REPLACE FUNCTION public.schema_name() RETURNS citext LANGUAGE sql STABLE AS 'SELECT ''dbo''::citext';
CREATE OR REPLACE FUNCTION public.schema_id(text) RETURNS int LANGUAGE sql STABLE AS 'SELECT oid::int FROM pg_namespace WHERE nspname = lower($1)';
CREATE OR REPLACE FUNCTION public.scope_identity() RETURNS numeric LANGUAGE plpgsql VOLATILE AS
  'BEGIN RETURN lastval(); EXCEPTION WHEN others THEN RETURN NULL; END';
CREATE OR REPLACE FUNCTION public.ident_current(n text) RETURNS numeric LANGUAGE plpgsql VOLATILE AS $$
DECLARE q text; v bigint;
BEGIN
  SELECT pg_get_serial_sequence(r.o::regclass::text, a.attname) INTO q
    FROM public.tsql_relation(n) r JOIN pg_attribute a ON a.attrelid = r.o AND a.attidentity <> '' LIMIT 1;
  IF q IS NULL THEN RETURN NULL; END IF;
  EXECUTE 'SELECT last_value FROM ' || q INTO v; RETURN v;
END $$;
CREATE OR REPLACE FUNCTION public.tsql_rows(oid) RETURNS bigint LANGUAGE plpgsql VOLATILE AS $$
DECLARE v bigint; BEGIN EXECUTE 'SELECT count(*) FROM ' || $1::regclass::text INTO v; RETURN v; END $$;
CREATE OR REPLACE FUNCTION public.tsql_typename(oid) RETURNS citext LANGUAGE sql STABLE AS $$
  SELECT (CASE WHEN $1 = 'public.tsql_bit'::regtype THEN 'bit' WHEN $1 = 'citext'::regtype THEN 'nvarchar' ELSE
    CASE format_type($1, NULL) WHEN 'integer' THEN 'int' WHEN 'bigint' THEN 'bigint' WHEN 'smallint' THEN 'smallint' WHEN 'boolean' THEN 'bit'
    WHEN 'numeric' THEN 'decimal' WHEN 'double precision' THEN 'float' WHEN 'real' THEN 'real' WHEN 'timestamp without time zone' THEN 'datetime'
    WHEN 'date' THEN 'date' WHEN 'time without time zone' THEN 'time' WHEN 'bytea' THEN 'varbinary' WHEN 'uuid' THEN 'uniqueidentifier'
    ELSE 'nvarchar' END END)::citext $$;
CREATE OR REPLACE FUNCTION public.tsql_typeid(oid) RETURNS int LANGUAGE sql STABLE AS $$
  SELECT CASE public.tsql_typename($1) WHEN 'int' THEN 56 WHEN 'bigint' THEN 127 WHEN 'smallint' THEN 52 WHEN 'bit' THEN 104 WHEN 'decimal' THEN 106
    WHEN 'float' THEN 62 WHEN 'real' THEN 59 WHEN 'datetime' THEN 61 WHEN 'date' THEN 40 WHEN 'time' THEN 41 WHEN 'varbinary' THEN 165
    WHEN 'uniqueidentifier' THEN 36 ELSE 231 END $$;

CREATE OR REPLACE VIEW sys.schemas AS SELECT n.oid::int AS schema_id, coalesce(obj_description(n.oid, 'pg_namespace'), n.nspname)::citext AS name, 1 AS principal_id FROM pg_namespace n
  WHERE n.nspname NOT IN ('pg_catalog', 'information_schema', 'pg_toast', 'sys', 'tsql_information_schema', 'public') AND n.nspname NOT LIKE 'pg\_%';
CREATE OR REPLACE VIEW sys.objects AS
  SELECT c.oid::int AS object_id, coalesce(obj_description(c.oid, 'pg_class'), c.relname)::citext AS name, c.relnamespace::int AS schema_id, 0 AS parent_object_id,
    (CASE c.relkind WHEN 'v' THEN 'V' ELSE 'U' END)::citext AS type,
    (CASE c.relkind WHEN 'v' THEN 'VIEW' ELSE 'USER_TABLE' END)::citext AS type_desc,
    false AS is_ms_shipped, now()::timestamp AS create_date, now()::timestamp AS modify_date
  FROM pg_class c JOIN sys.schemas s ON s.schema_id = c.relnamespace::int WHERE c.relkind IN ('r', 'p', 'v')
  UNION ALL
  SELECT x.oid::int, x.conname::citext, x.connamespace::int, x.conrelid::int,
    (CASE x.contype WHEN 'p' THEN 'PK' WHEN 'u' THEN 'UQ' WHEN 'f' THEN 'F' ELSE 'C' END)::citext,
    (CASE x.contype WHEN 'p' THEN 'PRIMARY_KEY_CONSTRAINT' WHEN 'u' THEN 'UNIQUE_CONSTRAINT' WHEN 'f' THEN 'FOREIGN_KEY_CONSTRAINT' ELSE 'CHECK_CONSTRAINT' END)::citext,
    false, now()::timestamp, now()::timestamp
  FROM pg_constraint x JOIN sys.schemas s ON s.schema_id = x.connamespace::int;
CREATE OR REPLACE VIEW sys.tables AS SELECT * FROM sys.objects WHERE type = 'U';
CREATE OR REPLACE VIEW sys.views AS SELECT * FROM sys.objects WHERE type = 'V';
CREATE OR REPLACE VIEW sys.columns AS
  SELECT a.attrelid::int AS object_id, coalesce(col_description(a.attrelid, a.attnum), a.attname)::citext AS name, a.attnum::int AS column_id,
    public.tsql_typeid(a.atttypid)::smallint AS system_type_id, public.tsql_typeid(a.atttypid) AS user_type_id,
    (CASE WHEN a.atttypid = 'citext'::regtype THEN -1 WHEN a.attlen > 0 THEN a.attlen ELSE -1 END)::smallint AS max_length,
    (CASE WHEN a.atttypid = 'numeric'::regtype AND a.atttypmod > 0 THEN ((a.atttypmod - 4) >> 16) ELSE 0 END)::smallint AS precision,
    (CASE WHEN a.atttypid = 'numeric'::regtype AND a.atttypmod > 0 THEN ((a.atttypmod - 4) & 65535) ELSE 0 END)::smallint AS scale,
    NOT a.attnotnull AS is_nullable, a.attidentity <> '' AS is_identity, false AS is_computed,
    (CASE WHEN a.atttypid = 'citext'::regtype THEN 'SQL_Latin1_General_CP1_CI_AS' END)::citext AS collation_name
  FROM pg_attribute a WHERE a.attnum > 0 AND NOT a.attisdropped
    AND (a.attrelid::int IN (SELECT object_id FROM sys.objects) OR a.attrelid IN (SELECT oid FROM pg_class WHERE relnamespace = pg_my_temp_schema()));
-- SELECT ... INTO makes its columns lower-cased: each gets, as its comment, the name as the statement wrote it
-- or else as a source table keeps it (tempdb.sys.columns reads # tables made this way).
CREATE OR REPLACE FUNCTION public.tsql_name_columns(t regclass, names text[], sources text[]) RETURNS void LANGUAGE plpgsql AS $$
DECLARE a name; n text;
BEGIN
  FOR a IN SELECT attname FROM pg_attribute WHERE attrelid = t AND attnum > 0 AND NOT attisdropped LOOP
    n := (SELECT x FROM unnest(names) x WHERE lower(x) = a LIMIT 1);
    IF n IS NULL THEN
      n := (SELECT col_description(r.o, c.attnum) FROM unnest(sources) s, public.tsql_relation(s) r JOIN pg_attribute c ON c.attrelid = r.o
        WHERE c.attname = a AND col_description(r.o, c.attnum) IS NOT NULL LIMIT 1);
    END IF;
    IF n IS NOT NULL THEN EXECUTE format('COMMENT ON COLUMN %s.%I IS %L', t, a, n); END IF;
  END LOOP;
END $$;
CREATE OR REPLACE VIEW sys.types AS SELECT DISTINCT public.tsql_typename(t.oid) AS name, public.tsql_typeid(t.oid)::smallint AS system_type_id,
  public.tsql_typeid(t.oid) AS user_type_id FROM pg_type t WHERE t.typtype IN ('b', 'd') AND t.typnamespace IN ('pg_catalog'::regnamespace, 'public'::regnamespace);
CREATE OR REPLACE VIEW sys.indexes AS
  SELECT i.indrelid::int AS object_id, c.relname::citext AS name, (CASE WHEN i.indisprimary THEN 1 ELSE row_number() OVER (PARTITION BY i.indrelid ORDER BY i.indexrelid) + 1 END)::int AS index_id,
    (CASE WHEN i.indisprimary THEN 1 ELSE 2 END)::smallint AS type, (CASE WHEN i.indisprimary THEN 'CLUSTERED' ELSE 'NONCLUSTERED' END)::citext AS type_desc,
    i.indisunique AS is_unique, i.indisprimary AS is_primary_key
  FROM pg_index i JOIN pg_class c ON c.oid = i.indexrelid JOIN sys.tables t ON t.object_id = i.indrelid::int;
CREATE OR REPLACE VIEW sys.partitions AS
  SELECT t.object_id::bigint * 10 AS partition_id, t.object_id, (CASE WHEN EXISTS (SELECT 1 FROM pg_index i WHERE i.indrelid = t.object_id::oid AND i.indisprimary) THEN 1 ELSE 0 END) AS index_id,
    1 AS partition_number, public.tsql_rows(t.object_id::oid) AS rows
  FROM sys.tables t;
CREATE OR REPLACE VIEW sys.databases AS SELECT d.oid::int AS database_id, coalesce(shobj_description(d.oid, 'pg_database'), d.datname)::citext AS name, 'SQL_Latin1_General_CP1_CI_AS'::citext AS collation_name, 150 AS compatibility_level FROM pg_database d WHERE NOT d.datistemplate;

CREATE OR REPLACE VIEW tsql_information_schema.tables AS
  SELECT public.db_name() AS table_catalog, s.name AS table_schema, o.name AS table_name,
    (CASE o.type WHEN 'V' THEN 'VIEW' ELSE 'BASE TABLE' END)::citext AS table_type
  FROM sys.objects o JOIN sys.schemas s ON s.schema_id = o.schema_id WHERE o.type IN ('U', 'V');
CREATE OR REPLACE VIEW tsql_information_schema.columns AS
  SELECT public.db_name() AS table_catalog, s.name AS table_schema, o.name AS table_name, c.name AS column_name,
    c.column_id AS ordinal_position, pg_get_expr(d.adbin, d.adrelid)::citext AS column_default,
    (CASE WHEN c.is_nullable THEN 'YES' ELSE 'NO' END)::citext AS is_nullable, public.tsql_typename(a.atttypid) AS data_type,
    (CASE WHEN a.atttypid = 'citext'::regtype THEN -1 END)::int AS character_maximum_length,
    (CASE WHEN c.precision > 0 THEN c.precision::int END)::smallint AS numeric_precision, (CASE WHEN c.precision > 0 THEN c.scale::int END) AS numeric_scale
  FROM sys.columns c JOIN sys.objects o ON o.object_id = c.object_id JOIN sys.schemas s ON s.schema_id = o.schema_id
  JOIN pg_attribute a ON a.attrelid = c.object_id::oid AND a.attnum = c.column_id
  LEFT JOIN pg_attrdef d ON d.adrelid = a.attrelid AND d.adnum = a.attnum;
CREATE OR REPLACE VIEW tsql_information_schema.schemata AS SELECT public.db_name() AS catalog_name, name AS schema_name, 'dbo'::citext AS schema_owner FROM sys.schemas;
CREATE OR REPLACE FUNCTION public.tsql_char(int) RETURNS text LANGUAGE sql IMMUTABLE AS 'SELECT chr($1)';
-- UPPER and LOWER keep SQL Server's case-insensitive comparison (UPPER(Name) = @Name).
CREATE OR REPLACE FUNCTION public.tsql_upper(text) RETURNS citext LANGUAGE sql IMMUTABLE AS 'SELECT upper($1)::citext';
CREATE OR REPLACE FUNCTION public.tsql_lower(text) RETURNS citext LANGUAGE sql IMMUTABLE AS 'SELECT lower($1)::citext';
CREATE OR REPLACE FUNCTION public.tsql_format(timestamp, text) RETURNS text LANGUAGE sql IMMUTABLE AS $$
  SELECT to_char($1, replace(replace(replace(replace(replace(replace(replace($2, 'yyyy', 'YYYY'), 'dd', 'DD'),
    'HH', 'HH24'), 'mm', 'MI'), 'ss', 'SS'), 'fff', 'MS'), 'tt', 'AM')) $$;
CREATE OR REPLACE FUNCTION public.tsql_format(numeric, text) RETURNS text LANGUAGE sql IMMUTABLE AS 'SELECT $1::text';
-- SQL Server converts the string side to a number where text meets a number, and adds days to a datetime.
CREATE OR REPLACE FUNCTION public.tsql_ti(citext) RETURNS numeric LANGUAGE sql IMMUTABLE AS 'SELECT CASE WHEN trim($1::text) = '''' THEN 0 ELSE numeric_in(trim($1::text)::cstring, 1700, -1) END';
DO $$DECLARE t text; o text; f text; BEGIN
  FOREACH t IN ARRAY ARRAY['citext', 'text'] LOOP
    FOREACH o IN ARRAY ARRAY['=', '<>', '<', '>', '<=', '>='] LOOP
      f := 'tsql_num_' || t || '_' || md5(o);
      EXECUTE format('CREATE OR REPLACE FUNCTION public.%I(%s, bigint) RETURNS boolean LANGUAGE sql IMMUTABLE AS ''SELECT public.tsql_ti($1::citext) %s $2''', f || 'a', t, o);
      EXECUTE format('CREATE OR REPLACE FUNCTION public.%I(bigint, %s) RETURNS boolean LANGUAGE sql IMMUTABLE AS ''SELECT $1 %s public.tsql_ti($2::citext)''', f || 'b', t, o);
      BEGIN EXECUTE format('CREATE OPERATOR public.%s (LEFTARG = %s, RIGHTARG = bigint, FUNCTION = public.%I)', o, t, f || 'a'); EXCEPTION WHEN duplicate_function THEN NULL; END;
      BEGIN EXECUTE format('CREATE OPERATOR public.%s (LEFTARG = bigint, RIGHTARG = %s, FUNCTION = public.%I)', o, t, f || 'b'); EXCEPTION WHEN duplicate_function THEN NULL; END;
    END LOOP;
  END LOOP;
END$$;
CREATE OR REPLACE FUNCTION public.tsql_bool_eq(boolean, integer) RETURNS boolean LANGUAGE sql IMMUTABLE AS 'SELECT $1 = ($2 <> 0)';
CREATE OR REPLACE FUNCTION public.tsql_bool_ne(boolean, integer) RETURNS boolean LANGUAGE sql IMMUTABLE AS 'SELECT $1 <> ($2 <> 0)';
CREATE OPERATOR public.= (LEFTARG = boolean, RIGHTARG = integer, FUNCTION = public.tsql_bool_eq);
CREATE OPERATOR public.<> (LEFTARG = boolean, RIGHTARG = integer, FUNCTION = public.tsql_bool_ne);
CREATE OR REPLACE FUNCTION public.tsql_addd(timestamp, double precision) RETURNS timestamp LANGUAGE sql IMMUTABLE AS $$SELECT $1 + $2 * interval '1 day'$$;
CREATE OR REPLACE FUNCTION public.tsql_subd(timestamp, double precision) RETURNS timestamp LANGUAGE sql IMMUTABLE AS $$SELECT $1 - $2 * interval '1 day'$$;
CREATE OPERATOR public.+ (LEFTARG = timestamp, RIGHTARG = double precision, FUNCTION = public.tsql_addd);
CREATE OPERATOR public.- (LEFTARG = timestamp, RIGHTARG = double precision, FUNCTION = public.tsql_subd);
-- Strings are assigned to number and date columns as SQL Server converts them implicitly ('' is 0 and 1900-01-01);
-- the types' input functions read them, so that these casts don't call themselves.
CREATE OR REPLACE FUNCTION public.tsql_in(t text, v text) RETURNS text LANGUAGE sql IMMUTABLE AS $$
  SELECT CASE t WHEN 'integer' THEN 'int4in(' || v || ')' WHEN 'bigint' THEN 'int8in(' || v || ')' WHEN 'smallint' THEN 'int2in(' || v || ')'
    WHEN 'numeric' THEN 'numeric_in(' || v || ', 1700, -1)' WHEN 'double precision' THEN 'float8in(' || v || ')'
    WHEN 'timestamp' THEN 'timestamp_in(' || v || ', 1114, -1)' WHEN 'date' THEN 'date_in(' || v || ')' END $$;
DO $$DECLARE s text; t text; f text; BEGIN
  FOREACH s IN ARRAY ARRAY['text', 'citext'] LOOP
    FOREACH t IN ARRAY ARRAY['integer', 'bigint', 'smallint', 'numeric', 'double precision', 'timestamp', 'date'] LOOP
      f := 'tsql_' || s || '_' || replace(t, ' ', '_');
      EXECUTE format('CREATE OR REPLACE FUNCTION public.%I(%s) RETURNS %s LANGUAGE sql IMMUTABLE STRICT AS %L', f, s, t,
        'SELECT CASE WHEN btrim($1::text) = '''' THEN ' || public.tsql_in(t, quote_literal(CASE WHEN t IN ('timestamp', 'date') THEN '1900-01-01' ELSE '0' END) || '::cstring')
        || ' ELSE ' || public.tsql_in(t, 'btrim($1::text)::cstring') || ' END');
      BEGIN EXECUTE format('DROP CAST IF EXISTS (%s AS %s)', s, t); EXCEPTION WHEN others THEN NULL; END;
      BEGIN EXECUTE format('CREATE CAST (%s AS %s) WITH FUNCTION public.%I(%s) AS ASSIGNMENT', s, t, f, s); EXCEPTION WHEN duplicate_object THEN NULL; END;
    END LOOP;
    BEGIN EXECUTE format('CREATE CAST (%s AS uuid) WITH INOUT AS ASSIGNMENT', s); EXCEPTION WHEN duplicate_object THEN NULL; END;
  END LOOP;
END$$;
-- Dates compared with strings; '' is 1900-01-01 as in SQL Server.
CREATE OR REPLACE FUNCTION public.tsql_td(citext) RETURNS timestamp LANGUAGE sql IMMUTABLE AS
  'SELECT CASE WHEN trim($1::text) = '''' THEN ''1900-01-01''::timestamp ELSE timestamp_in($1::text::cstring, 1114, -1) END';
DO $$DECLARE d text; t text; o text; f text; BEGIN
  FOREACH d IN ARRAY ARRAY['timestamp', 'date'] LOOP
   FOREACH t IN ARRAY ARRAY['citext', 'text'] LOOP
    FOREACH o IN ARRAY ARRAY['=', '<>', '<', '>', '<=', '>='] LOOP
      f := 'tsql_cmp_' || d || '_' || t || '_' || md5(o);
      EXECUTE format('CREATE OR REPLACE FUNCTION public.%I(%s, %s) RETURNS boolean LANGUAGE sql IMMUTABLE AS ''SELECT $1 %s public.tsql_td($2::citext)::%s''', f || 'a', d, t, o, d);
      EXECUTE format('CREATE OR REPLACE FUNCTION public.%I(%s, %s) RETURNS boolean LANGUAGE sql IMMUTABLE AS ''SELECT public.tsql_td($1::citext)::%s %s $2''', f || 'b', t, d, d, o);
      BEGIN EXECUTE format('CREATE OPERATOR public.%s (LEFTARG = %s, RIGHTARG = %s, FUNCTION = public.%I)', o, d, t, f || 'a'); EXCEPTION WHEN duplicate_function THEN NULL; END;
      BEGIN EXECUTE format('CREATE OPERATOR public.%s (LEFTARG = %s, RIGHTARG = %s, FUNCTION = public.%I)', o, t, d, f || 'b'); EXCEPTION WHEN duplicate_function THEN NULL; END;
    END LOOP;
   END LOOP;
  END LOOP;
END$$;
CREATE OR REPLACE FUNCTION public.rtrim(numeric) RETURNS text LANGUAGE sql IMMUTABLE AS 'SELECT $1::text';
CREATE OR REPLACE FUNCTION public.ltrim(numeric) RETURNS text LANGUAGE sql IMMUTABLE AS 'SELECT $1::text';
CREATE OR REPLACE FUNCTION public.tsql_sagg(text, numeric, text) RETURNS text LANGUAGE sql IMMUTABLE AS
  'SELECT CASE WHEN $2 IS NULL THEN $1 WHEN $1 IS NULL THEN $2::text ELSE $1 || $3 || $2::text END';
CREATE AGGREGATE public.string_agg(numeric, text) (SFUNC = public.tsql_sagg, STYPE = text);
CREATE OR REPLACE FUNCTION public.parsename(text, int) RETURNS citext LANGUAGE sql IMMUTABLE AS $$
  SELECT (string_to_array(replace(replace($1, '[', ''), ']', ''), '.'))[array_length(string_to_array($1, '.'), 1) - $2 + 1]::citext $$;
CREATE OR REPLACE VIEW sys.key_constraints AS SELECT name, object_id, schema_id, parent_object_id, type, type_desc, 1 AS unique_index_id FROM sys.objects WHERE type IN ('PK', 'UQ');
CREATE OR REPLACE VIEW sys.index_columns AS
  SELECT i.indrelid::int AS object_id, x.index_id, k.n::int AS index_column_id, i.indkey[k.n - 1]::int AS column_id, k.n::int AS key_ordinal,
    false AS is_descending_key, false AS is_included_column
  FROM pg_index i JOIN sys.indexes x ON x.object_id = i.indrelid::int AND x.name = (SELECT relname FROM pg_class WHERE oid = i.indexrelid)
  CROSS JOIN LATERAL generate_series(1, i.indnkeyatts) AS k(n);
CREATE OR REPLACE VIEW sys.sequences AS SELECT c.oid::int AS object_id, c.relname::citext AS name, c.relnamespace::int AS schema_id, s.seqstart AS start_value,
  s.seqincrement AS increment, pg_sequence_last_value(c.oid) AS current_value FROM pg_sequence s JOIN pg_class c ON c.oid = s.seqrelid
  WHERE NOT EXISTS (SELECT 1 FROM pg_depend d WHERE d.objid = c.oid AND d.deptype IN ('i', 'a'));
-- SUM keeps SQL Server's result types: int for int, bigint for bigint.
CREATE OR REPLACE FUNCTION public.tsql_int4(bigint) RETURNS int LANGUAGE sql IMMUTABLE AS 'SELECT $1::int';
CREATE OR REPLACE FUNCTION public.tsql_int8(numeric) RETURNS bigint LANGUAGE sql IMMUTABLE AS 'SELECT $1::bigint';
CREATE AGGREGATE public.tsql_sum(integer) (SFUNC = int4_sum, STYPE = bigint, FINALFUNC = public.tsql_int4);
CREATE AGGREGATE public.tsql_sum(smallint) (SFUNC = int2_sum, STYPE = bigint, FINALFUNC = public.tsql_int4);
CREATE AGGREGATE public.tsql_sum(bigint) (SFUNC = int8_sum, STYPE = numeric, FINALFUNC = public.tsql_int8);
CREATE AGGREGATE public.tsql_sum(numeric) (SFUNC = numeric_add, STYPE = numeric);
CREATE AGGREGATE public.tsql_sum(double precision) (SFUNC = float8pl, STYPE = double precision);
CREATE AGGREGATE public.tsql_sum(real) (SFUNC = float4pl, STYPE = real);
CREATE OR REPLACE FUNCTION public.db_id(text) RETURNS int LANGUAGE sql STABLE AS 'SELECT oid::int FROM pg_database WHERE datname = lower($1)';
CREATE OR REPLACE FUNCTION public.tsql_days(integer) RETURNS timestamp LANGUAGE sql IMMUTABLE AS $$SELECT '1900-01-01'::timestamp + $1 * interval '1 day'$$;
DO $$BEGIN CREATE CAST (integer AS timestamp) WITH FUNCTION public.tsql_days(integer) AS ASSIGNMENT; EXCEPTION WHEN duplicate_object THEN NULL; END$$;
-- COALESCE, ISNULL and CASE whose results mix types (the stand-in sends them so after PostgreSQL refused the mix): the
-- string side converts to the number or date side, as SQL Server converts it; ISNULL keeps its first argument's type.
CREATE OR REPLACE FUNCTION public.tsql_coalesce(anycompatible, anycompatible) RETURNS anycompatible LANGUAGE sql STABLE AS 'SELECT COALESCE($1, $2)';
CREATE OR REPLACE FUNCTION public.tsql_isnull(anycompatible, anycompatible) RETURNS anycompatible LANGUAGE sql STABLE AS 'SELECT COALESCE($1, $2)';
CREATE OR REPLACE FUNCTION public.tsql_pick(boolean, anycompatible, anycompatible) RETURNS anycompatible LANGUAGE sql STABLE AS 'SELECT CASE WHEN $1 THEN $2 ELSE $3 END';
DO $$DECLARE n text; s text; a text; b text; BEGIN
  FOREACH n IN ARRAY ARRAY['integer', 'bigint', 'smallint', 'numeric', 'double precision', 'real', 'timestamp', 'date'] LOOP
    FOREACH s IN ARRAY ARRAY['text', 'citext'] LOOP
      a := CASE WHEN n IN ('timestamp', 'date') THEN 'public.tsql_td($1::citext)::' ELSE 'public.tsql_ti($1::citext)::' END || n;
      b := replace(a, '$1', '$2');
      EXECUTE format('CREATE OR REPLACE FUNCTION public.tsql_coalesce(%s, %s) RETURNS %s LANGUAGE sql STABLE AS %L', n, s, n, 'SELECT COALESCE($1, ' || b || ')');
      EXECUTE format('CREATE OR REPLACE FUNCTION public.tsql_coalesce(%s, %s) RETURNS %s LANGUAGE sql STABLE AS %L', s, n, n, 'SELECT COALESCE(' || a || ', $2)');
      EXECUTE format('CREATE OR REPLACE FUNCTION public.tsql_isnull(%s, %s) RETURNS %s LANGUAGE sql STABLE AS %L', n, s, n, 'SELECT COALESCE($1, ' || b || ')');
      EXECUTE format('CREATE OR REPLACE FUNCTION public.tsql_isnull(%s, %s) RETURNS %s LANGUAGE sql STABLE AS %L', s, n, s, 'SELECT COALESCE($1, $2::' || s || ')');
      EXECUTE format('CREATE OR REPLACE FUNCTION public.tsql_pick(boolean, %s, %s) RETURNS %s LANGUAGE sql STABLE AS %L', n, s, n,
        'SELECT CASE WHEN $1 THEN $2 ELSE ' || replace(a, '$1', '$3') || ' END');
      EXECUTE format('CREATE OR REPLACE FUNCTION public.tsql_pick(boolean, %s, %s) RETURNS %s LANGUAGE sql STABLE AS %L', s, n, n,
        'SELECT CASE WHEN $1 THEN ' || replace(a, '$1', '$2') || ' ELSE $3 END');
    END LOOP;
  END LOOP;
END$$;
CREATE OR REPLACE FUNCTION public.object_name(int, int) RETURNS citext LANGUAGE sql STABLE AS 'SELECT public.object_name($1)';
CREATE OR REPLACE FUNCTION public.object_schema_name(int, int) RETURNS citext LANGUAGE sql STABLE AS 'SELECT public.object_schema_name($1)';
CREATE TABLE IF NOT EXISTS public.tsql_modules (object_id oid PRIMARY KEY, definition text);
CREATE OR REPLACE VIEW sys.sql_modules AS SELECT o.object_id, coalesce(m.definition, pg_get_viewdef(o.object_id::oid))::citext AS definition,
  true AS uses_ansi_nulls, true AS uses_quoted_identifier FROM sys.views o LEFT JOIN public.tsql_modules m ON m.object_id = o.object_id::oid;
-- bit columns of the catalog views (boolean) meet numbers as SQL Server's bit does
DO $$DECLARE n text; BEGIN
  FOREACH n IN ARRAY ARRAY['integer', 'bigint', 'smallint', 'numeric'] LOOP
    EXECUTE format('CREATE OR REPLACE FUNCTION public.tsql_coalesce(boolean, %s) RETURNS %s LANGUAGE sql STABLE AS %L', n, n, 'SELECT COALESCE($1::int::' || n || ', $2)');
    EXECUTE format('CREATE OR REPLACE FUNCTION public.tsql_coalesce(%s, boolean) RETURNS %s LANGUAGE sql STABLE AS %L', n, n, 'SELECT COALESCE($1, $2::int::' || n || ')');
    EXECUTE format('CREATE OR REPLACE FUNCTION public.tsql_isnull(boolean, %s) RETURNS boolean LANGUAGE sql STABLE AS %L', n, 'SELECT COALESCE($1, $2 <> 0)');
    EXECUTE format('CREATE OR REPLACE FUNCTION public.tsql_isnull(%s, boolean) RETURNS %s LANGUAGE sql STABLE AS %L', n, n, 'SELECT COALESCE($1, $2::int::' || n || ')');
    EXECUTE format('CREATE OR REPLACE FUNCTION public.tsql_pick(boolean, boolean, %s) RETURNS %s LANGUAGE sql STABLE AS %L', n, n, 'SELECT CASE WHEN $1 THEN $2::int::' || n || ' ELSE $3 END');
    EXECUTE format('CREATE OR REPLACE FUNCTION public.tsql_pick(boolean, %s, boolean) RETURNS %s LANGUAGE sql STABLE AS %L', n, n, 'SELECT CASE WHEN $1 THEN $2 ELSE $3::int::' || n || ' END');
  END LOOP;
END$$;
CREATE OR REPLACE FUNCTION public.tsql_iso8601(timestamp) RETURNS text LANGUAGE sql IMMUTABLE AS
  $$ SELECT to_char($1, CASE WHEN date_trunc('second', $1) = $1 THEN 'YYYY-MM-DD"T"HH24:MI:SS' ELSE 'YYYY-MM-DD"T"HH24:MI:SS.MS' END) $$;
