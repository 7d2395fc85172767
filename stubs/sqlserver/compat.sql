-- Stand-in for SQL Server: what each new PostgreSQL database gets so that translated T-SQL runs on it
-- (case-insensitive text, dbo, T-SQL functions, the sys.* and INFORMATION_SCHEMA views the code reads).
CREATE EXTENSION IF NOT EXISTS citext;
CREATE SCHEMA IF NOT EXISTS dbo;
CREATE SCHEMA IF NOT EXISTS sys;
CREATE SCHEMA IF NOT EXISTS tsql_information_schema;
CREATE DOMAIN public.tsql_bit AS smallint;

CREATE FUNCTION public.tsql_concat(text, text) RETURNS text LANGUAGE sql IMMUTABLE AS 'SELECT $1 || $2';
CREATE OPERATOR public.+ (LEFTARG = text, RIGHTARG = text, FUNCTION = public.tsql_concat);
CREATE FUNCTION public.getdate() RETURNS timestamp LANGUAGE sql STABLE AS 'SELECT clock_timestamp()::timestamp(3)';
CREATE FUNCTION public.sysdatetime() RETURNS timestamp LANGUAGE sql STABLE AS 'SELECT clock_timestamp()::timestamp';
CREATE FUNCTION public.getutcdate() RETURNS timestamp LANGUAGE sql STABLE AS 'SELECT (clock_timestamp() AT TIME ZONE ''UTC'')::timestamp(3)';
CREATE FUNCTION public.len(text) RETURNS int LANGUAGE sql IMMUTABLE AS 'SELECT length(rtrim($1))';
CREATE FUNCTION public.datalength(text) RETURNS int LANGUAGE sql IMMUTABLE AS 'SELECT octet_length($1)';
CREATE FUNCTION public.charindex(text, text, int DEFAULT 1) RETURNS int LANGUAGE sql IMMUTABLE AS
  'SELECT CASE WHEN strpos(lower(substr($2, $3)), lower($1)) = 0 THEN 0 ELSE strpos(lower(substr($2, $3)), lower($1)) + $3 - 1 END';
CREATE FUNCTION public.newid() RETURNS uuid LANGUAGE sql VOLATILE AS 'SELECT gen_random_uuid()';
CREATE FUNCTION public.char(int) RETURNS text LANGUAGE sql IMMUTABLE AS 'SELECT chr($1)';
CREATE FUNCTION public.space(int) RETURNS text LANGUAGE sql IMMUTABLE AS 'SELECT repeat('' '', $1)';
CREATE FUNCTION public.quotename(text) RETURNS text LANGUAGE sql IMMUTABLE AS 'SELECT ''['' || replace($1, '']'', '']]'') || '']''';
CREATE FUNCTION public.str(double precision, int DEFAULT 10, int DEFAULT 0) RETURNS text LANGUAGE sql IMMUTABLE AS 'SELECT lpad(round($1::numeric, $3)::text, $2)';
CREATE FUNCTION public.isnumeric(text) RETURNS int LANGUAGE sql IMMUTABLE AS 'SELECT CASE WHEN $1 ~ ''^\s*[-+]?([0-9]+\.?[0-9]*|\.[0-9]+)\s*$'' THEN 1 ELSE 0 END';
CREATE FUNCTION public.db_name() RETURNS citext LANGUAGE sql STABLE AS 'SELECT current_database()::citext';
CREATE FUNCTION public.db_id() RETURNS int LANGUAGE sql STABLE AS 'SELECT 1';
CREATE FUNCTION public.user_name() RETURNS citext LANGUAGE sql STABLE AS 'SELECT ''dbo''::citext';
CREATE FUNCTION public.suser_sname() RETURNS citext LANGUAGE sql STABLE AS 'SELECT ''sa''::citext';
CREATE FUNCTION public.host_name() RETURNS citext LANGUAGE sql STABLE AS 'SELECT ''localhost''::citext';
CREATE FUNCTION public.year(timestamp) RETURNS int LANGUAGE sql IMMUTABLE AS 'SELECT extract(year FROM $1)::int';
CREATE FUNCTION public.month(timestamp) RETURNS int LANGUAGE sql IMMUTABLE AS 'SELECT extract(month FROM $1)::int';
CREATE FUNCTION public.day(timestamp) RETURNS int LANGUAGE sql IMMUTABLE AS 'SELECT extract(day FROM $1)::int';
CREATE FUNCTION public.tsql_unit(text) RETURNS text LANGUAGE sql IMMUTABLE AS $$
  SELECT CASE lower($1) WHEN 'yy' THEN 'year' WHEN 'yyyy' THEN 'year' WHEN 'mm' THEN 'month' WHEN 'm' THEN 'month'
    WHEN 'dd' THEN 'day' WHEN 'd' THEN 'day' WHEN 'dy' THEN 'doy' WHEN 'dayofyear' THEN 'doy' WHEN 'hh' THEN 'hour'
    WHEN 'mi' THEN 'minute' WHEN 'n' THEN 'minute' WHEN 'ss' THEN 'second' WHEN 's' THEN 'second' WHEN 'ms' THEN 'millisecond'
    WHEN 'wk' THEN 'week' WHEN 'ww' THEN 'week' WHEN 'dw' THEN 'dow' WHEN 'weekday' THEN 'dow' WHEN 'qq' THEN 'quarter' WHEN 'q' THEN 'quarter'
    ELSE lower($1) END $$;
