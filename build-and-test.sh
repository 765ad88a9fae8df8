#!/usr/bin/env bash
# Builds every project of the solution and runs the xunit tests (under Mono, started by dotnet test).
set -euo pipefail
cd "$(dirname "$0")"
dotnet build RoomMate.slnx -nologo -v quiet
dotnet test RoomMate.slnx --no-build -nologo
