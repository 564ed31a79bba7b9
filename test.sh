#!/usr/bin/env bash
# Installs what a new machine lacks, builds both programs and the stand-ins, and runs the tests.
set -euo pipefail
cd "$(dirname "$0")"
need=""
command -v mono >/dev/null || need="$need mono-complete"
command -v xvfb-run >/dev/null || need="$need xvfb xauth"
command -v espeak-ng >/dev/null || need="$need espeak-ng"
if [ -n "$need" ]; then
    apt-get update -qq
    DEBIAN_FRONTEND=noninteractive apt-get install -y -qq $need >/dev/null
fi
dotnet build tests/Tests.csproj -nologo -v q
runner=$(dotnet nuget locals global-packages -l | sed 's/^[^:]*: *//')/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe
cd tests/bin/Debug/net48
export MONO_IOMAP=all
if [ -n "${DISPLAY:-}" ]; then
    mono "$runner" Tests.dll -noappdomain </dev/null
else
    xvfb-run -a mono "$runner" Tests.dll -noappdomain </dev/null
fi
