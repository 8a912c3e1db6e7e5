#!/usr/bin/env bash
# Builds every part, the stand-ins and the example, then runs all tests.
set -euo pipefail
cd "$(dirname "$0")"
# stubs/win32 stands in for kernel32/advapi32/user32 (ShutDownWindows): Mono finds it as libuser32.so and
# libadvapi32.so on LD_LIBRARY_PATH, and kernel32's GetCurrentProcess through LD_PRELOAD.
win32="$PWD/stubs/win32/bin"
mkdir -p "$win32"
gcc -shared -fPIC -o "$win32/libuser32.so" stubs/win32/win32.c
cp "$win32/libuser32.so" "$win32/libadvapi32.so"
export LD_LIBRARY_PATH="$win32${LD_LIBRARY_PATH:+:$LD_LIBRARY_PATH}"
export LD_PRELOAD="$win32/libuser32.so"
dotnet test GartaTia.slnx
