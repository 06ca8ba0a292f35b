#!/bin/sh
# Builds and starts the program, under Xvfb when there is no display.
set -e
cd "$(dirname "$0")"
dotnet build Swap_Configuration.csproj
if [ -z "$DISPLAY" ]; then
    exec xvfb-run -a mono bin/Debug/net48/Swap_Configuration.exe
fi
exec mono bin/Debug/net48/Swap_Configuration.exe
