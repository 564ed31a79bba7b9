#!/usr/bin/env bash
# Starts a built program from its build folder, under xvfb-run when there is no display:
#   ./run.sh MiteRen [address [title]]
#   ./run.sh EvbeNix [address]
set -euo pipefail
top=$(cd "$(dirname "$0")" && pwd)
program=$1
shift
case "$program" in
    MiteRen) cd "$top/001_MiteRen/bin/Debug/net48" ;;
    EvbeNix)
        cd "$top/002_EvbeNix/bin/Debug/net48"
        # The stand-ins: adb first on PATH; the update server and the login service are
        # stubs/server/server.py on 127.0.0.1:8871, reached through http_proxy and login_url.
        export PATH="$top/stubs:$PATH" http_proxy=http://127.0.0.1:8871 no_proxy=127.0.0.1,localhost
        sed -i 's#"login_url":"[^"]*"#"login_url":"http://127.0.0.1:8871"#' evbenix.json ;;
    *) echo "usage: ./run.sh MiteRen|EvbeNix [arguments]" >&2; exit 2 ;;
esac
export MONO_IOMAP=all
if [ -n "${DISPLAY:-}" ]; then
    exec mono "$program.exe" "$@"
else
    exec xvfb-run -a -s "-screen 0 1600x1200x24" mono "$program.exe" "$@"
fi
