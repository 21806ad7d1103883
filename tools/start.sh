#!/usr/bin/env bash
# Starts the game headless (start/): the local DynamoDB first, then the host program, which reads its
# commands from standard input. Arguments go to the host (a scene name loads that scene first).
set -euo pipefail
cd "$(dirname "$0")/.."
bash db/start.sh > /dev/null
dotnet build start/Start.csproj -nologo -v q > /dev/null
exec dotnet start/bin/Debug/net10.0/Start.dll "$@"
