#!/bin/bash
# Stand-in for Microsoft SQL Server: starts MariaDB (private data dir) and the TDS endpoint in front of it.
set -e
HERE="$(cd "$(dirname "$0")" && pwd)"
DIR="${BELVATRO_SQL_DIR:-/tmp/belvatro-sqlserver}"
PORT="${BELVATRO_SQL_PORT:-1433}"
MYPORT="${BELVATRO_SQL_MYPORT:-3307}"
mkdir -p "$DIR"
if ! command -v mariadbd >/dev/null 2>&1 && [ ! -x /usr/sbin/mariadbd ]; then
  apt-get update -qq >/dev/null 2>&1 || true
  DEBIAN_FRONTEND=noninteractive apt-get install -y -qq mariadb-server >/dev/null
fi
MARIADBD="$(command -v mariadbd || echo /usr/sbin/mariadbd)"
alive() { [ -f "$1" ] && kill -0 "$(cat "$1")" 2>/dev/null; }
if ! alive "$DIR/mariadb.pid"; then
  if [ ! -d "$DIR/data/mysql" ]; then
    mkdir -p "$DIR/data"
    mariadb-install-db --user=root --datadir="$DIR/data" --auth-root-authentication-method=normal >"$DIR/install.log" 2>&1
  fi
  "$MARIADBD" --no-defaults --user=root --datadir="$DIR/data" --socket="$DIR/mariadb.sock" --port=$MYPORT \
    --bind-address=127.0.0.1 --pid-file="$DIR/mariadb.pid" --log-error="$DIR/mariadb.err" \
    --lower-case-table-names=1 --character-set-server=utf8mb4 --collation-server=utf8mb4_general_ci \
    --sql-mode=STRICT_ALL_TABLES,NO_ENGINE_SUBSTITUTION,NO_BACKSLASH_ESCAPES --group-concat-max-len=4194304 --innodb-buffer-pool-size=256M --max-connections=500 \
    --innodb-strict-mode=OFF --log-bin-trust-function-creators=1 --innodb-autoinc-lock-mode=0 >/dev/null 2>&1 &
  for i in $(seq 1 60); do
    mariadb-admin --socket="$DIR/mariadb.sock" -uroot ping >/dev/null 2>&1 && break; sleep 0.5
  done
fi
DLL="$HERE/bin/Release/SqlServer.dll"
if [ ! -f "$DLL" ] || [ -n "$(find "$HERE" -name '*.cs' -newer "$DLL" -not -path '*/obj/*' | head -1)" ]; then
  dotnet build "$HERE/SqlServer.csproj" -c Release -v q -nologo >"$DIR/build.log" 2>&1 || { cat "$DIR/build.log"; exit 1; }
fi
if ! alive "$DIR/tds.pid"; then
  BELVATRO_SQL_PORT=$PORT BELVATRO_SQL_SOCKET="$DIR/mariadb.sock" nohup dotnet "$DLL" >"$DIR/tds.log" 2>&1 &
  echo $! >"$DIR/tds.pid"
fi
for i in $(seq 1 60); do
  (exec 3<>/dev/tcp/127.0.0.1/$PORT) 2>/dev/null && exit 0; sleep 0.5
done
echo "SQL Server stand-in did not start, see $DIR/tds.log" >&2; exit 1
