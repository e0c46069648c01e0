#!/usr/bin/env bash
# Builds the wizard and starts it under Mono, in a virtual display when there is none, with the
# stand-ins and services of services.sh.
set -euo pipefail
cd "$(dirname "$0")"
dotnet build Cyrarel/Cyrarel.csproj -v q -nologo
. ./services.sh
cd Cyrarel/bin/Debug/net48
# The program runs iperf3.exe from the folder it is started in.
ln -sf "$(command -v iperf3)" iperf3.exe
xvfb=(); [ -n "${DISPLAY:-}" ] || xvfb=(xvfb-run -a)
exec "${xvfb[@]}" mono Cyrarel.exe
