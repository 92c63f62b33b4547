#!/usr/bin/env bash
# Builds and starts the program against the server stand-in (stubs/server) on 127.0.0.1:$PORT.
# The server stops when the program exits. Needs an X display (under Xvfb: xvfb-run -a bash start.sh).
set -e
cd "$(dirname "$0")"
PORT=${PORT:-8642}
# MSBuild would take VERSION as its Version property: the build does not see it
env -u VERSION dotnet build -v q stubs/server/server.csproj
mkdir -p "$HOME/Desktop"
export MONO_IOMAP=all MONO_BROWSER_ENGINE=webkit http_proxy=http://127.0.0.1:$PORT
mono stubs/server/bin/Debug/net48/server.exe "$PORT" stubs/server/root ${VERSION:-V6} &
server=$!
trap 'kill $server' EXIT
# the server packs the books before it listens: the program starts once it does
until (exec 3<>/dev/tcp/127.0.0.1/$PORT) 2>/dev/null; do kill -0 $server; sleep 0.2; done
mono src/bin/Debug/net48/MitaNex.exe
