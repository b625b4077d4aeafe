#!/bin/bash
# Builds the solution and the native stand-ins, runs the tests under Mono, and prints
# "N passed, N failed" last; exits non-zero when a test fails.
set -e -o pipefail
cd "$(dirname "$0")"
dotnet build Enterprise.slnx -nologo -v q
stubs/build-native.sh tests/bin/Debug/net48
runner="${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe"
log=$(mktemp)
# User settings written by the tests stay in a throw-away home.
export HOME=$(mktemp -d)
unset XDG_CONFIG_HOME XDG_DATA_HOME
status=0
(cd tests/bin/Debug/net48 && xvfb-run -a mono "$runner" Tests.dll -noshadow) | tee "$log" || status=$?
awk '/Total:/ { gsub(",", ""); for (i = 1; i <= NF; i++) v[$i] = $(i + 1) }
     END { print v["Total:"] - v["Failed:"] - v["Skipped:"] - v["Errors:"] " passed, " v["Failed:"] + v["Errors:"] " failed" }' "$log"
exit $status
