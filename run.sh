#!/usr/bin/env bash
# ./run.sh test   builds, runs the xunit tests, then the smoke test against the started site
# ./run.sh start  builds and serves the site on http://127.0.0.1:8080
#                 (nginx in front of fastcgi-mono-server4 on 127.0.0.1:9000; logs in .run/)
# Both start PostgreSQL when it isn't running and create the role, database and schema when
# they are missing.
set -euo pipefail
cd "$(dirname "$0")"

database() {
    # A server that is still shutting down, or a stale pid file, can pass for a running one:
    # wait until a server answers, starting one as soon as the cluster is free.
    for _ in $(seq 60); do
        pg_isready -q && break
        pg_ctlcluster 15 main start || sleep 1
    done
    sql() { runuser -u postgres -- psql -qtAc "$1" "${2:-postgres}"; }
    [ -n "$(sql "SELECT 1 FROM pg_roles WHERE rolname = 'garden'")" ] || sql "CREATE ROLE garden LOGIN PASSWORD 'garden'"
    [ -n "$(sql "SELECT 1 FROM pg_database WHERE datname = 'gardenservices'")" ] || sql "CREATE DATABASE gardenservices OWNER garden"
    [ -n "$(sql "SELECT 1 FROM pg_namespace WHERE nspname = 'dbo'" gardenservices)" ] ||
        PGPASSWORD=garden psql -q -h 127.0.0.1 -U garden -d gardenservices -f src/App_Data/GardenServices.sql
}

start() {
    database
    dotnet build src/WebGardenService.csproj -nologo -v q
    mkdir -p .run
    pkill -f "fastcgi-mono-server4.*tcp:127.0.0.1:9000|nginx -p .* -c nginx.conf" && sleep 2 || true
    nohup fastcgi-mono-server4 /applications=/:"$PWD/src" /socket=tcp:127.0.0.1:9000 > .run/fastcgi.log 2>&1 &
    nginx -p "$PWD/" -c nginx.conf
    echo "Serving http://127.0.0.1:8080"
}

case "${1:-}" in
    start) start ;;
    test) database; dotnet test tests/WebGardenService.Tests.csproj; bash tests/smoke.sh ;;
    *) echo "usage: ./run.sh test|start" >&2; exit 2 ;;
esac
