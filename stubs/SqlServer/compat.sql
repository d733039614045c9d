-- A stand-in for SQL Server used by this project's tests and example translates T-SQL to PostgreSQL;
-- this file holds the PostgreSQL side of that translation. Load it into the database before the
-- database's own tables, views and functions. Everything lives in schema public (the stand-in sets
-- search_path to "dbo, public").

-- T-SQL tinyint: a column declared with this domain is sent to SqlClient as tinyint (System.Byte).
create domain public.tinyint as smallint check (value between 0 and 255);

-- bit columns are PostgreSQL booleans; Entity Framework compares them with integers ([flag] = 1, 0 <> [flag]).
create function public.tsql_bool_eq(boolean, integer) returns boolean language sql immutable as 'select $1 = ($2 <> 0)';
create function public.tsql_bool_eq(integer, boolean) returns boolean language sql immutable as 'select ($1 <> 0) = $2';
create function public.tsql_bool_ne(boolean, integer) returns boolean language sql immutable as 'select $1 <> ($2 <> 0)';
create function public.tsql_bool_ne(integer, boolean) returns boolean language sql immutable as 'select ($1 <> 0) <> $2';
create operator public.= (leftarg = boolean, rightarg = integer, function = public.tsql_bool_eq, commutator = operator(public.=), negator = operator(public.<>));
create operator public.= (leftarg = integer, rightarg = boolean, function = public.tsql_bool_eq, commutator = operator(public.=), negator = operator(public.<>));
create operator public.<> (leftarg = boolean, rightarg = integer, function = public.tsql_bool_ne, commutator = operator(public.<>), negator = operator(public.=));
create operator public.<> (leftarg = integer, rightarg = boolean, function = public.tsql_bool_ne, commutator = operator(public.<>), negator = operator(public.=));

-- string concatenation with +
create operator public.+ (leftarg = text, rightarg = text, function = pg_catalog.textcat);

-- SUM with T-SQL result types (SUM of tinyint/smallint/int is int, of bigint is bigint); the stand-in calls it for SUM.
create function public.tsql_sum_int2(integer, smallint) returns integer language sql immutable
    as 'select case when $2 is null then $1 else coalesce($1, 0) + $2 end';
create aggregate public.tsql_sum(smallint) (sfunc = public.tsql_sum_int2, stype = integer);
create aggregate public.tsql_sum(integer) (sfunc = pg_catalog.int4pl, stype = integer);
create aggregate public.tsql_sum(bigint) (sfunc = pg_catalog.int8pl, stype = bigint);
create aggregate public.tsql_sum(numeric) (sfunc = pg_catalog.numeric_add, stype = numeric);
create aggregate public.tsql_sum(double precision) (sfunc = pg_catalog.float8pl, stype = double precision);
create aggregate public.tsql_sum(real) (sfunc = pg_catalog.float4pl, stype = real);

-- MAX/MIN of tinyint stay tinyint (SQL Server semantics); MAX/MIN of rowversion (bytea, compared as unsigned big-endian)
create function public.tsql_larger(tinyint, tinyint) returns tinyint language sql immutable strict as 'select greatest($1, $2)::tinyint';
create function public.tsql_smaller(tinyint, tinyint) returns tinyint language sql immutable strict as 'select least($1, $2)::tinyint';
create function public.tsql_larger(bytea, bytea) returns bytea language sql immutable strict as 'select case when $1 >= $2 then $1 else $2 end';
create function public.tsql_smaller(bytea, bytea) returns bytea language sql immutable strict as 'select case when $1 <= $2 then $1 else $2 end';
create aggregate public.max(tinyint) (sfunc = public.tsql_larger, stype = tinyint, combinefunc = public.tsql_larger, parallel = safe);
create aggregate public.min(tinyint) (sfunc = public.tsql_smaller, stype = tinyint, combinefunc = public.tsql_smaller, parallel = safe);
create aggregate public.max(bytea) (sfunc = public.tsql_larger, stype = bytea, combinefunc = public.tsql_larger, parallel = safe);
create aggregate public.min(bytea) (sfunc = public.tsql_smaller, stype = bytea, combinefunc = public.tsql_smaller, parallel = safe);

