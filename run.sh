#!/bin/bash
# bash run.sh test               install what is missing, start MariaDB, Xvfb and the waybill stand-in, build, run the tests
# bash run.sh start RECEIPT USER  the same services, then the dialog for a receipt
set -e
cd "$(dirname "$0")"
export MONO_IOMAP=all
if ! dpkg -s mono-devel mariadb-server xvfb fonts-wqy-zenhei > /dev/null 2>&1; then
    apt-get update && DEBIAN_FRONTEND=noninteractive apt-get install -y mono-devel mariadb-server xvfb fonts-wqy-zenhei
fi
mysqladmin ping > /dev/null 2>&1 || service mariadb start
mysql -e "CREATE USER IF NOT EXISTS 'kingshop'@'localhost' IDENTIFIED BY 'kingshop';
    CREATE USER IF NOT EXISTS 'kingshop'@'%' IDENTIFIED BY 'kingshop';
    GRANT ALL ON \`kingshop%\`.* TO 'kingshop'@'localhost'; GRANT ALL ON \`kingshop%\`.* TO 'kingshop'@'%';
    CREATE DATABASE IF NOT EXISTS kingshop CHARACTER SET utf8mb4"
mysql kingshop < db/schema.sql
if [ -z "$DISPLAY" ]; then
    Xvfb :99 > /dev/null 2>&1 &
    pids="$!"
    export DISPLAY=:99
fi
dotnet build stubs/WaybillService -v q -nologo
mono stubs/WaybillService/bin/Debug/net48/WaybillService.exe &
pids="$pids $!"
trap 'rc=$?; kill $pids 2> /dev/null || true; exit $rc' EXIT
if [ "$1" = test ]; then
    dotnet build tests -v q -nologo
    mono tests/bin/Debug/net48/xunit.console.exe tests/bin/Debug/net48/Tests.dll -noshadow
else
    dotnet build src -v q -nologo
    mono src/bin/Debug/net48/KingShop.exe "$2" "$3"
fi
