#!/usr/bin/env bash
# Builds every project and runs the tests under Mono, in a virtual display when there is none,
# with the stand-ins and services of services.sh.
set -uo pipefail
cd "$(dirname "$0")"
dotnet build Cyrarel.slnx -v q -nologo || exit 1
runner="${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe"
. ./services.sh
xvfb=(); [ -n "${DISPLAY:-}" ] || xvfb=(xvfb-run -a)
# The full test runs iperf3.exe from the folder it is started in.
cd tests/bin/Debug/net48
ln -sf "$(command -v iperf3)" iperf3.exe
"${xvfb[@]}" mono "$runner" Cyrarel.Tests.dll -noshadow | tee /tmp/cyrarel-tests.log
rc=${PIPESTATUS[0]}
# The runner's summary, as one plain closing line.
sed -n 's/.*Total: \([0-9]*\), Errors: \([0-9]*\), Failed: \([0-9]*\), Skipped: \([0-9]*\).*/\1 \2 \3 \4/p' /tmp/cyrarel-tests.log |
  awk '{ print "tests: " $1 - $2 - $3 - $4 " passed, " $2 + $3 " failed, " $4 " skipped" }'
exit $rc
