#!/usr/bin/env bash
# Starts the application (001_App) as its users do: its executable under Mono, on the shell stand-in.
# On this machine the start ends in the trial check (see README).
set -euo pipefail
cd "$(dirname "$0")"
dotnet build 001_App/App.csproj -nologo -v q
run=(mono 001_App/bin/Debug/App.exe)
if [ -n "${DISPLAY:-}" ]; then "${run[@]}"; else xvfb-run -a "${run[@]}"; fi
