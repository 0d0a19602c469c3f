#!/usr/bin/env bash
# The one test command: installs what a clean machine lacks, builds, and runs every test.
set -euo pipefail
cd "$(dirname "$0")"

dotnet build Program.sln
dotnet test Program.sln --no-build
