#!/usr/bin/env bash
# Sets up, builds everything and runs all tests under Mono (with a virtual display for Windows Forms).
# The tests get a scratch home folder, registry and event log, so they touch nothing of the user's.
set -e
cd "$(dirname "$0")"
./setup.sh
dotnet build Sollavo.sln
scratch="$(mktemp -d)"
trap 'rm -rf "$scratch"' EXIT
export MONO_IOMAP=all DOTNET_CLI_HOME="$HOME" NUGET_PACKAGES="${NUGET_PACKAGES:-$HOME/.nuget/packages}"
HOME="$scratch" MONO_REGISTRY_PATH="$scratch/registry" MONO_EVENTLOG_TYPE="local:$scratch/eventlog" \
  xvfb-run -a dotnet test tests/Sollavo.Tests/Sollavo.Tests.csproj --no-build
