#!/usr/bin/env bash
# Installs what is missing, starts stubs/portal, builds the client and runs its tests (under Xvfb
# where there is no display).
set -e
cd "$(dirname "$0")"
need=""
for tool in mono:mono-complete xvfb-run:xvfb xauth:xauth openssl:openssl curl:curl; do
  command -v "${tool%%:*}" >/dev/null || need="$need ${tool#*:}"
done
if [ -n "$need" ]; then
  apt-get update -q && DEBIAN_FRONTEND=noninteractive apt-get install -yq $need
fi
stubs/portal/start.sh
dotnet build tests -nologo -v q
export MONO_IOMAP=all
runner="${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net472/xunit.console.exe"
display=()
[ -n "$DISPLAY" ] || display=(xvfb-run -a -s "-screen 0 1400x1000x24")
cd tests/bin/Debug/net48
"${display[@]}" mono "$runner" ELLANO.JST.Client.Tests.dll -parallel none -noappdomain
