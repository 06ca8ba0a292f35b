#!/bin/sh
# Builds the program, the stand-ins of stubs/ and the tests, then runs the tests under Xvfb.
set -e
cd "$(dirname "$0")"
dotnet build tests/Swap_Configuration.Tests.csproj
export LD_PRELOAD="$PWD/tests/bin/Debug/net48/libptyshim.so"
exec xvfb-run -a mono "${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe" \
    tests/bin/Debug/net48/Swap_Configuration.Tests.dll -noshadow "$@"
