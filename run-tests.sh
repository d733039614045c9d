#!/usr/bin/env bash
# Builds the library, the SQL Server stand-in and the tests, then runs every test under Mono
# against a private database (scripts/with-msw-db.sh). Extra arguments go to the xunit runner.
set -eu
cd "$(dirname "$0")"
dotnet build stubs/SqlServer/SqlServer.csproj -c Release -nologo -v q
dotnet build tests/MSW.Tests.csproj -c Release -nologo -v q
packages=$(dotnet nuget locals global-packages -l | sed 's/^global-packages: //')
export MONO_IOMAP=all
export MSW_EXTRA_SQL="$(ls tests/data/*.sql 2>/dev/null | tr '\n' ' ' || true)"
bash scripts/with-msw-db.sh mono "$packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe" \
  tests/bin/Release/net48/MSW.Tests.dll -noshadow "$@"
