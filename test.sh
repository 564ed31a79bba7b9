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
# The stand-ins that the tests reach: adb first on PATH, and the outside servers' stand-in as
# the update server (through http_proxy) and the login service (login_url).
export PATH="$PWD/stubs:$PATH" http_proxy=http://127.0.0.1:8871 no_proxy=127.0.0.1,localhost ADB_STATE=$(mktemp -d)
python3 stubs/server/server.py &
trap 'kill $!' EXIT
sed -i 's#"login_url":"[^"]*"#"login_url":"http://127.0.0.1:8871"#' tests/bin/Debug/net48/evbenix.json
runner=$(dotnet nuget locals global-packages -l | sed 's/^[^:]*: *//')/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe
cd tests/bin/Debug/net48
export MONO_IOMAP=all
if [ -n "${DISPLAY:-}" ]; then x=""; else x="xvfb-run -a"; fi
$x mono "$runner" Tests.dll -noappdomain </dev/null | tee test-output.txt
awk -F'[:,] *' '/Total:/ { print $2 - $4 - $6 - $8 " passed, " $4 + $6 " failed, " $8 " skipped" }' test-output.txt
