#!/usr/bin/env bash
# Starts StockRF on this machine: builds, starts the X3 stand-in server on a free loopback port, writes the
# app's access configuration (the XML file the app reads from the device's Download folder) to point at it,
# then runs the device program, which reads one command a line (see README).
# STOCKRF_DEVICE_DIR keeps a device folder (preferences, logs) between runs; by default each run gets a new one.
set -euo pipefail
cd "$(dirname "$0")"
dotnet build StockRF.sln -nologo -v q >&2
export STOCKRF_DEVICE_DIR="${STOCKRF_DEVICE_DIR:-$(mktemp -d)}"
PORT=$(python3 -c 'import socket; s = socket.socket(); s.bind(("127.0.0.1", 0)); print(s.getsockname()[1])')
mkdir -p "$STOCKRF_DEVICE_DIR/versions" "$STOCKRF_DEVICE_DIR/home"
mono stubs/X3Server/bin/Debug/net48/X3Server.exe "$PORT" stubs/X3Server/bin/Debug/net48/data.json "$STOCKRF_DEVICE_DIR/versions" \
  > "$STOCKRF_DEVICE_DIR/x3server.log" 2>&1 &
SERVER=$!
trap 'kill $SERVER 2>/dev/null' EXIT
mkdir -p "$STOCKRF_DEVICE_DIR/sdcard/Download"
cat > "$STOCKRF_DEVICE_DIR/sdcard/Download/StockRFConfig.xml" <<XML
<config>
  <access url="http://127.0.0.1:$PORT" alias="X3"/>
  <language lan="fr-FR"/>
  <language lan="en-US"/>
  <language lan="es-ES"/>
  <language lan="pt-PT"/>
</config>
XML
echo "device folder: $STOCKRF_DEVICE_DIR, X3 stand-in on port $PORT" >&2
# The app's documents folder (its logs, downloaded updates) is the device's home folder.
HOME="$STOCKRF_DEVICE_DIR/home" mono stubs/Android/Device.Console/bin/Debug/net48/StockRF.Device.Console.exe --data "$STOCKRF_DEVICE_DIR" \
  2>>"$STOCKRF_DEVICE_DIR/device.log"