CREATE FUNCTION public.dateadd(text, double precision, timestamp) RETURNS timestamp LANGUAGE sql IMMUTABLE AS $$
  SELECT CASE public.tsql_unit($1) WHEN 'quarter' THEN $3 + make_interval(months => 3 * trunc($2)::int)
    WHEN 'week' THEN $3 + make_interval(weeks => trunc($2)::int) WHEN 'millisecond' THEN $3 + $2 * interval '1 millisecond'
    WHEN 'doy' THEN $3 + make_interval(days => trunc($2)::int)
    ELSE $3 + (trunc($2) || ' ' || public.tsql_unit($1))::interval END $$;
CREATE FUNCTION public.datediff(text, timestamp, timestamp) RETURNS int LANGUAGE sql IMMUTABLE AS $$
  SELECT (CASE public.tsql_unit($1)
    WHEN 'year' THEN extract(year FROM $3) - extract(year FROM $2)
    WHEN 'quarter' THEN (extract(year FROM $3) - extract(year FROM $2)) * 4 + extract(quarter FROM $3) - extract(quarter FROM $2)
    WHEN 'month' THEN (extract(year FROM $3) - extract(year FROM $2)) * 12 + extract(month FROM $3) - extract(month FROM $2)
    WHEN 'week' THEN (date_trunc('day', $3)::date - extract(dow FROM $3)::int - (date_trunc('day', $2)::date - extract(dow FROM $2)::int)) / 7
    WHEN 'millisecond' THEN floor(extract(epoch FROM date_trunc('milliseconds', $3)) * 1000) - floor(extract(epoch FROM date_trunc('milliseconds', $2)) * 1000)
    WHEN 'doy' THEN date_trunc('day', $3)::date - date_trunc('day', $2)::date
    ELSE floor(extract(epoch FROM date_trunc(public.tsql_unit($1), $3) - date_trunc(public.tsql_unit($1), $2))
      / extract(epoch FROM ('1 ' || public.tsql_unit($1))::interval)) END)::int $$;
CREATE FUNCTION public.datepart(text, timestamp) RETURNS int LANGUAGE sql IMMUTABLE AS
  $$ SELECT CASE public.tsql_unit($1) WHEN 'dow' THEN extract(dow FROM $2)::int + 1 ELSE date_part(public.tsql_unit($1), $2)::int END $$;

CREATE FUNCTION public.tsql_relation(n text, OUT o oid, OUT k "char") LANGUAGE plpgsql STABLE AS $$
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
CREATE FUNCTION public.object_id(n text, t text DEFAULT NULL) RETURNS int LANGUAGE sql STABLE AS $$
  SELECT CASE WHEN t IS NULL OR (upper(trim(t)) = 'U' AND r.k IN ('r', 'p')) OR (upper(trim(t)) = 'V' AND r.k = 'v')
    OR (upper(trim(t)) IN ('PK', 'F', 'UQ', 'D', 'C') AND r.k = 'C') THEN r.o::int END FROM public.tsql_relation(n) r $$;
