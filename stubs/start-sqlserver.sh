#!/bin/bash
# Starts the stand-in for SQL Server on a machine that has none: a local MariaDB underneath, and
# the TDS stand-in of this folder on port 1433 in front of it. Run as root; running it twice does
# no harm. The login it creates is the one the README names: user drabeto, password drabeto.
set -e
cd "$(dirname "$0")"
mkdir -p bin

if ! command -v mariadbd >/dev/null; then
	apt-get update
	DEBIAN_FRONTEND=noninteractive apt-get install -y mariadb-server
fi

if ! mariadb-admin ping --silent >/dev/null 2>&1; then
	mkdir -p /run/mysqld
	chown mysql:mysql /run/mysqld
	setsid nohup mariadbd --user=mysql >bin/mariadb.log 2>&1 < /dev/null &
	for i in $(seq 60); do mariadb-admin ping --silent >/dev/null 2>&1 && break; sleep 1; done
fi

mariadb -e "CREATE USER IF NOT EXISTS 'drabeto'@'localhost' IDENTIFIED BY 'drabeto';
	GRANT ALL PRIVILEGES ON *.* TO 'drabeto'@'localhost';"

answers() { (exec 3<>/dev/tcp/localhost/1433) 2>/dev/null; }
if ! answers; then
	dotnet build SqlServerStandIn.csproj -o bin/standin
	setsid nohup dotnet bin/standin/SqlServerStandIn.dll >bin/standin.log 2>&1 < /dev/null &
	for i in $(seq 60); do answers && break; sleep 1; done
fi
answers
