#!/usr/bin/env bash
# The stand-in back end: starts PostgreSQL (Debian's cluster) if it is down, creates the database
# $C4T_DB from db/schema.sql and stubs/sample-data.sql if it is missing (reset: afresh), and
# (re)starts the XML2SQL gateway stand-in on 127.0.0.1:$C4T_PORT in the background, waiting until it answers.
#   stubs/backend.sh [start]   bring everything up, keeping the database and what users saved in it
#   stubs/backend.sh reset     the same with the database created afresh
#   stubs/backend.sh stop      stop this port's gateway (PostgreSQL keeps running)
# C4T_DB (default check4trick) and C4T_PORT (default 18080) let several checkouts run side by side.
set -euo pipefail
cd "$(dirname "$0")/.."
db=${C4T_DB:-check4trick}
port=${C4T_PORT:-18080}
pidfile=/tmp/c4t-gateway-$port.pid
log=bin/gateway-$port.log

as_postgres() { if [ "$(id -u)" = 0 ]; then (cd / && runuser -u postgres -- "$@"); else "$@"; fi; }

stop_gateway() {
    if [ -f "$pidfile" ]; then
        local pid; pid=$(cat "$pidfile")
        kill "$pid" 2>/dev/null || true
        for _ in $(seq 20); do kill -0 "$pid" 2>/dev/null || break; sleep 0.25; done
        rm -f "$pidfile"
    fi
}

case "${1:-start}" in
    stop) stop_gateway; exit 0 ;;
    start|reset) ;;
    *) echo "usage: stubs/backend.sh [start|reset|stop]" >&2; exit 2 ;;
esac

# PostgreSQL: the first cluster of Debian's package, created and started when needed.
if [ -z "$(pg_lsclusters -h)" ]; then
    pg_createcluster "$(ls /usr/lib/postgresql | sort -V | tail -n 1)" main >/dev/null
fi
read -r version cluster pgport status _ < <(pg_lsclusters -h | head -n 1)
[ "$status" = online ] || pg_ctlcluster "$version" "$cluster" start
for _ in $(seq 60); do pg_isready -q -h 127.0.0.1 -p "$pgport" && break; sleep 0.5; done

psql_pg() { as_postgres psql -q -X -v ON_ERROR_STOP=1 -p "$pgport" "$@"; }
if [ "${1:-start}" = reset ] || [ -z "$(echo "SELECT 1 FROM pg_database WHERE datname = :'db'" | psql_pg -At -d postgres -v db="$db")" ]; then
    psql_pg -d postgres -c "SET client_min_messages = warning" -c "DROP DATABASE IF EXISTS \"$db\" WITH (FORCE)" -c "CREATE DATABASE \"$db\""
    cat db/schema.sql stubs/sample-data.sql | psql_pg -d "$db"
fi

# The gateway.
[ -f bin/Check4Trick.Gateway.exe ] || dotnet build stubs/Gateway/Check4Trick.Gateway.csproj -nologo -v q
stop_gateway
C4T_DB=$db C4T_PORT=$port C4T_PGPORT=$pgport nohup mono bin/Check4Trick.Gateway.exe >"$log" 2>&1 &
echo $! >"$pidfile"
for _ in $(seq 60); do
    if (exec 3<>"/dev/tcp/127.0.0.1/$port") 2>/dev/null; then
        echo "backend up: database $db (PostgreSQL port $pgport), gateway http://127.0.0.1:$port/ (log $log)"
        exit 0
    fi
    kill -0 "$(cat "$pidfile")" 2>/dev/null || break
    sleep 0.5
done
echo "the gateway did not start; see $log" >&2
cat "$log" >&2
exit 1
