#!/usr/bin/env bash
# Starts MariaDB on this machine (if it is not running), creates the
# database and the two program accounts (<user>_m1 for MELSAVIA, <user>_m2
# for ZenroVia), and loads db/schema.sql. Names can be overridden:
#   DB_NAME (melsavia), DB_USER (melsavia), DB_PASSWORD (melsavia_pw)
set -euo pipefail
cd "$(dirname "$0")"
DB_NAME=${DB_NAME:-melsavia}
DB_USER=${DB_USER:-melsavia}
DB_PASSWORD=${DB_PASSWORD:-melsavia_pw}

if ! mysqladmin ping --silent 2>/dev/null; then
  mkdir -p /run/mysqld && chown mysql:mysql /run/mysqld
  [ -d /var/lib/mysql/mysql ] || mariadb-install-db --user=mysql >/dev/null
  (mysqld_safe --user=mysql >/dev/null 2>&1 &)
  for _ in $(seq 60); do mysqladmin ping --silent 2>/dev/null && break; sleep 1; done
fi

mysql -uroot <<SQL
DROP DATABASE IF EXISTS \`$DB_NAME\`;
CREATE DATABASE \`$DB_NAME\` CHARACTER SET utf8mb4 COLLATE utf8mb4_general_ci;
CREATE USER IF NOT EXISTS '${DB_USER}_m1'@'%' IDENTIFIED BY '$DB_PASSWORD';
CREATE USER IF NOT EXISTS '${DB_USER}_m2'@'%' IDENTIFIED BY '$DB_PASSWORD';
CREATE USER IF NOT EXISTS '${DB_USER}_m1'@'localhost' IDENTIFIED BY '$DB_PASSWORD';
CREATE USER IF NOT EXISTS '${DB_USER}_m2'@'localhost' IDENTIFIED BY '$DB_PASSWORD';
GRANT ALL ON \`$DB_NAME\`.* TO '${DB_USER}_m1'@'%', '${DB_USER}_m2'@'%', '${DB_USER}_m1'@'localhost', '${DB_USER}_m2'@'localhost';
FLUSH PRIVILEGES;
SQL
if [ -f schema.sql ]; then mysql -uroot "$DB_NAME" < schema.sql; fi
