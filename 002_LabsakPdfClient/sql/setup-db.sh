#!/bin/sh
# Starts MariaDB if it is not up, and makes the database ($1, default labsak) with the schema and
# the user that ProgramSettings' connection string names (labora, password as written there).
set -e
DB=${1:-labsak}
if ! mysqladmin ping >/dev/null 2>&1; then
    mkdir -p /run/mysqld && chown mysql:mysql /run/mysqld 2>/dev/null || true
    (mysqld_safe >/dev/null 2>&1 &)
    for i in $(seq 1 60); do mysqladmin ping >/dev/null 2>&1 && break; sleep 1; done
fi
mysql -e "CREATE DATABASE IF NOT EXISTS \`$DB\`;
CREATE USER IF NOT EXISTS 'labora'@'localhost' IDENTIFIED BY '<password>';
CREATE USER IF NOT EXISTS 'labora'@'127.0.0.1' IDENTIFIED BY '<password>';
GRANT ALL ON \`$DB\`.* TO 'labora'@'localhost';
GRANT ALL ON \`$DB\`.* TO 'labora'@'127.0.0.1';"
mysql "$DB" < "$(dirname "$0")/schema.sql"
