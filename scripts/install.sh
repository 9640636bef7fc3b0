#!/bin/bash
# Installs what the project needs on a Debian machine (run as root): Mono, the FastCGI server,
# nginx, PostgreSQL, the aiosmtpd mail server and the Azure Storage emulator.
set -e
need=""
for p in mono-complete mono-fastcgi-server4 nginx-light postgresql python3-aiosmtpd; do
    dpkg -s "$p" >/dev/null 2>&1 || need="$need $p"
done
if [ -n "$need" ]; then
    apt-get update -qq
    DEBIAN_FRONTEND=noninteractive apt-get install -y -qq $need >/dev/null
fi
if [ ! -x "$(dirname "$0")/../.tools/node_modules/.bin/azurite" ]; then
    mkdir -p "$(dirname "$0")/../.tools"
    (cd "$(dirname "$0")/../.tools" && npm install --silent --no-audit --no-fund azurite@3.31.0 >/dev/null)
fi
