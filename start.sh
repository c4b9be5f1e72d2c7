#!/usr/bin/env bash
# Starts the portal replacement on this machine, then the app on the launcher pointed at it.
# Type commands for the screen on standard input (see examples/Launcher/Program.cs).
set -euo pipefail
cd "$(dirname "$0")"
port="${PORT:-5080}"
dotnet build examples/Launcher -v q -nologo -clp:ErrorsOnly >&2
dotnet build stubs/PortalServer -v q -nologo -clp:ErrorsOnly >&2
dotnet stubs/PortalServer/bin/Debug/net10.0/PortalServer.dll "$port" &
portal=$!
trap 'kill $portal 2>/dev/null' EXIT
until (echo > "/dev/tcp/127.0.0.1/$port") 2>/dev/null; do sleep 0.2; done
WELRIVIA_PORTAL_URL="http://127.0.0.1:$port" dotnet examples/Launcher/bin/Debug/net10.0/Launcher.dll
