#!/usr/bin/env bash
# Starts what the tests and the example need, idempotently: a PostgreSQL cluster of its own on
# 127.0.0.1 (databases jde and wb, the stand-in schema from stubs/oracle) standing in for the
# two Oracle servers, and the Forecast calendar replacement (stubs/Forecast) on 127.0.0.1.
# Run again, it leaves what is running as it is.
set -euo pipefail
here=$(cd "$(dirname "$0")" && pwd)
root=${BRAROVO_RUN_DIR:-/tmp/brarovo-jde}
pg_port=${BRAROVO_PG_PORT:-54329}
forecast_url=${BRAROVO_FORECAST_URL:-http://127.0.0.1:58480/}
pg_data=$root/pg
mkdir -p "$root"

pg_initdb=$(ls /usr/lib/postgresql/*/bin/initdb 2>/dev/null | sort -V | tail -1)
pg_bin=$(dirname "${pg_initdb:-$(command -v initdb)}")
as_pg() { if [ "$(id -u)" = 0 ]; then runuser -u postgres -- "$@"; else "$@"; fi; }
psql_pg() { PGOPTIONS="-c client_min_messages=warning" as_pg "$pg_bin/psql" -h "$pg_data" -p "$pg_port" -v ON_ERROR_STOP=1 -q "$@"; }

if [ ! -f "$pg_data/PG_VERSION" ]; then
  mkdir -p "$pg_data"
  [ "$(id -u)" = 0 ] && chown postgres "$root" "$pg_data"
  as_pg "$pg_bin/initdb" -D "$pg_data" -U postgres --auth-local=trust --auth-host=scram-sha-256 >/dev/null
fi
if ! as_pg "$pg_bin/pg_ctl" -D "$pg_data" status >/dev/null 2>&1; then
  as_pg "$pg_bin/pg_ctl" -D "$pg_data" -l "$pg_data/server.log" -w \
    -o "-c listen_addresses=127.0.0.1 -c port=$pg_port -c unix_socket_directories=$pg_data" start >/dev/null
fi
if [ -z "$(psql_pg -U postgres -tAc "SELECT 1 FROM pg_roles WHERE rolname = 'brarovo'")" ]; then
  psql_pg -U postgres -c "CREATE ROLE brarovo LOGIN PASSWORD 'brarovo'"
fi
for db in jde wb; do
  if [ -z "$(psql_pg -U postgres -tAc "SELECT 1 FROM pg_database WHERE datname = '$db'")" ]; then
    psql_pg -U postgres -c "CREATE DATABASE $db OWNER brarovo"
  fi
  psql_pg -U brarovo -d "$db" < "$here/oracle/$db.sql"
done
echo "PostgreSQL on 127.0.0.1:$pg_port (databases jde, wb; role brarovo)"

forecast_exe=$here/Forecast/bin/Release/net48/Forecast.exe
if [ ! -f "$forecast_exe" ]; then
  dotnet build "$here/Forecast/Forecast.csproj" -c Release -nologo -v q >/dev/null
fi
if ! curl -s -o /dev/null "${forecast_url}api/calendar/getPByDate/2026-01-01"; then
  nohup mono "$forecast_exe" "$forecast_url" forecast forecast >"$root/forecast.log" 2>&1 &
  for _ in $(seq 1 50); do
    curl -s -o /dev/null "${forecast_url}api/calendar/getPByDate/2026-01-01" && break
    sleep 0.2
  done
fi
echo "Forecast on $forecast_url (login forecast/forecast)"
