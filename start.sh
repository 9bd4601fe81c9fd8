#!/usr/bin/env bash
# Builds the app and starts it on the phone stand-in, on this terminal, with the timesheet
# server stand-in running in the background.
set -euo pipefail
cd "$(dirname "$0")"
dotnet build BradaVio.sln -v q -nologo >&2
. stubs/PegasusServer/serve.sh
dotnet stubs/PhoneHost/bin/Debug/net10.0/PhoneHost.dll
