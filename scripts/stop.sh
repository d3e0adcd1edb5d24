#!/bin/bash
# Stops what scripts/start.sh started: nginx, fastcgi-mono-server4 and the mail server.
# MariaDB (started by scripts/db-setup.sh) is left running.
cd "$(dirname "$0")/.."
lcRun="$(pwd)/.run"
for lcName in nginx fastcgi smtp; do
    if [ -f "$lcRun/$lcName.pid" ]; then
        lnPid="$(cat "$lcRun/$lcName.pid")"
        if kill "$lnPid" 2>/dev/null; then
            for lnI in $(seq 1 20); do kill -0 "$lnPid" 2>/dev/null || break; sleep 0.5; done
            echo "stopped $lcName ($lnPid)"
        fi
        rm -f "$lcRun/$lcName.pid"
    fi
done
echo "MariaDB is left running."