-- string functions
create function public.len(text) returns integer language sql immutable as 'select length(rtrim($1, '' ''))';
create function public.charindex(text, text) returns integer language sql immutable as 'select strpos($2, $1)';
create function public.charindex(text, text, integer) returns integer language sql immutable as
    'select case when $3 <= 1 then strpos($2, $1) when strpos(substr($2, $3), $1) = 0 then 0 else strpos(substr($2, $3), $1) + $3 - 1 end';

-- date and time functions (the stand-in passes the datepart as a string: DATEPART(day, x) -> datepart('day', x))
create function public.getdate() returns timestamp language sql stable as 'select localtimestamp(3)';
create function public.sysdatetime() returns timestamp language sql stable as 'select localtimestamp';
create function public.getutcdate() returns timestamp language sql stable as 'select (now() at time zone ''utc'')::timestamp(3)';
create function public.sysutcdatetime() returns timestamp language sql stable as 'select now() at time zone ''utc''';
create function public.datepart(text, timestamp) returns integer language sql immutable as $$
    select case $1
        when 'weekday' then extract(dow from $2)::int + 1
        when 'dayofyear' then extract(doy from $2)::int
        when 'second' then floor(extract(second from $2))::int
        when 'millisecond' then (floor(extract(milliseconds from $2))::int % 1000)
        when 'microsecond' then (extract(microseconds from $2)::int % 1000000)
        else date_part($1, $2)::int end $$;
create function public.dateadd(text, double precision, timestamp) returns timestamp language sql immutable as $$
    select case $1
        when 'year' then $3 + make_interval(years => trunc($2)::int)
        when 'quarter' then $3 + make_interval(months => 3 * trunc($2)::int)
        when 'month' then $3 + make_interval(months => trunc($2)::int)
        when 'week' then $3 + make_interval(weeks => trunc($2)::int)
        when 'hour' then $3 + make_interval(hours => trunc($2)::int)
        when 'minute' then $3 + make_interval(mins => trunc($2)::int)
        when 'second' then $3 + make_interval(secs => trunc($2))
        when 'millisecond' then $3 + make_interval(secs => trunc($2) / 1000.0)
        when 'microsecond' then $3 + make_interval(secs => trunc($2) / 1000000.0)
        else $3 + make_interval(days => trunc($2)::int) end $$;
create function public.datediff(text, timestamp, timestamp) returns integer language sql immutable as $$
    select case $1
        when 'year' then (extract(year from $3) - extract(year from $2))::int
        when 'quarter' then ((extract(year from $3) - extract(year from $2)) * 4 + extract(quarter from $3) - extract(quarter from $2))::int
        when 'month' then ((extract(year from $3) - extract(year from $2)) * 12 + extract(month from $3) - extract(month from $2))::int
        when 'week' then ((date_trunc('day', $3)::date - extract(dow from $3)::int) - (date_trunc('day', $2)::date - extract(dow from $2)::int)) / 7
        when 'hour' then (extract(epoch from date_trunc('hour', $3) - date_trunc('hour', $2)) / 3600)::int
        when 'minute' then (extract(epoch from date_trunc('minute', $3) - date_trunc('minute', $2)) / 60)::int
        when 'second' then extract(epoch from date_trunc('second', $3) - date_trunc('second', $2))::int
        when 'millisecond' then (extract(epoch from date_trunc('milliseconds', $3) - date_trunc('milliseconds', $2)) * 1000)::int
        else ($3::date - $2::date) end $$;

-- rowversion: a database-wide counter, 8 bytes big-endian. A table with a bytea "version" column can keep it with
--   create trigger ... before insert or update on dbo."X" for each row execute function public.tsql_rowversion();
create sequence public.tsql_rowversion_seq;
create function public.tsql_rowversion() returns trigger language plpgsql as $$
begin
    new.version := int8send(nextval('public.tsql_rowversion_seq'));
    return new;
end $$;
