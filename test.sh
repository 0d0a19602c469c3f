#!/usr/bin/env bash
# The one test command: installs what a clean machine lacks, builds, and runs every test.
set -euo pipefail
cd "$(dirname "$0")"

# The net48 proxy library and its tests run under Mono.
if ! command -v mono >/dev/null; then
    apt-get update
    apt-get install -y mono-devel
fi

# Tests write their proxy settings into a registry of their own, not the machine's.
export MONO_REGISTRY_PATH="$(mktemp -d)"
trap 'rm -rf "$MONO_REGISTRY_PATH"' EXIT

dotnet build Program.sln
dotnet test Program.sln --no-build
