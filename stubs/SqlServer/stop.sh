#!/bin/bash
# Stand-in for Microsoft SQL Server: stops the TDS endpoint and its MariaDB.
DIR="${BELVATRO_SQL_DIR:-/tmp/belvatro-sqlserver}"
for f in tds mariadb; do
  if [ -f "$DIR/$f.pid" ]; then
    p="$(cat "$DIR/$f.pid")"; kill "$p" 2>/dev/null
    for i in $(seq 1 40); do kill -0 "$p" 2>/dev/null || break; sleep 0.25; done
    rm -f "$DIR/$f.pid"
  fi
done
exit 0
