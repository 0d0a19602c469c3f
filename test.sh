#!/usr/bin/env bash
# The one test command: installs what a clean machine lacks, builds, and runs every test.
set -euo pipefail
cd "$(dirname "$0")"

# The net48 proxy library and its tests run under Mono.
if ! command -v mono >/dev/null; then
    apt-get update
    apt-get install -y mono-devel
fi

# The Windows stand-in (stubs/win32): Mono loads it for wtsapi32.dll, advapi32.dll, kernel32.dll
# and winhttp.dll from LD_LIBRARY_PATH.
mkdir -p stubs/win32/lib
gcc -shared -fPIC -O2 -Wall -o stubs/win32/lib/libwin32.so stubs/win32/win32.c
for name in wtsapi32 advapi32 kernel32 winhttp; do
    ln -sf libwin32.so "stubs/win32/lib/lib$name.so"
done
export LD_LIBRARY_PATH="$PWD/stubs/win32/lib${LD_LIBRARY_PATH:+:$LD_LIBRARY_PATH}"

# Tests write their proxy settings into a registry of their own, not the machine's, which the
# session user (nobody) may read when a test runs as that user.
export MONO_REGISTRY_PATH="$(mktemp -d)"
chmod 755 "$MONO_REGISTRY_PATH"
trap 'rm -rf "$MONO_REGISTRY_PATH"' EXIT

dotnet build Program.sln
dotnet test Program.sln --no-build
