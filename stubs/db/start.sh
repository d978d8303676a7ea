#!/usr/bin/env bash
# STAND-IN for the host's database server: starts a private PostgreSQL with its socket in
# /tmp/elroza-pg on port 55432 if it is not running, and creates database elroza from schema.sql
# and sample.sql if it is missing. Idempotent. As root, the server runs as the postgres user.
set -e
here=$(cd "$(dirname "$0")" && pwd)
dir=/tmp/elroza-pg
port=55432
bin=$(ls -d /usr/lib/postgresql/*/bin | sort -V | tail -n 1)
as_pg() { if [ "$(id -u)" = 0 ]; then su postgres -s /bin/sh -c "$*"; else sh -c "$*"; fi; }

mkdir -p "$dir"
[ "$(id -u)" = 0 ] && chown postgres "$dir"
if [ ! -f "$dir/data/PG_VERSION" ]; then
  as_pg "'$bin/initdb' -D '$dir/data' -U postgres -A trust -E UTF8 --locale=C.UTF-8" >/dev/null
fi
# A server that was killed a moment ago may still hold its lock file: try again for a while.
for try in 1 2 3 4 5 6 7 8 9 10; do
  "$bin/pg_isready" -q -h "$dir" -p $port && break
  as_pg "'$bin/pg_ctl' -D '$dir/data' -l '$dir/log' -w -o \"-k '$dir' -p $port -c listen_addresses=''\" start" >/dev/null 2>&1 || sleep 3
done
psql="psql -q -X -v ON_ERROR_STOP=1 -h $dir -p $port -U postgres"
if [ -z "$($psql -d postgres -tA -c "SELECT 1 FROM pg_database WHERE datname = 'elroza'")" ]; then
  $psql -d postgres -c "CREATE DATABASE elroza"
  $psql -d elroza -f "$here/schema.sql" -f "$here/sample.sql"
fi
echo "PostgreSQL ready: Host=$dir;Port=$port;Username=postgres;Database=elroza"
