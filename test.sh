#!/usr/bin/env bash
# Sets up, builds everything and runs all tests under Mono (with a virtual display for Windows Forms).
set -e
cd "$(dirname "$0")"
./setup.sh
dotnet build Sollavo.sln
export MONO_IOMAP=all
xvfb-run -a dotnet test tests/Sollavo.Tests/Sollavo.Tests.csproj --no-build
