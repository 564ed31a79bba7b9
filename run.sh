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
    EvbeNix) cd "$top/002_EvbeNix/bin/Debug/net48" ;;
    *) echo "usage: ./run.sh MiteRen|EvbeNix [arguments]" >&2; exit 2 ;;
esac
export MONO_IOMAP=all
if [ -n "${DISPLAY:-}" ]; then
    exec mono "$program.exe" "$@"
else
    exec xvfb-run -a -s "-screen 0 1600x1200x24" mono "$program.exe" "$@"
fi
