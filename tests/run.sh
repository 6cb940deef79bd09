#!/bin/bash
# Installs what is missing, starts MariaDB and the iMendes stand-in, loads the schema, builds and runs the tests.
set -e
cd "$(dirname "$0")/.."
if ! command -v mono >/dev/null || ! command -v mysqld >/dev/null || ! command -v xvfb-run >/dev/null || ! command -v xauth >/dev/null || ! dpkg -s libmono-system-windows-forms4.0-cil >/dev/null 2>&1; then
  apt-get update -q
  DEBIAN_FRONTEND=noninteractive apt-get install -y -q mono-devel libmono-system-windows-forms4.0-cil mariadb-server xvfb xauth
fi
mysqladmin ping >/dev/null 2>&1 || service mariadb start
mysql -e "CREATE DATABASE IF NOT EXISTS sincimendes; CREATE USER IF NOT EXISTS imendes@localhost IDENTIFIED BY 'imendes'; GRANT ALL ON sincimendes.* TO imendes@localhost;"
mysql sincimendes < src/schema.sql
dotnet build stubs
dotnet build tests
mono stubs/bin/ImendesStub.exe &
trap "kill $!" EXIT
for i in $(seq 60); do (echo > /dev/tcp/localhost/8085) 2>/dev/null && break; sleep 0.5; done
xvfb-run -a mono "${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe" tests/bin/SincImendes.Tests.dll
