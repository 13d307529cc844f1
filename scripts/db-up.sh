#!/bin/bash
# Starts the local MariaDB (if it is not running) and makes sure the application user exists.
# Optional: $1 = database to create from db/AS3.sql when it is missing.
set -e
ROOT="$(cd "$(dirname "$0")/.." && pwd)"
if ! mysqladmin ping --silent 2>/dev/null; then
  mkdir -p /run/mysqld && chown mysql:mysql /run/mysqld 2>/dev/null || true
  [ -d /var/lib/mysql/mysql ] || mariadb-install-db --user=mysql >/dev/null
  (mysqld_safe --user=mysql --bind-address=127.0.0.1 >/dev/null 2>&1 &)
  for i in $(seq 1 60); do mysqladmin ping --silent 2>/dev/null && break; sleep 1; done
fi
mysql -uroot -e "CREATE USER IF NOT EXISTS 'as3'@'localhost' IDENTIFIED BY 'as3';
CREATE USER IF NOT EXISTS 'as3'@'127.0.0.1' IDENTIFIED BY 'as3';
GRANT ALL PRIVILEGES ON *.* TO 'as3'@'localhost'; GRANT ALL PRIVILEGES ON *.* TO 'as3'@'127.0.0.1'; FLUSH PRIVILEGES;"
if [ -n "$1" ] && ! mysql -uroot -e "use \`$1\`" 2>/dev/null; then
  mysql -uroot -e "CREATE DATABASE \`$1\` CHARACTER SET utf8mb4"
  mysql -uroot "$1" < "$ROOT/db/AS3.sql"
fi
