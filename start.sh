#!/usr/bin/env bash
# Starts the shop on http://localhost:8080/ with the stand-ins it needs (see README.md):
#   ./start.sh              build, then start the stand-ins and the site (in the background)
#   ./start.sh --no-build   start without building (the build already put everything in place)
#   ./start.sh stop         stop everything this script started
# Logs, the stand-in database and received e-mails live in site/App_Data/run; the Papertrail stand-in's
# certificates in /var/lib/telleno-stand-in/certs, shared by every checkout on this machine (make-cert.sh).
set -euo pipefail
cd "$(dirname "$0")"
top=$(pwd)
run=$top/site/App_Data/run
pids=$run/pids
certs=/var/lib/telleno-stand-in/certs
export MONO_IOMAP=all

SITE_PORT=${SITE_PORT:-8080}
SQL_PORT=14330 SMTP_PORT=2525 PAPERTRAIL_PORT=6514 POSTCODE_PORT=8091 PAYPAL_PORT=8092 SAGEPAY_PORT=8093

stop() {
    if [ -d "$pids" ]; then
        for f in "$pids"/*; do
            [ -e "$f" ] || continue
            kill "$(cat "$f")" 2>/dev/null || true
            rm -f "$f"
        done
    fi
}

wait_port() {
    for _ in $(seq 1 240); do
        if (exec 3<>"/dev/tcp/127.0.0.1/$1") 2>/dev/null; then return 0; fi
        sleep 0.5
    done
    echo "start.sh: $2 did not start on port $1 (see $run/logs/$2.log)" >&2
    exit 1
}

launch() {
    local name=$1; shift
    setsid "$@" </dev/null >"$run/logs/$name.log" 2>&1 &
    echo $! >"$pids/$name"
}

if [ "${1:-}" = "stop" ]; then stop; exit 0; fi
if [ "${1:-}" != "--no-build" ]; then dotnet build TelleNo.sln -nologo -v q; fi

stop
mkdir -p "$pids" "$run/logs"
rm -rf "$run/db"
bash stubs/Papertrail/make-cert.sh "$certs" >"$run/logs/make-cert.log" 2>&1

net48() { echo "stubs/$1/bin/Debug/net48/$1.exe"; }
launch sqlserver dotnet stubs/SqlServer/bin/Debug/net10.0/SqlServer.dll --port $SQL_PORT --data "$run/db" \
    --init TelleNo=TelleNo/sql/TelleNo.sql --init CSK=TelleNo/sql/csk.sql
launch smtp mono "$(net48 Smtp)" --port $SMTP_PORT --data "$run/mail"
launch papertrail mono "$(net48 Papertrail)" --port $PAPERTRAIL_PORT --cert "$certs/server.pfx" --out "$run/papertrail/lines.log"
launch postcodes4u mono "$(net48 Postcodes4u)" --port $POSTCODE_PORT
launch gateways mono "$(net48 PaymentGateways)" --paypal $PAYPAL_PORT --sagepay $SAGEPAY_PORT
for p in "$SQL_PORT sqlserver" "$SMTP_PORT smtp" "$PAPERTRAIL_PORT papertrail" "$POSTCODE_PORT postcodes4u" "$PAYPAL_PORT gateways" "$SAGEPAY_PORT gateways"; do
    wait_port $p
done

launch site mono "$(net48 WebHost)" --port $SITE_PORT --root "$top/site" --host localhost --host 127.0.0.1
wait_port $SITE_PORT site
echo "TelleNo is running on http://localhost:$SITE_PORT/ (stop it with ./start.sh stop)"
