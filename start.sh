#!/usr/bin/env bash
# Builds the app and starts it on the phone stand-in, on this terminal.
set -euo pipefail
cd "$(dirname "$0")"
dotnet build stubs/PhoneHost/PhoneHost.csproj -v q -nologo >&2
dotnet stubs/PhoneHost/bin/Debug/net10.0/PhoneHost.dll
