#!/usr/bin/env bash
# Builds the solution and runs every test under Mono and Xvfb.
# Ends with one line "N passed, N failed"; exits non-zero on any failure.
set -uo pipefail
cd "$(dirname "$0")"
dotnet build DevartDbForge.sln -nologo -v q || exit 1
export MONO_CONFIG
MONO_CONFIG=$(stubs/ComActivation/setup.sh) || exit 1
runner="${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe"
log=$(mktemp)
xvfb-run -a mono "$runner" tests/bin/Debug/Tests.dll -noshadow 2>&1 | tee "$log"
summary=$(grep -o 'Total: [0-9]*, Errors: [0-9]*, Failed: [0-9]*, Skipped: [0-9]*' "$log" | tail -n 1)
rm -f "$log"
[ -n "$summary" ] || { echo "0 passed, 1 failed"; exit 1; }
read -r total errors failed skipped <<<"$(echo "$summary" | tr -cd '0-9 ' | tr -s ' ')"
failed=$((failed + errors))
echo "$((total - failed - skipped)) passed, $failed failed"
[ "$failed" -eq 0 ]
