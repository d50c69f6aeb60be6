#!/bin/bash
# Stand-in demo setup: on the SQL Server stand-in, the SAP company database SBODEMO (SAP schema of the DI stand-in
# and a little SAP data), the add-on's objects in SBODEMO and BELVATRO_COMMON built by the add-on's own job
# (GestInitDB, run through examples/SapAddOn, which plays SAP's part), the add-on's demo data (sizes, barcodes,
# store settings), one client SOAID of a store as the add-on's administrator enters it (not yet registered), and
# the 4S stock databases. Runs again without harm; --fresh drops and rebuilds the databases, --reinit runs the
# add-on's initialisation again on the existing company database.
# Usage: bash stubs/demo-setup.sh [--fresh] [--reinit]
set -e
HERE="$(cd "$(dirname "$0")" && pwd)"
ROOT="$(dirname "$HERE")"
PORT="${BELVATRO_SQL_PORT:-1433}"
SERVER="127.0.0.1"; [ "$PORT" != 1433 ] && SERVER="127.0.0.1,$PORT"
SQLUSER=sa SQLPASS=belvatro DB=SBODEMO
SOAID="${BELVATRO_DEMO_SOAID:-1}" SOAPASSWORD="${BELVATRO_DEMO_SOAPASSWORD:-demo-soa}" STORE=02
LOG="${BELVATRO_SQL_DIR:-/tmp/belvatro-sqlserver}/demo-setup.log"
FRESH= REINIT=
for a in "$@"; do case "$a" in --fresh) FRESH=1;; --reinit) REINIT=1;; *) echo "Usage: $0 [--fresh] [--reinit]" >&2; exit 2;; esac; done

bash "$HERE/SqlServer/start.sh"
: >"$LOG"
for p in examples/RunSql/RunSql.csproj examples/SapAddOn/SapAddOn.csproj; do
  dotnet build "$ROOT/$p" -v q -nologo >>"$LOG" 2>&1 || { tail -20 "$LOG"; echo "build of $p failed, see $LOG" >&2; exit 1; }
done
conn() { echo "Data Source=$SERVER;Initial Catalog=$1;User ID=$SQLUSER;Password=$SQLPASS"; }
sql() { local db="$1"; shift; mono "$ROOT/examples/RunSql/bin/Debug/RunSql.exe" "$(conn "$db")" "$@"; }

if [ -n "$FRESH" ]; then
  sql master -q "DROP DATABASE IF EXISTS $DB" -q "DROP DATABASE IF EXISTS BELVATRO_COMMON" \
    -q "DROP DATABASE IF EXISTS MINEZO_$DB" -q "DROP DATABASE IF EXISTS MINEZOMOV_$DB"
fi
sql master -q "IF DB_ID('$DB') IS NULL CREATE DATABASE $DB"
sql $DB "$HERE/SAPbobsCOM/company.sql" "$HERE/SAPbobsCOM/demo-data.sql"
[ -n "$REINIT" ] && sql $DB -q "IF OBJECT_ID('PELBEVO_Config2') IS NOT NULL DROP TABLE PELBEVO_Config2"

# The add-on's job: GestInitDB builds its objects in the company database and in BELVATRO_COMMON.
if mono "$ROOT/examples/SapAddOn/bin/Debug/SapAddOn.exe" "$SERVER" $DB $SQLUSER $SQLPASS >>"$LOG" 2>&1; then
  grep -E "^(Inizializzazione|Il database)" "$LOG" || true
else
  echo "GestInitDB: $(grep -c '^Errore' "$LOG") errors, $(grep -o '^Oggetti non creati: [0-9]*' "$LOG" | grep -o '[0-9]*$') objects not built (see $LOG)"
fi

# The add-on's demo data: size grids, the items' retail data and barcodes, the stores' settings.
sql $DB "$HERE/demo-addon-data.sql" || echo "add-on demo data incomplete (the add-on's tables above are missing)"

# BELVATRO_COMMON: the company's add-on type (2 = retail) and one client of store $STORE as the administrator enters it.
sql BELVATRO_COMMON -v azienda=$DB -v soaid=$SOAID -v soapassword="$SOAPASSWORD" -v magazzino=$STORE "$HERE/demo-common-data.sql"

for f in "$HERE"/4S/*.sql; do [ -f "$f" ] && sql master -v db=$DB "$f"; done
echo "demo ready: company $DB on $SERVER (user $SQLUSER), client SOAID $SOAID of store $STORE with SOA password $SOAPASSWORD"
