#!/usr/bin/env bash
# Stand-in for the Welririx platform's Oracle database: MariaDB in Oracle mode.
#   stubs/db.sh start   installs mariadb-server when missing, initialises and starts it
#   stubs/db.sh load [FILE...]  (re)creates the schemas: stubs/sql/platform.sql, src/*.sql,
#                       stubs/sql/inventory.sql, then runs the SQL files given (sample rows)
#   stubs/db.sh stop    stops the server this script started
# Settings: WELRIRIX_DB_DIR (data, default /var/tmp/welririx-db) and WELRIRIX_DB_SOCKET (default
# /run/welririx-db/mysqld.sock). The server listens on that socket only; the module reads its
# connection string from WELRIRIX_DB, whose default names the same socket.
set -euo pipefail
here=$(cd "$(dirname "$0")" && pwd)
datadir=${WELRIRIX_DB_DIR:-/var/tmp/welririx-db}
socket=${WELRIRIX_DB_SOCKET:-/run/welririx-db/mysqld.sock}
client() { mariadb --socket="$socket" -u root "$@"; }

start() {
  if ! command -v mariadbd >/dev/null 2>&1 && [ ! -x /usr/sbin/mariadbd ]; then
    apt-get update -qq && DEBIAN_FRONTEND=noninteractive apt-get install -y -qq mariadb-server >/dev/null
  fi
  if client -e "SELECT 1" >/dev/null 2>&1; then return 0; fi
  mkdir -p "$(dirname "$socket")" "$datadir"
  chown mysql:mysql "$(dirname "$socket")" "$datadir"
  if [ ! -d "$datadir/mysql" ]; then
    mariadb-install-db --user=mysql --datadir="$datadir" --lower-case-table-names=1 \
      --auth-root-authentication-method=socket >/dev/null
  fi
  (setsid /usr/sbin/mariadbd --user=mysql --datadir="$datadir" --socket="$socket" --skip-networking \
     --pid-file="$datadir/mariadbd.pid" --sql-mode=ORACLE --lower-case-table-names=1 \
     --innodb-instant-alter-column-allowed=never \
     --log-error="$datadir/error.log" >/dev/null 2>&1 &)
  for _ in $(seq 60); do
    client -e "SELECT 1" >/dev/null 2>&1 && return 0
    sleep 1
  done
  echo "db.sh: MariaDB did not start; see $datadir/error.log" >&2
  return 1
}

load() {
  for f in "$here/sql/platform.sql" "$here"/../src/*.sql "$here/sql/inventory.sql" "$@"; do
    client < "$f"
  done
}

stop() {
  [ -f "$datadir/mariadbd.pid" ] && kill "$(cat "$datadir/mariadbd.pid")" 2>/dev/null || true
  for _ in $(seq 30); do [ -f "$datadir/mariadbd.pid" ] || return 0; sleep 1; done
}

cmd=${1:-start}
shift || true
"$cmd" "$@"