CREATE FUNCTION public.object_name(int) RETURNS citext LANGUAGE sql STABLE AS 'SELECT relname::citext FROM pg_class WHERE oid = $1::oid';
CREATE FUNCTION public.object_schema_name(int) RETURNS citext LANGUAGE sql STABLE AS
  'SELECT ns.nspname::citext FROM pg_class c JOIN pg_namespace ns ON ns.oid = c.relnamespace WHERE c.oid = $1::oid';
CREATE FUNCTION public.schema_name(int) RETURNS citext LANGUAGE sql STABLE AS 'SELECT nspname::citext FROM pg_namespace WHERE oid = $1::oid';
CREATE FUNCTION public.schema_name() RETURNS citext LANGUAGE sql STABLE AS 'SELECT ''dbo''::citext';
CREATE FUNCTION public.schema_id(text) RETURNS int LANGUAGE sql STABLE AS 'SELECT oid::int FROM pg_namespace WHERE nspname = lower($1)';
CREATE FUNCTION public.scope_identity() RETURNS numeric LANGUAGE plpgsql VOLATILE AS
  'BEGIN RETURN lastval(); EXCEPTION WHEN others THEN RETURN NULL; END';
CREATE FUNCTION public.ident_current(n text) RETURNS numeric LANGUAGE plpgsql VOLATILE AS $$
DECLARE q text; v bigint;
BEGIN
  SELECT pg_get_serial_sequence(r.o::regclass::text, a.attname) INTO q
    FROM public.tsql_relation(n) r JOIN pg_attribute a ON a.attrelid = r.o AND a.attidentity <> '' LIMIT 1;
  IF q IS NULL THEN RETURN NULL; END IF;
  EXECUTE 'SELECT last_value FROM ' || q INTO v; RETURN v;
END $$;
CREATE FUNCTION public.tsql_rows(oid) RETURNS bigint LANGUAGE plpgsql VOLATILE AS $$
DECLARE v bigint; BEGIN EXECUTE 'SELECT count(*) FROM ' || $1::regclass::text INTO v; RETURN v; END $$;
CREATE FUNCTION public.tsql_typename(oid) RETURNS citext LANGUAGE sql STABLE AS $$
  SELECT (CASE WHEN $1 = 'public.tsql_bit'::regtype THEN 'bit' WHEN $1 = 'citext'::regtype THEN 'nvarchar' ELSE
    CASE format_type($1, NULL) WHEN 'integer' THEN 'int' WHEN 'bigint' THEN 'bigint' WHEN 'smallint' THEN 'smallint' WHEN 'boolean' THEN 'bit'
    WHEN 'numeric' THEN 'decimal' WHEN 'double precision' THEN 'float' WHEN 'real' THEN 'real' WHEN 'timestamp without time zone' THEN 'datetime'
    WHEN 'date' THEN 'date' WHEN 'time without time zone' THEN 'time' WHEN 'bytea' THEN 'varbinary' WHEN 'uuid' THEN 'uniqueidentifier'
    ELSE 'nvarchar' END END)::citext $$;
CREATE FUNCTION public.tsql_typeid(oid) RETURNS int LANGUAGE sql STABLE AS $$
  SELECT CASE public.tsql_typename($1) WHEN 'int' THEN 56 WHEN 'bigint' THEN 127 WHEN 'smallint' THEN 52 WHEN 'bit' THEN 104 WHEN 'decimal' THEN 106
    WHEN 'float' THEN 62 WHEN 'real' THEN 59 WHEN 'datetime' THEN 61 WHEN 'date' THEN 40 WHEN 'time' THEN 41 WHEN 'varbinary' THEN 165
    WHEN 'uniqueidentifier' THEN 36 ELSE 231 END $$;

