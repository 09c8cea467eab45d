#!/usr/bin/env bash
# Starts MideRia against the stand-ins: PostgreSQL and the SQL Server stand-in (with the
# databases and this machine's MAC addresses as terminals), then the program itself, built if
# needed, on the display (under Xvfb where there is none). Print requests go into
# firestore/mideria-salon/users_receipt/, receipts come out in PosPrinter.txt.
set -e
cd "$(dirname "$0")"
bash stubs/sqlserver/start.sh
dotnet build src/MideRia.csproj -nologo -v q
export LANG=ja_JP.UTF-8 FIRESTORE_ROOT="$PWD/firestore" POS_PRINTER_FILE="$PWD/PosPrinter.txt"
if [ -n "$DISPLAY" ]; then
  exec mono src/bin/Debug/net48/MideRia.exe
fi
exec xvfb-run -a -s "-screen 0 1024x768x24" mono src/bin/Debug/net48/MideRia.exe
