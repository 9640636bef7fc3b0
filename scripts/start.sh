#!/bin/bash
# Builds and starts the site on http://127.0.0.1:${PORT:-8080} (nginx in front of the Mono FastCGI server),
# with PostgreSQL, azurite and the stand-ins of stubs/.
set -e
port="${PORT:-8080}"
fcgi="${FCGI_PORT:-9000}"
root="$(cd "$(dirname "$0")/.." && pwd)"
run="$root/.run"
"$root/scripts/install.sh"
dotnet build "$root/TenantManagement.slnx" -nologo -v q
"$root/scripts/services.sh"
# The code touches ~/../Web.Config (above the site folder) after a licence key or the first OpenID settings
# are saved, and fails when it is missing.
[ -f "$root/Web.Config" ] || echo '<configuration />' > "$root/Web.Config"
mkdir -p "$run/nginx"
sed -e "s#@RUN@#$run#g; s#@SITE@#$root/src#g; s#@PORT@#$port#g; s#@FCGI@#$fcgi#g" "$root/scripts/nginx.conf" > "$run/nginx.conf"
pkill -f "fastcgi-mono-server4.*socket=tcp:127.0.0.1:$fcgi" 2>/dev/null || true
nginx -c "$run/nginx.conf" -s stop 2>/dev/null || true
nohup fastcgi-mono-server4 /applications=/:"$root/src" /socket=tcp:127.0.0.1:$fcgi >"$run/fastcgi.log" 2>&1 &
nohup nginx -c "$run/nginx.conf" >"$run/nginx.log" 2>&1 &
for i in $(seq 1 60); do curl -s -o /dev/null http://127.0.0.1:$port/ && break; sleep 1; done
echo "Open http://127.0.0.1:$port/"
