-- Stand-in (stubs/): the SQL Server / Sybase ASE functions and operators that the project's SQL
-- uses, taught to PostgreSQL. Loaded into both databases, eai and erp, by scripts/site.sh.
-- What PostgreSQL can't be taught this way is rewritten by SqlDialect/Dialect.cs.
CREATE EXTENSION IF NOT EXISTS pgcrypto;

CREATE OR REPLACE FUNCTION isnull(text, text) RETURNS text LANGUAGE sql IMMUTABLE AS 'SELECT coalesce($1, $2)';
CREATE OR REPLACE FUNCTION isnull(numeric, numeric) RETURNS numeric LANGUAGE sql IMMUTABLE AS 'SELECT coalesce($1, $2)';
CREATE OR REPLACE FUNCTION isnull(timestamp, timestamp) RETURNS timestamp LANGUAGE sql IMMUTABLE AS 'SELECT coalesce($1, $2)';

CREATE OR REPLACE FUNCTION len(text) RETURNS integer LANGUAGE sql IMMUTABLE AS 'SELECT length(rtrim($1))';

-- sp_getapplock(resource, mode), called by Dialect.cs for EXEC: a lock that the transaction holds until it ends
CREATE OR REPLACE FUNCTION sp_getapplock(text, text) RETURNS integer LANGUAGE sql AS 'SELECT pg_advisory_xact_lock(hashtext($1)); SELECT 0';

CREATE OR REPLACE FUNCTION getdate() RETURNS timestamp LANGUAGE sql STABLE AS 'SELECT localtimestamp';

-- datediff(unit, start, end): the unit arrives quoted by Dialect.cs
CREATE OR REPLACE FUNCTION datediff(text, timestamp, timestamp) RETURNS integer LANGUAGE sql IMMUTABLE AS $$
  SELECT CASE lower($1)
    WHEN 'd' THEN $3::date - $2::date
    WHEN 'day' THEN $3::date - $2::date
    WHEN 'm' THEN (extract(year FROM $3)::int - extract(year FROM $2)::int) * 12 + extract(month FROM $3)::int - extract(month FROM $2)::int
    WHEN 'month' THEN (extract(year FROM $3)::int - extract(year FROM $2)::int) * 12 + extract(month FROM $3)::int - extract(month FROM $2)::int
  END $$;

-- '+' joining two strings
CREATE OR REPLACE FUNCTION textplus(text, text) RETURNS text LANGUAGE sql IMMUTABLE AS 'SELECT $1 || $2';
DO $$ BEGIN
  CREATE OPERATOR + (LEFTARG = text, RIGHTARG = text, FUNCTION = textplus);
EXCEPTION WHEN duplicate_function THEN NULL; END $$;
