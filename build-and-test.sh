#!/usr/bin/env bash
# Builds every project of ARPG.sln into bin/ and runs the tests under Mono.
set -euo pipefail
cd "$(dirname "$0")"
dotnet build ARPG.sln -c Release -nologo -v q
runner=$(ls "${NUGET_PACKAGES:-$HOME/.nuget/packages}"/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe)
set +e
MONO_IOMAP=all xvfb-run -a -s "-screen 0 1280x720x24" mono "$runner" bin/Tests.dll -noshadow -parallel none | tee obj/tests.out
rc=${PIPESTATUS[0]}
set -e
awk -F'[:,]' '/ Total:/ { t=$2+0; e=$4+0; f=$6+0 } END { print t-f-e " passed, " f+e " failed" }' obj/tests.out
exit $rc
