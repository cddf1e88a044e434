#!/usr/bin/env bash
# Starts the client as a user does, on $DISPLAY; `./start.sh debug` turns CEF's verbose log on.
set -e
cd "$(dirname "$0")"
dotnet build src -nologo -v q
cd src/bin/Debug/net48
MONO_IOMAP=all exec mono ELLANO.JST.Client.exe "$@"
