#!/usr/bin/env bash
# Starts the booking server stand-in (stubs/BookingServer, http://127.0.0.1:5180) and the app.
#   ./run.sh            the plain look on http://127.0.0.1:5200/
#   ./run.sh pridatro   the Pridatro look (isPridatro on) on http://127.0.0.1:5201/premises
set -euo pipefail
cd "$(dirname "$0")"
if [ "${1:-}" = pridatro ]; then environment=Pridatro; url=http://127.0.0.1:5201; page=premises
else environment=Development; url=http://127.0.0.1:5200; page=
fi
# The WebAssembly app takes its environment (and so appsettings.{environment}.json) from the build.
dotnet build EasyQBlazor.slnx -p:WasmApplicationEnvironmentName=$environment
dotnet run --no-build --project stubs/BookingServer &
server=$!
trap 'kill $server' EXIT
echo "Open $url/$page"
dotnet run --no-build --project src --urls $url
