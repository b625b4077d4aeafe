#!/bin/bash
# Runs the example as a checkout would, for one printer driver: example/run.sh Atol10|Shtrih|VikiPrint
# It builds the example and the native stand-ins, then runs it under xvfb-run and Mono from the
# folder example/run, which holds what the devices' relative paths name. The stand-ins' journal
# goes to example/run/journal.txt unless STUB_JOURNAL names another file.
set -e
cd "$(dirname "$0")"
dotnet build Example.csproj -nologo -v q > /dev/null
out=bin/Debug/net48
../stubs/build-native.sh "$out"
mkdir -p run/Atol10DriverLibs 'run/C:\UCS\BIN'
cp "$out/libkernel32.so" run/Atol10DriverLibs/fptr10.dll
cd run
export SCALE1C_WEIGHT=${SCALE1C_WEIGHT:-0.735} STUB_JOURNAL=${STUB_JOURNAL:-$PWD/journal.txt}
xvfb-run -a mono "../$out/Example.exe" "$@"
