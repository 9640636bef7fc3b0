#!/bin/bash
# Starts the services the site and the tests use, on 127.0.0.1: PostgreSQL (user postgres,
# password postgres), azurite (blob on 10000), the aiosmtpd mail server (SMTP on 8025, messages
# kept in .run/mail/new) and the stand-ins of stubs/ (identity provider on 8091, directory on 8092).
set -e
root="$(cd "$(dirname "$0")/.." && pwd)"
run="$root/.run"
mkdir -p "$run"
cluster=$(pg_lsclusters -h | awk '{print $1" "$2}' | head -1)
pg_ctlcluster $cluster start 2>/dev/null || true
for i in $(seq 1 30); do pg_isready -h 127.0.0.1 -q && break; sleep 1; done
su postgres -c "psql -q -c \"ALTER USER postgres PASSWORD 'postgres'\"" >/dev/null
if ! curl -s -o /dev/null http://127.0.0.1:10000/ 2>/dev/null; then
    mkdir -p "$run/azurite"
    setsid nohup "$root/.tools/node_modules/.bin/azurite-blob" --blobHost 127.0.0.1 --location "$run/azurite" --skipApiVersionCheck --loose >"$run/azurite.log" 2>&1 &
fi
if ! (exec 3<>/dev/tcp/127.0.0.1/8025) 2>/dev/null; then
    setsid nohup /usr/bin/python3 -m aiosmtpd -n -l 127.0.0.1:8025 -c aiosmtpd.handlers.Mailbox "$run/mail" >"$run/smtp.log" 2>&1 &
fi
if [ -f "$root/stubs/StandIns/bin/StandIns.exe" ] && ! curl -s -o /dev/null http://127.0.0.1:8091/ 2>/dev/null; then
    setsid nohup mono "$root/stubs/StandIns/bin/StandIns.exe" >"$run/standins.log" 2>&1 &
fi
for i in $(seq 1 30); do curl -s -o /dev/null http://127.0.0.1:10000/ && break; sleep 1; done
