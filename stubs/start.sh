#!/usr/bin/env bash
# Starts the program as this machine has it: the plug-in (Selmenex) in the host stand-in
# (stubs/SmartClientHost), with the server stand-in (stubs/InteropServer) on its loopback ports
# beside it. The VPN CLI and SIP controller stand-ins are started by the plug-in as it needs them.
# Without a display, run it inside xvfb-run -a.
set -euo pipefail
cd "$(dirname "$0")/.."
dotnet build Selmenex.sln -c Release -nologo -v q
# The server runs until its input, this script's descriptor 3, closes as the script ends.
exec 3> >(cd stubs/InteropServer/bin/Release/net48 && exec mono InteropServer.exe)
cd stubs/SmartClientHost/bin/Release/net48
mono SmartClientHost.exe 3>&-
