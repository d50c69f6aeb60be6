#!/bin/bash
# Stand-in demo setup: on the SQL Server stand-in, the SAP company database SBODEMO (SAP schema of the DI stand-in
# and a little SAP data), the add-on's objects in SBODEMO and BELVATRO_COMMON built by the add-on's own job
# (GestInitDB, run through examples/SapAddOn, which plays SAP's part), the add-on's demo data (sizes, barcodes,
# store settings), one client SOAID of a store as the add-on's administrator enters it (not yet registered), and
# the 4S stock databases, and the group's other company SBODEMO2 (SAP schema, the add-on's objects, one sale of its
# store R01). Runs again without harm; --fresh drops and rebuilds the databases, --reinit runs the add-on's
# initialisation again on the existing company database.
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
  sql master -q "DROP DATABASE IF EXISTS $DB" -q "DROP DATABASE IF EXISTS BELVATRO_COMMON" -q "DROP DATABASE IF EXISTS ${DB}2" \
    -q "DROP DATABASE IF EXISTS MINEZO_$DB" -q "DROP DATABASE IF EXISTS MINEZOMOV_$DB"
fi
sql master -q "IF DB_ID('$DB') IS NULL CREATE DATABASE $DB"
sql $DB "$HERE/SAPbobsCOM/company.sql" "$HERE/SAPbobsCOM/demo-data.sql"
[ -n "$REINIT" ] && sql $DB -q "IF OBJECT_ID('PELBEVO_Config2') IS NOT NULL DROP TABLE PELBEVO_Config2"

# The add-on's job: GestInitDB builds its objects in the company database and in BELVATRO_COMMON.
# The add-on is a desktop program (Windows Forms): without a display it runs on a virtual one.
XRUN=; [ -z "${DISPLAY:-}" ] && XRUN="xvfb-run -a"
# The administrator enters the connections of the 4S stock system in the add-on's settings (PELBEVO_Config2), and
# that a sale 4S cannot unload for lack of stock is logged, not topped up (MINEZO_SALTANEGATIVI).
if $XRUN mono "$ROOT/examples/SapAddOn/bin/Debug/SapAddOn.exe" "$SERVER" $DB $SQLUSER $SQLPASS \
    "MINEZO$DB=$(conn MINEZO_$DB)" "MINEZOMOV$DB=$(conn MINEZOMOV_$DB)" MINEZO_SALTANEGATIVI=YES >>"$LOG" 2>&1; then
  grep -E "^(Inizializzazione|Il database)" "$LOG" || true
else
  grep -E "^(Inizializzazione|Il database|PELBEVO_Config2 MINEZO)" "$LOG" || true
  n=$(grep -o '^Oggetti non creati: [0-9]*' "$LOG" | grep -o '[0-9]*$' || true)
  echo "GestInitDB reported $(grep -c "^Errore" "$LOG") errors${n:+, $n objects not built} (see $LOG)"
fi

# The group's other company: its SAP schema and the add-on's objects (the same job), and one sale of its store R01,
# the intercompany warehouse that stubs/demo/warehouse.sql enters in BELVATRO_COMMON.
sql master -q "IF DB_ID('${DB}2') IS NULL CREATE DATABASE ${DB}2"
sql ${DB}2 "$HERE/SAPbobsCOM/company.sql"
$XRUN mono "$ROOT/examples/SapAddOn/bin/Debug/SapAddOn.exe" "$SERVER" ${DB}2 $SQLUSER $SQLPASS >>"$LOG" 2>&1 || echo "GestInitDB of ${DB}2 reported errors (see $LOG)"
sql ${DB}2 - <<'SQL'
IF NOT EXISTS (SELECT 1 FROM OWHS WHERE WhsCode = 'R01')
    INSERT INTO OWHS (WhsCode, WhsName, City, Country) VALUES ('R01', 'Negozio Roma Termini', 'Roma', 'IT')
IF NOT EXISTS (SELECT 1 FROM PELBEVO_VEN_T WHERE CodMag = 'R01')
BEGIN
    INSERT INTO PELBEVO_VEN_T (CodMag, ID_LOCALE, NUMCAS, NUMSCO, DATSCO, CODPAG, DOCCUR, TOTSCO, NUMCARD)
        VALUES ('R01', 1, 1, 1, '20261201', 'CONT', 'EUR', 59, 0)
    INSERT INTO PELBEVO_VEN_R (ID_TESTATA, ID_LOCALE, ID_Riga, CodMag, NUMCAS, DATSCO, ItemCode, INDTAG, TIPRIGA, QTA, NETRIGA, AGGMAG)
        SELECT ID, 1, 1, 'R01', 1, '20261201', '100001', 2, 'V', 1, 59, -1 FROM PELBEVO_VEN_T WHERE CodMag = 'R01' AND ID_LOCALE = 1
END
SQL

