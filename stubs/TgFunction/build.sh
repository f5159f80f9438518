#!/usr/bin/env bash
# Builds the TgFunction.dll stand-in for Windows x64 into the folder given (default: here).
set -euo pipefail
out=$(realpath "${1:-$(dirname "$0")}")
cd "$(dirname "$0")"
x86_64-w64-mingw32-gcc -shared -O2 -Wall -o "$out/TgFunction.dll" TgFunction.c -ladvapi32 -luser32