CREATE VIEW sys.schemas AS SELECT n.oid::int AS schema_id, n.nspname::citext AS name, 1 AS principal_id FROM pg_namespace n
  WHERE n.nspname NOT IN ('pg_catalog', 'information_schema', 'pg_toast', 'sys', 'tsql_information_schema') AND n.nspname NOT LIKE 'pg\_%';
CREATE VIEW sys.objects AS
  SELECT c.oid::int AS object_id, c.relname::citext AS name, c.relnamespace::int AS schema_id, 0 AS parent_object_id,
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
CREATE VIEW sys.tables AS SELECT * FROM sys.objects WHERE type = 'U';
CREATE VIEW sys.views AS SELECT * FROM sys.objects WHERE type = 'V';
CREATE VIEW sys.columns AS
  SELECT a.attrelid::int AS object_id, a.attname::citext AS name, a.attnum::int AS column_id,
    public.tsql_typeid(a.atttypid)::smallint AS system_type_id, public.tsql_typeid(a.atttypid) AS user_type_id,
    (CASE WHEN a.atttypid = 'citext'::regtype THEN -1 WHEN a.attlen > 0 THEN a.attlen ELSE -1 END)::smallint AS max_length,
    (CASE WHEN a.atttypid = 'numeric'::regtype AND a.atttypmod > 0 THEN ((a.atttypmod - 4) >> 16) ELSE 0 END)::smallint AS precision,
    (CASE WHEN a.atttypid = 'numeric'::regtype AND a.atttypmod > 0 THEN ((a.atttypmod - 4) & 65535) ELSE 0 END)::smallint AS scale,
    NOT a.attnotnull AS is_nullable, a.attidentity <> '' AS is_identity, false AS is_computed
  FROM pg_attribute a JOIN sys.objects o ON o.object_id = a.attrelid::int WHERE a.attnum > 0 AND NOT a.attisdropped;
CREATE VIEW sys.types AS SELECT DISTINCT public.tsql_typename(t.oid) AS name, public.tsql_typeid(t.oid)::smallint AS system_type_id,
  public.tsql_typeid(t.oid) AS user_type_id FROM pg_type t WHERE t.typtype IN ('b', 'd') AND t.typnamespace IN ('pg_catalog'::regnamespace, 'public'::regnamespace);
CREATE VIEW sys.indexes AS
  SELECT i.indrelid::int AS object_id, c.relname::citext AS name, (CASE WHEN i.indisprimary THEN 1 ELSE row_number() OVER (PARTITION BY i.indrelid ORDER BY i.indexrelid) + 1 END)::int AS index_id,
    (CASE WHEN i.indisprimary THEN 1 ELSE 2 END)::smallint AS type, (CASE WHEN i.indisprimary THEN 'CLUSTERED' ELSE 'NONCLUSTERED' END)::citext AS type_desc,
    i.indisunique AS is_unique, i.indisprimary AS is_primary_key
  FROM pg_index i JOIN pg_class c ON c.oid = i.indexrelid JOIN sys.tables t ON t.object_id = i.indrelid::int;
CREATE VIEW sys.partitions AS
  SELECT t.object_id::bigint * 10 AS partition_id, t.object_id, (CASE WHEN EXISTS (SELECT 1 FROM pg_index i WHERE i.indrelid = t.object_id::oid AND i.indisprimary) THEN 1 ELSE 0 END) AS index_id,
    1 AS partition_number, public.tsql_rows(t.object_id::oid) AS rows
  FROM sys.tables t;
CREATE VIEW sys.databases AS SELECT d.oid::int AS database_id, d.datname::citext AS name FROM pg_database d WHERE NOT d.datistemplate;

CREATE VIEW tsql_information_schema.tables AS
  SELECT current_database()::citext AS table_catalog, s.name AS table_schema, o.name AS table_name,
    (CASE o.type WHEN 'V' THEN 'VIEW' ELSE 'BASE TABLE' END)::citext AS table_type
  FROM sys.objects o JOIN sys.schemas s ON s.schema_id = o.schema_id WHERE o.type IN ('U', 'V');
