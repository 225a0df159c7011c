#!/usr/bin/env bash
# Stops what stubs/start.sh started: the SQL Server stand-in, and MariaDB if start.sh was the one that
# started it. Anything started otherwise is left running.
set -uo pipefail
state=/tmp/nexo2pss-stubs
if [ -f "$state/sqlserver.pid" ]; then
  pid=$(cat "$state/sqlserver.pid")
  if kill "$pid" 2>/dev/null; then
    for ((i = 0; i < 40; i++)); do kill -0 "$pid" 2>/dev/null || break; sleep 0.25; done
    kill -9 "$pid" 2>/dev/null
  fi
  rm -f "$state/sqlserver.pid"
fi
if [ -f "$state/mariadb.started" ]; then
  service mariadb stop >/dev/null 2>&1 || mariadb-admin shutdown >/dev/null 2>&1
  rm -f "$state/mariadb.started"
fi
exit 0
