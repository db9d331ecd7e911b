#!/usr/bin/env bash
# Builds the site and starts it on http://127.0.0.1:8080: PostgreSQL (databases eai and erp),
# mono-fastcgi-server4 and nginx. "site.sh test" then runs the tests against it.
# SITE_PORT, FCGI_PORT, EAI_DB and ERP_DB (default 8080, 9000, eai, erp) let a second copy run beside it.
set -euo pipefail
top=$(cd "$(dirname "$0")/.." && pwd)
cd "$top"
export MONO_IOMAP=all
port=${SITE_PORT:-8080} fcgi=${FCGI_PORT:-9000} eai=${EAI_DB:-eai} erp=${ERP_DB:-erp}

dotnet build src/Web.csproj -nologo -v q
dotnet build stubs/SqlDialect/SqlDialect.csproj -nologo -v q

# PostgreSQL refuses root: it runs under its own account
pg_ctlcluster 15 main status >/dev/null 2>&1 || pg_ctlcluster 15 main start
psql_pg() { runuser -u postgres -- psql -v ON_ERROR_STOP=1 -q "$@"; }
psql_pg -tc "SELECT 1 FROM pg_roles WHERE rolname = 'eai'" | grep -q 1 || psql_pg -c "CREATE ROLE eai LOGIN SUPERUSER PASSWORD 'eai'"
for db in $eai $erp; do
  psql_pg -tc "SELECT 1 FROM pg_database WHERE datname = '$db'" | grep -q 1 || psql_pg -c "CREATE DATABASE $db OWNER eai"
done
export PGPASSWORD=eai
psql -h 127.0.0.1 -U eai -v ON_ERROR_STOP=1 -q -d $eai -f stubs/dialect.sql -f db/eai.sql
psql -h 127.0.0.1 -U eai -v ON_ERROR_STOP=1 -q -d $erp -f stubs/dialect.sql -f stubs/erp.sql

mkdir -p web/M/App/upgrade
run=/tmp/eai-site-$port
mkdir -p "$run"
web=$top/web
if [ "$eai$erp" != eaierp ]; then
  # a copy of the web root whose web.config names these databases and this port
  web=$run/web
  mkdir -p "$web" && cp -r "$top"/web/. "$web"/
  sed -i "s/Database=eai;/Database=$eai;/; s/Database=erp;/Database=$erp;/; s|//127.0.0.1:8080/|//127.0.0.1:$port/|" "$web/web.config"
  export WEB_ROOT=$web
fi
# the stand-in of the ERP's SOAP service (web.config's client endpoint)
mkdir -p "$web/stubs" && cp stubs/ERP.asmx "$web/stubs/"
for pidfile in "$run"/fastcgi.pid "$run"/nginx.pid; do
  [ -f "$pidfile" ] && kill "$(cat "$pidfile")" 2>/dev/null || true
done
sleep 1
nohup fastcgi-mono-server4 /applications=/:"$web" /socket=tcp:127.0.0.1:$fcgi /loglevels=Standard \
  > "$run/fastcgi.log" 2>&1 &
echo $! > "$run/fastcgi.pid"
sed "s|@WEB@|$web|; s|@RUN@|$run|; s|@PORT@|$port|; s|@FCGI@|$fcgi|" scripts/nginx.conf > "$run/nginx.conf"
nginx -c "$run/nginx.conf" -p "$run"

for i in $(seq 60); do
  curl -sf -o /dev/null http://127.0.0.1:$port/eAIServer/ashx/Hello.ashx && break
  sleep 1
done
echo "site on http://127.0.0.1:$port/M/MLogin.aspx"

if [ "${1:-}" = test ]; then
  SITE_URL=http://127.0.0.1:$port EAI_DB=$eai ERP_DB=$erp dotnet test tests/Web.Tests.csproj -nologo
fi
