#!/usr/bin/env bash
# Builds everything and runs the tests.
set -euo pipefail
cd "$(dirname "$0")"
dotnet build BradaVio.sln -v q -nologo
. stubs/PegasusServer/serve.sh
# The app keeps Pegasus.db3 in the documents folder: the tests get a HOME of their own.
export NUGET_PACKAGES="${NUGET_PACKAGES:-$HOME/.nuget/packages}"
mkdir -p .home/Documents
HOME="$PWD/.home" dotnet test tests/Tests.csproj --no-build -nologo