CREATE VIEW tsql_information_schema.columns AS
  SELECT current_database()::citext AS table_catalog, s.name AS table_schema, o.name AS table_name, c.name AS column_name,
    c.column_id AS ordinal_position, pg_get_expr(d.adbin, d.adrelid)::citext AS column_default,
    (CASE WHEN c.is_nullable THEN 'YES' ELSE 'NO' END)::citext AS is_nullable, public.tsql_typename(a.atttypid) AS data_type,
    (CASE WHEN a.atttypid = 'citext'::regtype THEN -1 END)::int AS character_maximum_length,
    (CASE WHEN c.precision > 0 THEN c.precision::int END)::smallint AS numeric_precision, (CASE WHEN c.precision > 0 THEN c.scale::int END) AS numeric_scale
  FROM sys.columns c JOIN sys.objects o ON o.object_id = c.object_id JOIN sys.schemas s ON s.schema_id = o.schema_id
  JOIN pg_attribute a ON a.attrelid = c.object_id::oid AND a.attnum = c.column_id
  LEFT JOIN pg_attrdef d ON d.adrelid = a.attrelid AND d.adnum = a.attnum;
CREATE VIEW tsql_information_schema.schemata AS SELECT current_database()::citext AS catalog_name, name AS schema_name, 'dbo'::citext AS schema_owner FROM sys.schemas;
CREATE FUNCTION public.tsql_char(int) RETURNS text LANGUAGE sql IMMUTABLE AS 'SELECT chr($1)';
CREATE FUNCTION public.tsql_format(timestamp, text) RETURNS text LANGUAGE sql IMMUTABLE AS $$
  SELECT to_char($1, replace(replace(replace(replace(replace(replace(replace($2, 'yyyy', 'YYYY'), 'dd', 'DD'),
    'HH', 'HH24'), 'mm', 'MI'), 'ss', 'SS'), 'fff', 'MS'), 'tt', 'AM')) $$;
CREATE FUNCTION public.tsql_format(numeric, text) RETURNS text LANGUAGE sql IMMUTABLE AS 'SELECT $1::text';
-- SQL Server converts the string side to a number where text meets a number, and adds days to a datetime.
CREATE FUNCTION public.tsql_ti(citext) RETURNS numeric LANGUAGE sql IMMUTABLE AS 'SELECT trim($1::text)::numeric';
CREATE FUNCTION public.tsql_eq(citext, bigint) RETURNS boolean LANGUAGE sql IMMUTABLE AS 'SELECT public.tsql_ti($1) = $2';
CREATE FUNCTION public.tsql_ne(citext, bigint) RETURNS boolean LANGUAGE sql IMMUTABLE AS 'SELECT public.tsql_ti($1) <> $2';
CREATE FUNCTION public.tsql_eq(bigint, citext) RETURNS boolean LANGUAGE sql IMMUTABLE AS 'SELECT $1 = public.tsql_ti($2)';
CREATE FUNCTION public.tsql_ne(bigint, citext) RETURNS boolean LANGUAGE sql IMMUTABLE AS 'SELECT $1 <> public.tsql_ti($2)';
CREATE OPERATOR public.= (LEFTARG = citext, RIGHTARG = bigint, FUNCTION = public.tsql_eq);
CREATE OPERATOR public.<> (LEFTARG = citext, RIGHTARG = bigint, FUNCTION = public.tsql_ne);
CREATE OPERATOR public.= (LEFTARG = bigint, RIGHTARG = citext, FUNCTION = public.tsql_eq);
CREATE OPERATOR public.<> (LEFTARG = bigint, RIGHTARG = citext, FUNCTION = public.tsql_ne);
CREATE FUNCTION public.tsql_addd(timestamp, double precision) RETURNS timestamp LANGUAGE sql IMMUTABLE AS $$SELECT $1 + $2 * interval '1 day'$$;
CREATE FUNCTION public.tsql_subd(timestamp, double precision) RETURNS timestamp LANGUAGE sql IMMUTABLE AS $$SELECT $1 - $2 * interval '1 day'$$;
CREATE OPERATOR public.+ (LEFTARG = timestamp, RIGHTARG = double precision, FUNCTION = public.tsql_addd);
CREATE OPERATOR public.- (LEFTARG = timestamp, RIGHTARG = double precision, FUNCTION = public.tsql_subd);
