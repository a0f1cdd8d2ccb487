#!/usr/bin/env bash
# Builds RaltaTia and runs it on this machine against the stand-ins in stubs/.
set -euo pipefail
cd "$(dirname "$0")"
out=src/bin/Debug/net48
dotnet build src -nologo -v q
cp stubs/launcher.config.json "$out/"
python3 -m http.server --bind 127.0.0.1 8731 --directory stubs/update-server &
server=$!
trap 'kill $server' EXIT
export PATH="$PWD/stubs/bin:$PATH"
if [ -n "${DISPLAY:-}" ]; then mono "$out/RaltaTia.exe"; else xvfb-run -a -s "-screen 0 1400x900x24" mono "$out/RaltaTia.exe"; fi
