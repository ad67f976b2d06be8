#!/usr/bin/env bash
# Starts the add-in the way its users do: the SSMS stand-in host (stubs/SqlStudio) loads it from
# its own folder and drives Connect through IDTExtensibility2.
set -euo pipefail
cd "$(dirname "$0")"
dotnet build DevartDbForge.sln -nologo -v q
MONO_CONFIG=$(stubs/ComActivation/setup.sh)
export MONO_CONFIG
run=(mono stubs/SqlStudio/bin/Debug/Microsoft.SqlServer.Management.SDK.SqlStudio.exe
     002_DevartDbForge/bin/Debug/Devart.DbForge.DataGeneration.SqlServer.AddIn.dll)
if [ -n "${DISPLAY:-}" ]; then "${run[@]}"; else xvfb-run -a "${run[@]}"; fi
