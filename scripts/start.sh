#!/usr/bin/env bash
# Starts the database for the library: installs what is missing, starts PostgreSQL, creates the
# trinity database afresh from the membership schema, db/schema.sql and the data files named on the
# command line, then starts the SQL Server stand-in (stubs/SqlServer) in the background.
# Usage: scripts/start.sh [data.sql ...]
set -euo pipefail
root=$(cd "$(dirname "$0")/.." && pwd)
bash "$root/scripts/install.sh"

settings="$root/stubs/SqlServer/settings.json"
port=$(grep -o '"Port": *[0-9]*' "$settings" | grep -o '[0-9]*$')
pgport=$(grep -o 'Port=[0-9]*' "$settings" | grep -o '[0-9]*$')
bin=$(ls -d /usr/lib/postgresql/*/bin | sort -V | tail -n 1)
data=/tmp/trinity-postgres
as_postgres() { runuser -u postgres -- "$@"; }

# A data folder left by a killed server may name a live process of another, so ask the port itself.
if ! "$bin/pg_isready" -q -h 127.0.0.1 -p "$pgport"; then
  pkill -u postgres -f -- "-D $data" && sleep 1 || true
  rm -rf "$data" "/tmp/.s.PGSQL.$pgport" "/tmp/.s.PGSQL.$pgport.lock"
  install -d -o postgres -g postgres "$data"
  as_postgres "$bin/initdb" -D "$data" -U trinity -A trust >/dev/null
  as_postgres "$bin/pg_ctl" -D "$data" -l "$data/log" -o "-p $pgport -k /tmp -c listen_addresses=127.0.0.1" -w start >/dev/null
fi

psql() { PGOPTIONS="-c client_min_messages=warning" command psql -X -q -v ON_ERROR_STOP=1 -h 127.0.0.1 -p "$pgport" -U trinity "$@"; }
psql -d postgres -c "DROP DATABASE IF EXISTS trinity WITH (FORCE)" -c "CREATE DATABASE trinity"
for file in "$root/stubs/SqlServer/membership.sql" "$root/db/schema.sql" "$@"; do
  psql -d trinity -o /dev/null -f "$file"
done

pidfile=/tmp/trinity-sqlserver.pid
pid=$(cat "$pidfile" 2>/dev/null || true)
grep -qs SqlServer.dll "/proc/${pid:-0}/cmdline" && kill "$pid" || true
dotnet build "$root/stubs/SqlServer" -c Release -v q -nologo >/dev/null
nohup dotnet "$root/stubs/SqlServer/bin/Release/net10.0/SqlServer.dll" >/tmp/trinity-sqlserver.log 2>&1 &
echo $! > "$pidfile"
for _ in $(seq 1 100); do
  if (exec 3<>"/dev/tcp/127.0.0.1/$port") 2>/dev/null; then
    echo "PostgreSQL on port $pgport, SQL Server stand-in on port $port"
    exit 0
  fi
  sleep 0.2
done
echo "the SQL Server stand-in did not start; see /tmp/trinity-sqlserver.log" >&2
exit 1
