#!/usr/bin/env bash
# Starts what Back end needs on this machine: MariaDB with db/ loaded and the SQL Server stand-in (stubs/),
# then runs the tests (./run.sh test) or serves the site on http://127.0.0.1:8080 (./run.sh start).
set -euo pipefail
cd "$(dirname "$0")"
TDS_PORT=14330 # the port of Web.config's connection strings
wait_for() { until (exec 3<>/dev/tcp/127.0.0.1/"$1") 2>/dev/null; do sleep 0.2; done; }
pgrep -x mariadbd >/dev/null || service mariadb start
mysql -e "CREATE DATABASE IF NOT EXISTS busapp; CREATE USER IF NOT EXISTS busapp@localhost IDENTIFIED BY 'busapp'; GRANT ALL ON busapp.* TO busapp@localhost;"
cat db/schema.sql db/procedures.sql | mysql busapp
dotnet build stubs/SqlServerStandIn -o stubs/SqlServerStandIn/bin/run -v q -nologo
pkill -f SqlServerStandIn.dll || true
nohup dotnet stubs/SqlServerStandIn/bin/run/SqlServerStandIn.dll $TDS_PORT "Server=localhost;Database=busapp;User ID=busapp;Password=busapp" >/tmp/sqlserver-stand-in.log 2>&1 &
wait_for $TDS_PORT
case "${1:-}" in
test)
    mysql busapp <tests/fixture.sql
    dotnet test tests/ValdeTia.Tests
    ;;
start)
    dotnet build src/WebServices -v q -nologo
    pkill -f fastcgi-mono-server4 || true
    while pgrep -f fastcgi-mono-server4 >/dev/null; do sleep 0.2; done # gone before the new one binds port 9000
    nohup fastcgi-mono-server4 --applications=/:"$PWD/src/WebServices" --socket=tcp:127.0.0.1:9000 >/tmp/fastcgi-mono.log 2>&1 &
    until ss -tln -p | grep -q "127.0.0.1:9000 .*pid=$!,"; do sleep 0.2; done # the new one, not what the old one left behind
    kill -0 "$(cat /tmp/backend-nginx.pid 2>/dev/null)" 2>/dev/null || nginx -p "$PWD/" -c nginx/nginx.conf
    echo "Serving http://127.0.0.1:8080/app_json_param.asmx"
    ;;
*) echo "usage: ./run.sh test|start"; exit 2 ;;
esac
