#!/bin/bash
# Starts the local stand-ins in the background (Prosody; later the dispatch-server stand-in) and waits until they answer.
#   stubs/start.sh          start
#   stubs/start.sh stop     stop what a previous start began (by the PIDs in $STUBS_RUN)
# STUBS_RUN (default /tmp/cyvatia-stubs) holds the PID files, Prosody's data and logs.
set -e
HERE=$(cd "$(dirname "$0")" && pwd)
STUBS_RUN=${STUBS_RUN:-/tmp/cyvatia-stubs}
PROSODY_CFG="$HERE/prosody/prosody.cfg.lua"
export CYVATIA_PROSODY_DATA="$STUBS_RUN/prosody"

# XMPP password = XMPPPasswordPrefix + device key (the prefix of the config transforms); one "device<ID>:<key>" a line.
XMPP_PASSWORD_PREFIX=${XMPP_PASSWORD_PREFIX:-YOUR_XMPP_PASSWORD_PREFIX}
XMPP_ACCOUNTS="device1:KEY1
device2:KEY2
device3:KEY3"

stop() {
	for pidfile in "$STUBS_RUN"/*.pid; do
		[ -f "$pidfile" ] || continue
		kill "$(cat "$pidfile")" 2>/dev/null || true
		rm -f "$pidfile"
	done
}

wait_port() { # name port
	for i in $(seq 1 100); do
		if (exec 3<>"/dev/tcp/127.0.0.1/$2") 2>/dev/null; then return 0; fi
		sleep 0.1
	done
	echo "$1 did not answer on 127.0.0.1:$2" >&2
	exit 1
}

start_prosody() {
	rm -rf "$CYVATIA_PROSODY_DATA"
	mkdir -p "$CYVATIA_PROSODY_DATA"
	echo "$XMPP_ACCOUNTS" | while IFS=: read -r user key; do
		prosodyctl --config "$PROSODY_CFG" register "$user" localhost "$XMPP_PASSWORD_PREFIX$key" >/dev/null
	done
	prosody --config "$PROSODY_CFG" -F >"$CYVATIA_PROSODY_DATA/stdout.log" 2>&1 &
	echo $! >"$STUBS_RUN/prosody.pid"
	wait_port Prosody 5222
	echo "Prosody runs on 127.0.0.1:5222 (PID $(cat "$STUBS_RUN/prosody.pid"), data $CYVATIA_PROSODY_DATA)"
}

if [ "$1" = stop ]; then stop; exit 0; fi
stop
mkdir -p "$STUBS_RUN"
start_prosody
echo "Stop with: $0 stop   (or kill the PIDs in $STUBS_RUN/*.pid)"
