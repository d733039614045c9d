#!/usr/bin/env bash
# Builds the library, the SQL Server stand-in and the example, then runs the example under Mono
# against a private database (scripts/with-msw-db.sh) holding the example's sample data.
set -eu
cd "$(dirname "$0")"
dotnet build stubs/SqlServer/SqlServer.csproj -c Release -nologo -v q
dotnet build example/MSW.Example.csproj -c Release -nologo -v q
export MONO_IOMAP=all
MSW_EXTRA_SQL=example/seed.sql bash scripts/with-msw-db.sh mono example/bin/Release/net48/MSW.Example.exe
