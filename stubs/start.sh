#!/usr/bin/env bash
# Starts what the program and the tests talk to, and may be run again at any time: MariaDB (if not
# running), the demo databases (loaded once, when missing) and the SQL Server stand-in from
# stubs/SqlServer (built beforehand; started in the background when nothing listens on its port).
# stubs/stop.sh stops what this script started.
set -euo pipefail
cd "$(dirname "$0")/.."
state=/tmp/nexo2pss-stubs
mkdir -p "$state"
port=$(sed -n 's/.*key="Port" value="\([0-9]*\)".*/\1/p' stubs/SqlServer/App.config)
port=${port:-1433}
exe=stubs/SqlServer/bin/Debug/net48/SqlServer.exe

wait_for() { # seconds, command...
  local n=$1; shift
  for ((i = 0; i < n * 4; i++)); do "$@" >/dev/null 2>&1 && return 0; sleep 0.25; done
  return 1
}
port_open() { (exec 3<>"/dev/tcp/127.0.0.1/$port") 2>/dev/null; }

if ! mariadb-admin ping >/dev/null 2>&1; then
  echo "start.sh: starting MariaDB"
  if ! service mariadb start >/dev/null 2>&1; then
    mkdir -p /run/mysqld && chown mysql:mysql /run/mysqld
    setsid nohup mysqld_safe </dev/null >"$state/mysqld_safe.log" 2>&1 &
  fi
  touch "$state/mariadb.started"
  wait_for 60 mariadb -e 'SELECT 1' || { echo "start.sh: MariaDB did not start" >&2; exit 1; }
fi

has_db() { [ -n "$(mariadb -N -e "SELECT 1 FROM information_schema.SCHEMATA WHERE SCHEMA_NAME = '$1'")" ]; }
if ! has_db Nexo_Demo; then
  echo "start.sh: loading stubs/SqlServer/nexo_demo.sql"
  mariadb < stubs/SqlServer/nexo_demo.sql
fi
if [ -f examples/DalrilinExample/example.sql ] && ! has_db DalrilinDemo; then
  echo "start.sh: loading examples/DalrilinExample/example.sql"
  mariadb < examples/DalrilinExample/example.sql
fi

if ! port_open; then
  [ -f "$exe" ] || { echo "start.sh: $exe is missing; build the solution first" >&2; exit 1; }
  echo "start.sh: starting the SQL Server stand-in on port $port (log $state/sqlserver.log)"
  setsid nohup mono "$exe" </dev/null >"$state/sqlserver.log" 2>&1 &
  echo $! >"$state/sqlserver.pid"
  wait_for 60 port_open || { echo "start.sh: the stand-in did not start:" >&2; cat "$state/sqlserver.log" >&2; exit 1; }
fi
