#!/usr/bin/env bash
# Starts the web service stand-in on a loopback port, then the device running the app through it
# (the app's web service host is reached through http_proxy). Type the device's commands on stdin.
# Usage: bash start.sh [--data DIR] [--port PORT] [--delay MS] [--network off]
cd "$(dirname "$0")" || exit 2
port=5099; data=device-data; delay=0; network=on
while [ $# -gt 0 ]; do
	case $1 in
		--port) port=$2 ;; --data) data=$2 ;; --delay) delay=$2 ;; --network) network=$2 ;;
		*) echo "unknown option $1" >&2; exit 2 ;;
	esac
	shift 2
done
dotnet build AroundMe.sln -nologo -v q >&2 || exit 1
dotnet stubs/WebServices/bin/Debug/net10.0/WebServices.dll --urls "http://127.0.0.1:$port" --delay "$delay" >/dev/null &
ws=$!
trap 'kill $ws' EXIT
until curl -s -o /dev/null "http://127.0.0.1:$port/"; do sleep 0.2; done
http_proxy="http://127.0.0.1:$port" no_proxy= dotnet stubs/Device/bin/Debug/net10.0/Device.dll --data "$data" --network "$network"
