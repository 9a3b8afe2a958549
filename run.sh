#!/usr/bin/env bash
# Starts the back-office server stand-in (stubs/PosServer) in the background and the client in the
# foreground; the stand-in is stopped when the client exits.
set -euo pipefail
cd "$(dirname "$0")"

dotnet build stubs/PosServer/PosServer.csproj
dotnet build src/PointOfSale.Client.csproj

dotnet run --no-build --project stubs/PosServer/PosServer.csproj --urls http://127.0.0.1:5080 &
SERVER_PID=$!
trap 'kill "$SERVER_PID" 2>/dev/null || true; wait "$SERVER_PID" 2>/dev/null || true' EXIT

ASPNETCORE_ENVIRONMENT=Development dotnet run --no-build --project src/PointOfSale.Client.csproj --urls http://127.0.0.1:5000
