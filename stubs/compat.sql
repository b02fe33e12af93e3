-- Stand-in: the T-SQL built-ins that the business layer's queries use and PostgreSQL
-- lacks, for PostgreSQL standing in for SQL Server. Loaded before the schema.
CREATE SCHEMA dbo;

-- ISNULL(a, b), typed as its first argument, as SQL Server types it
CREATE FUNCTION dbo.isnull(anyelement, anyelement) RETURNS anyelement
  LANGUAGE sql IMMUTABLE AS 'SELECT COALESCE($1, $2)';
CREATE FUNCTION dbo.isnull(text, integer) RETURNS text
  LANGUAGE sql IMMUTABLE AS 'SELECT COALESCE($1, $2::text)';

-- '+' between strings
CREATE OPERATOR dbo.+ (LEFTARG = text, RIGHTARG = text, FUNCTION = textcat);
