#!/usr/bin/env bash
# Starts it all against the stand-ins: builds, makes the working directory run/ with the settings
# file (its tasks timed for the current minute) and a TPAdmin.db (schema and sample rows), starts
# Peers in the background (IMS on 8081, printer on 8082, SMTP on 2525), runs the service in the
# foreground and ends Peers when the service ends.
set -euo pipefail
cd "$(dirname "$0")/.."
dotnet build src
dotnet build stubs/Peers
rm -rf run
mkdir run
sed "s|<time>[0-9]*</time>|<time>$(date +%H%M)</time>|" src/McProcessManagerService.xml > run/McProcessManagerService.xml
cat src/TPAdmin.sql stubs/TPAdmin-sample.sql | sqlite3 run/TPAdmin.db
dotnet stubs/Peers/bin/Debug/net10.0/Peers.dll 8081 8082 2525 &
peers=$!
trap 'kill $peers' EXIT
until (exec 3<>/dev/tcp/localhost/8081) 2>/dev/null; do sleep 0.2; done
cd run
dotnet ../src/bin/Debug/net10.0/McProcessManagerService.dll
