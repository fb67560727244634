#!/bin/bash
# ./store.sh start: builds the site and serves it at http://127.0.0.1:8080 (PostgreSQL, fastcgi-mono-server4, nginx)
# ./store.sh test: builds the site and the tests, starts the site and runs the tests against it
set -e
cd "$(dirname "$0")"
dotnet build src/store -nologo -v q
pg_ctlcluster 15 main start 2>/dev/null || true
if ! su postgres -c "psql -Atc \"select 1 from pg_roles where rolname='store'\"" | grep -q 1; then
    su postgres -c "psql -qc \"create role store login password 'store'\" && createdb -O store store"
    PGPASSWORD=store psql -q -h 127.0.0.1 -U store -f src/store/schema.sql store
fi
fastcgi-mono-server4 /applications=/:$PWD/src/store/ /socket=tcp:127.0.0.1:9000 > /tmp/store-fastcgi.log 2>&1 &
nginx -p "$PWD/" -c "$PWD/nginx.conf" &
trap 'kill %1 %2 2>/dev/null' EXIT
if [ "$1" != test ]; then wait; exit; fi
for i in $(seq 120); do curl -sf -o /dev/null http://127.0.0.1:8080/ && break; sleep 1; done
dotnet build tests -nologo -v q
mono ~/.nuget/packages/nunit.consolerunner/3.16.3/tools/nunit3-console.exe tests/bin/StoreTests.dll --noresult
