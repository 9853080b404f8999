#!/usr/bin/env bash
# Builds the solution and runs every test project (tests that start a form need a display: xvfb-run).
set -euo pipefail
cd "$(dirname "$0")/.."
dotnet build MELSAVIA.slnx -c Release
xvfb-run -a dotnet test MELSAVIA.slnx -c Release --no-build -m:1
