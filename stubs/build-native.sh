#!/bin/bash
# Compiles each native stand-in, stubs/<Name>/*.c, into lib<Name>.so (the name Mono probes) in
# the folder given, where the assemblies run.
set -e
out="$1"
for stub in "$(dirname "$0")"/*/; do
    ls "$stub"*.c > /dev/null 2>&1 || continue
    gcc -shared -fPIC -o "$out/lib$(basename "$stub").so" "$stub"*.c
done
