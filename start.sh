#!/bin/sh
# Builds the program and the stand-ins, starts the stand-in AISG bus (a socat pseudo-terminal pair
# with the stand-in devices on one end; arguments go to the stand-in) and then the program, on the
# current display or under Xvfb when there is none. Type the port name printed below into the
# window's Port box.
set -e
cd "$(dirname "$0")"
dotnet build Swap_Configuration.csproj
dotnet build stubs/aisg-devices/AisgDevices.csproj
bus=/tmp/aisg-bus
mkdir -p $bus
rm -f $bus/host $bus/device
socat pty,raw,echo=0,link=$bus/host pty,raw,echo=0,link=$bus/device &
socat=$!
while [ ! -e $bus/host ] || [ ! -e $bus/device ]; do sleep 0.1; done
mono stubs/aisg-devices/bin/Debug/net48/AisgDevices.exe $bus/device "$@" &
devices=$!
trap 'kill $devices $socat 2>/dev/null' EXIT INT TERM
echo "Port: $bus/host"
export LD_PRELOAD="$PWD/bin/Debug/net48/libptyshim.so"
if [ -z "$DISPLAY" ]; then
    xvfb-run -a mono bin/Debug/net48/Swap_Configuration.exe
else
    mono bin/Debug/net48/Swap_Configuration.exe
fi
