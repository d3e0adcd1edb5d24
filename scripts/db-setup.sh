#!/usr/bin/env bash
# Sets up the Oracle stand-in: MariaDB 10.11 on 127.0.0.1:3306 (runs as root, no systemd needed).
# Writes the server config if absent, starts the server if it is not running, creates the databases and
# logins, then loads for each database D: db/D.sql, stubs/db/D.sql, stubs/db/D.*.sql (missing files skipped).
# Runnable again at any time; prints one line on success, exits non-zero on a load error.
set -u
lcRoot="$(cd "$(dirname "${BASH_SOURCE[0]}")/.." && pwd)"
lcCnf=/etc/mysql/mariadb.conf.d/60-telteza.cnf
lcDatabases="ldbo dpcdsl dpnsdl dpreport ldcontract"
lcLogins="ldbo:ldbo cdsl:cdsl nsdl:nsdl belmera:belmera digital:digital"

fail() { echo "db-setup: $*" >&2; exit 1; }
ping_db() { mysqladmin --silent ping >/dev/null 2>&1; }

wait_db() {
    for _ in $(seq 1 60); do ping_db && return 0; sleep 1; done
    return 1
}

start_db() {
    if ! { timeout 90 service mariadb start >/dev/null 2>&1 && wait_db; }; then
        mkdir -p /run/mysqld && chown mysql /run/mysqld 2>/dev/null
        setsid nohup mysqld_safe >/dev/null 2>&1 < /dev/null &
        wait_db || fail "MariaDB did not start"
    fi
}

lbWritten=0
if [ ! -f "$lcCnf" ]; then
    printf '[mysqld]\nlower_case_table_names=1\nbind-address=127.0.0.1\nport=3306\n' > "$lcCnf" \
        || fail "cannot write $lcCnf"
    lbWritten=1
fi

if ! ping_db; then
    start_db
elif [ "$lbWritten" = 1 ] && [ "$(mysql -N -B -e 'select @@lower_case_table_names')" != 1 ]; then
    # Running from before the config existed: restart so that it is read.
    mysqladmin shutdown >/dev/null 2>&1
    for _ in $(seq 1 30); do ping_db || break; sleep 1; done
    start_db
fi

lcSql=""
for lcDb in $lcDatabases; do
    lcSql+="CREATE DATABASE IF NOT EXISTS $lcDb;"
done
for lcLogin in $lcLogins; do
    lcUser="${lcLogin%%:*}"; lcPass="${lcLogin#*:}"
    for lcHost in 127.0.0.1 localhost; do
        lcSql+="CREATE USER IF NOT EXISTS '$lcUser'@'$lcHost' IDENTIFIED BY '$lcPass';"
        lcSql+="ALTER USER '$lcUser'@'$lcHost' IDENTIFIED BY '$lcPass';"
        lcSql+="GRANT ALL PRIVILEGES ON *.* TO '$lcUser'@'$lcHost';"
    done
done
mysql -e "$lcSql" || fail "could not create databases and logins"

shopt -s nullglob
lnFiles=0
for lcDb in $lcDatabases; do
    for lcFile in "$lcRoot/db/$lcDb.sql" "$lcRoot/stubs/db/$lcDb.sql" "$lcRoot"/stubs/db/"$lcDb".*.sql; do
        [ -f "$lcFile" ] || continue
        mysql --database="$lcDb" < "$lcFile" || fail "error loading ${lcFile#$lcRoot/} into $lcDb"
        lnFiles=$((lnFiles + 1))
    done
done

echo "MariaDB ready on 127.0.0.1:3306 ($lnFiles SQL files loaded)"
