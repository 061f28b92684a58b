#!/bin/sh
# Builds the stand-ins libRtmpSDK.so and libmuxdll.so and puts them, with f4vpp.exe, beside LecStore.exe:
# in the folder given, else in src/bin/Debug/net48.
set -e
out=$(cd "${1:-$(dirname "$0")/../src/bin/Debug/net48}" && pwd)
cd "$(dirname "$0")"
gcc -shared -fPIC -O2 -Wall -o "$out/libRtmpSDK.so" RtmpSDK.c
gcc -shared -fPIC -O2 -Wall -o "$out/libmuxdll.so" muxdll.c
cp f4vpp.exe "$out/"
