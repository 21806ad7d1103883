#!/usr/bin/env bash
# Builds and runs the tests, with the local DynamoDB started (db/start.sh).
set -euo pipefail
cd "$(dirname "$0")/.."
bash db/start.sh
dotnet test tests/Tests.csproj 2>&1 | tee /tmp/test.log | grep -vE '^\s*$'
