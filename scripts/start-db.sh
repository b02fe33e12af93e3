#!/usr/bin/env bash
# Starts the PostgreSQL that stands in for SQL Server (127.0.0.1:54329) and creates
# the database mes anew from stubs/compat.sql and the schema. Run as root.
set -euo pipefail
root=$(cd "$(dirname "$0")/.." && pwd)
port=54329
data=/tmp/prodorder-release-pg
if ! ls /usr/lib/postgresql/*/bin/initdb >/dev/null 2>&1; then
  apt-get update -q && DEBIAN_FRONTEND=noninteractive apt-get install -y -q postgresql
fi
bin=$(dirname "$(ls /usr/lib/postgresql/*/bin/initdb | tail -n 1)")
as_postgres() { runuser -u postgres -- "$@"; }
# A server that this shell cannot reach (another network namespace) may still hold $data.
if ! "$bin/pg_isready" -q -h 127.0.0.1 -p $port; then
  if as_postgres "$bin/pg_ctl" -D "$data" status >/dev/null 2>&1; then data=$(mktemp -d "$data.XXXXXX"); fi
  rm -rf "$data" && install -d -o postgres -m 700 "$data"
  as_postgres "$bin/initdb" -D "$data" -U postgres -A trust -E UTF8 --locale=C.UTF-8 >/dev/null
  as_postgres "$bin/pg_ctl" -D "$data" -l "$data/server.log" -o "-h 127.0.0.1 -p $port -k $data" -w start >/dev/null
fi
psql() { PGOPTIONS=--client-min-messages=warning command psql -h 127.0.0.1 -p $port -U postgres -v ON_ERROR_STOP=1 -q "$@"; }
psql -d postgres -c "DROP DATABASE IF EXISTS mes WITH (FORCE)" -c "CREATE DATABASE mes" \
  -c "ALTER DATABASE mes SET search_path = dbo, public"
psql -d mes -f "$root/stubs/compat.sql" -f "$root/src/CyroDor.VALLERO/ApServerApp/ProdOrderReleaseApp/Schema.sql"
