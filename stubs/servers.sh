#!/bin/bash
# Starts or stops the stand-in servers of this folder on this machine: the mail host (Dovecot and
# the aiosmtpd SMTP server, mailhost.sh) and the presence service replacement (presence.py, port
# 8089, tokens kept in /tmp/zalrador-presence/tokens). "run" starts them and then the program with
# its presence settings pointed at the replacement. None of this is the product.
set -euo pipefail
HERE=$(cd "$(dirname "$0")" && pwd)
STATE=/tmp/zalrador-presence
case "${1:-}" in
start)
    bash "$HERE/mailhost.sh" start
    [ -f $STATE.pid ] && kill "$(cat $STATE.pid)" 2>/dev/null || true
    mkdir -p $STATE
    /usr/bin/python3 "$HERE/presence.py" --port 8089 --poll-wait 5 --version "${PRESENCE_VERSION:-1.0.0}" --state $STATE > $STATE.log 2>&1 &
    echo $! > $STATE.pid
    for _ in $(seq 50); do grep -q ready $STATE.log && exit 0; sleep 0.1; done
    echo "presence replacement did not start, see $STATE.log" >&2; exit 1 ;;
stop)
    [ -f $STATE.pid ] && kill "$(cat $STATE.pid)" 2>/dev/null || true
    rm -f $STATE.pid
    bash "$HERE/mailhost.sh" stop ;;
run)
    "$0" start
    out=/tmp/zalrador-run
    dotnet build "$HERE/../src" -o $out
    sed -i 's#https://svr.synoren.com#http://127.0.0.1:8089#; s#http://version.example/yesversion.dat#http://127.0.0.1:8089/yesversion.dat#' $out/zalrador.exe.config
    MONO_IOMAP=all mono $out/zalrador.exe ;;
*)
    echo "usage: servers.sh start|stop|run" >&2; exit 2 ;;
esac
