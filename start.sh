#!/usr/bin/env bash
# Sets up, builds and starts the admin tool under Mono: on the display in DISPLAY, else under Xvfb.
set -e
cd "$(dirname "$0")"
./setup.sh
dotnet build Sollavo.sln
export MONO_IOMAP=all
cd Sollavo.TalvelixAdminTool32/bin/Debug/net48
if [ -n "$DISPLAY" ]; then
  exec mono Sollavo.TalvelixAdminTool32.exe
else
  exec xvfb-run -a -s "-screen 0 1280x1024x24" mono Sollavo.TalvelixAdminTool32.exe
fi
