#!/usr/bin/env bash
# Installs MariaDB from Debian's packages when it is missing, starts it when it is not running,
# creates the database and user that Shared/Configuration/Database.conf names and loads
# schema.sql. Runs as root; safe to run again.
set -euo pipefail
cd "$(dirname "$0")"

conf() { sed -n "s/^$1=//p" ../Shared/Configuration/Database.conf | tr -d '\r'; }
NAME=$(conf Database.Name)
USERNAME=$(conf Database.Username)
PASSWORD=$(conf Database.Password)

if ! command -v mariadb >/dev/null || ! [ -x /usr/sbin/mariadbd ]; then
    apt-get update
    DEBIAN_FRONTEND=noninteractive apt-get install -y mariadb-server
fi

if ! mariadb-admin ping --silent 2>/dev/null; then
    service mariadb start
    for _ in $(seq 30); do mariadb-admin ping --silent 2>/dev/null && break; sleep 1; done
fi

mariadb -u root <<SQL
CREATE DATABASE IF NOT EXISTS \`$NAME\`;
CREATE USER IF NOT EXISTS '$USERNAME'@'localhost' IDENTIFIED BY '$PASSWORD';
CREATE USER IF NOT EXISTS '$USERNAME'@'127.0.0.1' IDENTIFIED BY '$PASSWORD';
GRANT ALL PRIVILEGES ON \`$NAME\`.* TO '$USERNAME'@'localhost', '$USERNAME'@'127.0.0.1';
SQL
mariadb -u root "$NAME" < schema.sql
echo "MariaDB is running with database $NAME."
