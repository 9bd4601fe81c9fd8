#!/usr/bin/env bash
# Builds the app and starts it on the phone stand-in, on this terminal, with the timesheet
# server stand-in running in the background, which keeps its sessions and entries in
# .server/state.json from one run to the next.
set -euo pipefail
cd "$(dirname "$0")"
dotnet build BradaVio.sln -v q -nologo >&2
mkdir -p .server
server_state=.server/state.json
. stubs/PegasusServer/serve.sh
dotnet stubs/PhoneHost/bin/Debug/net10.0/PhoneHost.dll
