#!/usr/bin/env bash
# Starts the SQL Server stand-in (stubs/SqlServer) on 127.0.0.1:14330 with src/schema.sql and the
# data files named, then the service on http://127.0.0.1:5000 with SCHOOLDB pointing at it.
set -euo pipefail
here=$(dirname "$0")
dotnet build "$here/Backend.slnx"
dotnet run --no-build --project "$here/stubs/SqlServer" -- 14330 "$here/src/schema.sql" "$@" &
trap 'kill $!' EXIT
export SCHOOLDB="data source=127.0.0.1,14330;initial catalog=schooldb;user id=school;password=school"
dotnet run --no-build --project "$here/src" --urls http://127.0.0.1:5000
