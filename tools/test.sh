#!/usr/bin/env bash
# Builds and runs the tests, with the local DynamoDB started (db/start.sh); ends with "N passed, N failed".
set -uo pipefail
cd "$(dirname "$0")/.."
bash db/start.sh || exit 1
dotnet test tests/Tests.csproj 2>&1 | tee /tmp/test.log | grep -vE '^\s*$'
rc=${PIPESTATUS[0]}
sed -nE 's/.*Failed: +([0-9]+), Passed: +([0-9]+).*/\2 passed, \1 failed/p' /tmp/test.log | tail -1
exit "$rc"
