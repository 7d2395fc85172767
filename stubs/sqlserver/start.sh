#!/usr/bin/env bash
# Starts the SQL Server stand-in: its own PostgreSQL cluster (EVVERO_PG_CLUSTER, default "evvero", port EVVERO_PG_PORT,
# default 54330, local trust) and the TDS server on 127.0.0.1:EVVERO_SQLSERVER_PORT (default 14330). Creates the metadata
# database EvveRoMetadata from src/Schema/EvveRoMetadata.sql and the warehouse EvveRoDW when they are new; with --fresh
# (CI) it drops both first, so they are made anew.
# Log: EVVERO_SQLSERVER_LOG (default /tmp/evvero-sqlserver.log). Stop: kill "$(cat /tmp/evvero-sqlserver.pid)"
# (EVVERO_SQLSERVER_PID names another pid file).
set -euo pipefail
here=$(cd "$(dirname "$0")" && pwd); root=$(cd "$here/../.." && pwd)
port=${EVVERO_SQLSERVER_PORT:-14330}; pgport=${EVVERO_PG_PORT:-54330}; log=${EVVERO_SQLSERVER_LOG:-/tmp/evvero-sqlserver.log}
cluster=${EVVERO_PG_CLUSTER:-evvero}; pidf=${EVVERO_SQLSERVER_PID:-/tmp/evvero-sqlserver.pid}
if ! ls /usr/lib/postgresql/*/bin/postgres >/dev/null 2>&1; then
  DEBIAN_FRONTEND=noninteractive apt-get install -y -qq postgresql >/dev/null
fi
ver=$(ls /usr/lib/postgresql | sort -V | tail -1)
if ! pg_lsclusters -h | awk '{print $1" "$2}' | grep -qx "$ver $cluster"; then
  pg_createcluster "$ver" "$cluster" -p "$pgport" -o max_connections=300 -- --auth-local=trust --auth-host=trust >/dev/null
fi
pg_ctlcluster "$ver" "$cluster" start >/dev/null 2>&1 || pg_ctlcluster "$ver" "$cluster" status >/dev/null
dotnet build -c Release -nologo -v q "$here/sqlserver.csproj" -o "$here/bin" >/dev/null
if [ -f "$pidf" ] && kill -0 "$(cat "$pidf")" 2>/dev/null; then
  kill "$(cat "$pidf")"; sleep 1
fi
if [ "${1:-}" = "--fresh" ]; then
  for d in evverometadata evverodw; do
    PGOPTIONS=--client-min-messages=warning psql -h 127.0.0.1 -p "$pgport" -U postgres -qc "DROP DATABASE IF EXISTS $d WITH (FORCE)"
  done
fi
# the seeded warehouse row names this stand-in's own port
schema=$(mktemp --suffix=.sql); trap 'rm -f "$schema"' EXIT; sed "s/127\.0\.0\.1,14330/127.0.0.1,$port/g" "$root/src/Schema/EvveRoMetadata.sql" > "$schema"
EVVERO_PG="Host=127.0.0.1;Port=$pgport;Username=postgres" nohup dotnet "$here/bin/sqlserver-standin.dll" --port "$port" \
  --init "EvveRoMetadata=$schema" --init EvveRoDW >"$log" 2>&1 &
echo $! > "$pidf"
for _ in $(seq 1 60); do
  if (exec 3<>"/dev/tcp/127.0.0.1/$port") 2>/dev/null; then echo "SQL Server stand-in on 127.0.0.1,$port (log $log)"; exit 0; fi
  kill -0 "$(cat "$pidf")" 2>/dev/null || break
  sleep 1
done
cat "$log" >&2; echo "SQL Server stand-in did not start" >&2; exit 1
