#!/usr/bin/env bash
# Builds the wizard and starts it under Mono, in a virtual display when there is none.
set -euo pipefail
cd "$(dirname "$0")"
dotnet build 002_Cyrarel/Cyrarel.csproj -v q -nologo
cd 002_Cyrarel/bin/Debug/net48
xvfb=(); [ -n "${DISPLAY:-}" ] || xvfb=(xvfb-run -a)
exec "${xvfb[@]}" mono Cyrarel.exe
