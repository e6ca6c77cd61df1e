#!/bin/bash
# Starts the local stand-ins in the background (Prosody and the dispatch-server stand-in) and waits until they answer.
#   stubs/start.sh          start
#   stubs/start.sh stop     stop what a previous start began (by the PIDs in $STUBS_RUN)
# STUBS_RUN (default /tmp/cyvatia-stubs) holds the PID files, Prosody's data and logs.
set -e
HERE=$(cd "$(dirname "$0")" && pwd)
STUBS_RUN=${STUBS_RUN:-/tmp/cyvatia-stubs}
PROSODY_CFG="$HERE/prosody/prosody.cfg.lua"
export CYVATIA_PROSODY_DATA="$STUBS_RUN/prosody"

# XMPP password = XMPPPasswordPrefix + device key (the prefix of the config transforms): one account for every seeded
# device, and the dispatch stand-in's own account.
XMPP_PASSWORD_PREFIX=${XMPP_PASSWORD_PREFIX:-YOUR_XMPP_PASSWORD_PREFIX}
DISPATCH_PORT=${DISPATCH_PORT:-8765}
DISPATCHER_PASSWORD=dispatch-stand-in
XMPP_ACCOUNTS="$(python3 -c 'import json,sys; print("\n".join("device%d:%s" % (d["Id"], d["Key"]) for d in json.load(open(sys.argv[1]))["Devices"]))' "$HERE/DispatchServer/seed.json")"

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
	prosodyctl --config "$PROSODY_CFG" register dispatcher localhost "$DISPATCHER_PASSWORD" >/dev/null
	prosody --config "$PROSODY_CFG" -F >"$CYVATIA_PROSODY_DATA/stdout.log" 2>&1 &
	echo $! >"$STUBS_RUN/prosody.pid"
	wait_port Prosody 5222
	echo "Prosody runs on 127.0.0.1:5222 (PID $(cat "$STUBS_RUN/prosody.pid"), data $CYVATIA_PROSODY_DATA)"
}

start_dispatch() {
	dotnet build "$HERE/DispatchServer/DispatchServer.csproj" -v q -nologo >"$STUBS_RUN/dispatch-build.log"
	mono "$HERE/DispatchServer/bin/Debug/net48/DispatchServer.exe" "$HERE/DispatchServer/seed.json" "$DISPATCH_PORT" localhost "$DISPATCHER_PASSWORD" >"$STUBS_RUN/dispatch.log" 2>&1 &
	echo $! >"$STUBS_RUN/dispatch.pid"
	wait_port "Dispatch stand-in" "$DISPATCH_PORT"
	echo "Dispatch stand-in (API, Bing Maps, Mixpanel) runs on 127.0.0.1:$DISPATCH_PORT (PID $(cat "$STUBS_RUN/dispatch.pid"), log $STUBS_RUN/dispatch.log)"
}

if [ "$1" = stop ]; then stop; exit 0; fi
stop
mkdir -p "$STUBS_RUN"
start_prosody
start_dispatch
echo "Stop with: $0 stop   (or kill the PIDs in $STUBS_RUN/*.pid)"
