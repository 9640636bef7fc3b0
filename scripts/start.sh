#!/bin/bash
# Builds and starts the site on http://127.0.0.1:${PORT:-8080} (nginx in front of the Mono FastCGI server),
# with PostgreSQL, azurite and the stand-ins of stubs/.
set -e
port="${PORT:-8080}"
root="$(cd "$(dirname "$0")/.." && pwd)"
run="$root/.run"
"$root/scripts/install.sh"
dotnet build "$root/TenantManagement.slnx" -nologo -v q
"$root/scripts/services.sh"
mkdir -p "$run/nginx"
sed -e "s#@RUN@#$run#g; s#@SITE@#$root/src#g; s#@PORT@#$port#g" "$root/scripts/nginx.conf" > "$run/nginx.conf"
pkill -f "fastcgi-mono-server4.*socket=unix:$run/fastcgi.sock" 2>/dev/null || true
while pgrep -f "fastcgi-mono-server4.*socket=unix:$run/fastcgi.sock" >/dev/null; do sleep 1; done
rm -f "$run/fastcgi.sock"
nginx -c "$run/nginx.conf" -s stop 2>/dev/null || true
setsid nohup fastcgi-mono-server4 /applications=/:"$root/src" /socket=unix:"$run/fastcgi.sock" >"$run/fastcgi.log" 2>&1 &
setsid nohup nginx -c "$run/nginx.conf" >"$run/nginx.log" 2>&1 &
for i in $(seq 1 90); do
    code=$(curl -s -o /dev/null -w "%{http_code}" http://127.0.0.1:$port/ || true)
    [ "$code" != "000" ] && [ "$code" != "502" ] && break
    sleep 1
done
echo "Open http://127.0.0.1:$port/"
