#!/usr/bin/env bash
# Builds, packs into out/, starts the server stand-in on a free loopback port and runs the game in the Player with
# stdin passed through (commands: screen, tap <path>, wait <s>, pause, resume, quit). The data root out/player is the
# same each time (the released bundles, PlayerPrefs and device id stay); --fresh removes them for a first start.
#   ./start.sh [--fresh] [--serve X.Y.Z] [--no-server]
#   --serve X.Y.Z  the server offers that version (a raised minor = hot update, a raised major = reinstall prompt)
#   --no-server    nothing answers (the version check fails)
# ARTIFACTS=<dir> builds with --artifacts-path <dir> instead of in-tree.
set -euo pipefail
cd "$(dirname "$0")"
fresh=0 serve="" server=1
while [ $# -gt 0 ]; do
    case "$1" in
        --fresh) fresh=1 ;;
        --serve) serve="$2"; shift ;;
        --no-server) server=0 ;;
        *) echo "usage: ./start.sh [--fresh] [--serve X.Y.Z] [--no-server]" >&2; exit 2 ;;
    esac
    shift
done
if [ -n "${ARTIFACTS:-}" ]; then
    build=(--artifacts-path "$ARTIFACTS"); dll() { echo "$ARTIFACTS/bin/$1/debug/$1.dll"; }
else
    build=(); dll() { echo "stubs/$1/bin/Debug/net10.0/$1.dll"; }
fi
dotnet build MusicQuiz.slnx "${build[@]}" -nologo -v q "-clp:ErrorsOnly;NoSummary" >&2
dotnet build stubs/Server/Server.csproj "${build[@]}" -nologo -v q "-clp:ErrorsOnly;NoSummary" >&2
dotnet "$(dll Player)" pack out
if [ -n "$serve" ]; then dotnet "$(dll Player)" pack out --server-only --version "$serve"; fi
if [ $fresh = 1 ]; then rm -rf out/player/persistent out/player/device_id.txt; fi
url=http://127.0.0.1:9
if [ $server = 1 ]; then
    log=$(mktemp)
    dotnet "$(dll Server)" --root out/server --port 0 >"$log" 2>&1 &
    pid=$!
    trap 'kill $pid 2>/dev/null; rm -f "$log"' EXIT
    for _ in $(seq 100); do grep -q "^listening on " "$log" && break; sleep 0.1; done
    url=$(sed -n 's/^listening on //p' "$log")
    [ -n "$url" ] || { cat "$log" >&2; exit 1; }
    echo "server stand-in on $url" >&2
fi
UNITY_NET_REDIRECT=$url dotnet "$(dll Player)" run --data out/player