# The add-on's demo data: size grids, the items' retail data and barcodes, the stores' settings.
sql $DB - <<'SQL' || echo "add-on demo data incomplete: tables of the add-on are missing"
IF NOT EXISTS (SELECT 1 FROM PELBEVO_TAGLIE WHERE CodTagOpe = 'ABB')
    INSERT INTO PELBEVO_TAGLIE (Codnaz, CODTAG, CodTagOpe, IndTag, Misura, MISURAOPE, MisuraUni, DatCre) VALUES
        ('IT', 'ABB', 'ABB', 1, 'S', 'S', 'S', GETDATE()), ('IT', 'ABB', 'ABB', 2, 'M', 'M', 'M', GETDATE()),
        ('IT', 'ABB', 'ABB', 3, 'L', 'L', 'L', GETDATE()), ('IT', 'ABB', 'ABB', 4, 'XL', 'XL', 'XL', GETDATE()),
        ('IT', 'JNS', 'JNS', 1, '44', '44', '44', GETDATE()), ('IT', 'JNS', 'JNS', 2, '46', '46', '46', GETDATE()),
        ('IT', 'JNS', 'JNS', 3, '48', '48', '48', GETDATE())
-- The add-on's job gives every SAP item an empty retail row (PELBEVO_OITM_S1_QRY): the demo items get theirs filled in.
DELETE FROM PELBEVO_OITM_S1 WHERE ItemCode IN ('100003', '100004', '100005', '100006') AND REFERENZA IS NULL
IF NOT EXISTS (SELECT 1 FROM PELBEVO_OITM_S1 WHERE ItemCode = '100003')
    INSERT INTO PELBEVO_OITM_S1 (ItemCode, Articolo, name, CodTagOpe, COLORE, VARIANTE, REFERENZA, stato, Basico, Autoupdt) VALUES
        ('100003', '100003', 'Maglia girocollo cotone blu', 'ABB', 'BLU', 'BLU', 'MAGLIA', 'A', 'N', 'Y'),
        ('100004', '100004', 'Jeans slim denim', 'JNS', 'DENIM', 'DENIM', 'JEANS', 'A', 'N', 'Y'),
        ('100005', '100005', 'Cintura in pelle nera', NULL, 'NERO', 'NERO', 'CINTURA', 'A', 'N', 'Y'),
        ('100006', '100006', 'Shopper in carta', NULL, NULL, NULL, 'SHOPPER', 'A', 'Y', 'Y')
IF NOT EXISTS (SELECT 1 FROM PELBEVO_BARCODE WHERE ITEMCODE = '100003')
    INSERT INTO PELBEVO_BARCODE (BARCODE, ITEMCODE, INDTAG, QTA, SERBAR) VALUES
        ('8001234000011', '100003', 1, 1, 1), ('8001234000028', '100003', 2, 1, 1), ('8001234000035', '100003', 3, 1, 1),
        ('8001234000042', '100003', 4, 1, 1), ('8001234000103', '100004', 1, 1, 1), ('8001234000110', '100004', 2, 1, 1),
        ('8001234000127', '100004', 3, 1, 1), ('8001234000202', '100005', NULL, 1, 1), ('8001234000301', '100006', NULL, 1, 1)
IF NOT EXISTS (SELECT 1 FROM PELBEVO_OWHS_S1 WHERE WhsCode = '01')
    INSERT INTO PELBEVO_OWHS_S1 (WhsCode, ListPrezzi, ListPrezzi2, MainCurncy, CodeNazione, IsRtFiscal, MCE_Enabled, Priority) VALUES
        ('01', 1, 2, 'EUR', 'IT', 'N', 'N', 0), ('02', 1, 2, 'EUR', 'IT', 'N', 'N', 1), ('03', 1, 2, 'EUR', 'IT', 'N', 'N', 2)
SQL

# BELVATRO_COMMON: the company's add-on type (2 = retail) and one client of store $STORE as the administrator enters it.
sql BELVATRO_COMMON -v azienda=$DB -v soaid=$SOAID -v soapassword="$SOAPASSWORD" -v magazzino=$STORE - <<'SQL'
IF NOT EXISTS (SELECT 1 FROM PELBEVO_SYNC_AZIENDA WHERE Azienda = @azienda)
    INSERT INTO PELBEVO_SYNC_AZIENDA (Azienda, CtgImg1, CtgImg2) VALUES (@azienda, 0, 0)
UPDATE PELBEVO_SYNC_AZIENDA SET SuitAddOnType = 2 WHERE Azienda = @azienda
GO
IF NOT EXISTS (SELECT 1 FROM PELBEVO_SYNC_T WHERE SOA_ID = @soaid)
    INSERT INTO PELBEVO_SYNC_T (SOA_ID, Descrizione, SOAPassword, Azienda, Magazzino, Attivo, Wipe)
    VALUES (@soaid, 'Cassa negozio ' + @magazzino, @soapassword, @azienda, @magazzino, 'Y', 'N')
SQL

# What a store has entered before a job can run (one file per area): stubs/demo/*.sql on the company database.
for f in "$HERE"/demo/*.sql; do [ -f "$f" ] && sql $DB "$f"; done

for f in "$HERE"/4S/*.sql; do [ -f "$f" ] && sql master -v db=$DB "$f"; done
echo "demo ready: company $DB on $SERVER (user $SQLUSER), client SOAID $SOAID of store $STORE with SOA password $SOAPASSWORD"
