#!/usr/bin/env bash
# Starts the stand-in portal on 127.0.0.1:443: makes its certificate for the portal's host names,
# trusts it for Mono, and points those host names at this machine. Needs root, openssl and mono.
set -e
cd "$(dirname "$0")"
hosts="www.portal-one.example update.portal-one.example update.portal-two.example update.portal-three.example"
if [ ! -f portal.crt ]; then
  openssl req -x509 -newkey rsa:2048 -nodes -days 3650 -subj "/CN=portal-one.example/O=stubs-portal-$(date +%s%N)" -keyout portal.key -out portal.crt \
    -addext "subjectAltName=$(printf 'DNS:%s,' $hosts | sed 's/,$//')" 2>/dev/null
fi
cert-sync --quiet --user portal.crt
grep -q portal-one.example /etc/hosts || echo "127.0.0.1 $hosts" >> /etc/hosts
pkill -f "python3 .*portal/server.py" || true
nohup python3 "$PWD/server.py" > portal.log 2>&1 &
for i in $(seq 50); do curl -sk --resolve www.portal-one.example:443:127.0.0.1 https://www.portal-one.example/hhb/ >/dev/null && exit 0; sleep 0.2; done
echo "stubs/portal did not start:"; cat portal.log; exit 1
