#!/usr/bin/env bash
# Builds MideRia and runs its tests against the stand-ins: starts PostgreSQL and the SQL Server
# stand-in, and an Xvfb display of its own with a system tray (trayer) for the program's icon.
set -e
cd "$(dirname "$0")"
bash stubs/sqlserver/start.sh
for n in $(seq 90 99); do [ -e /tmp/.X11-unix/X$n ] || break; done
Xvfb :$n -screen 0 1024x768x24 -nolisten tcp > /dev/null 2>&1 &
xvfb=$!
trap 'kill $xvfb' EXIT
for _ in $(seq 50); do [ -e /tmp/.X11-unix/X$n ] && break; sleep 0.1; done
export DISPLAY=:$n LANG=ja_JP.UTF-8 DOTNET_CLI_UI_LANGUAGE=en
trayer --edge top --align left --widthtype request --height 24 > /dev/null 2>&1 &
dotnet test tests/MideRia.Tests
