#!/bin/bash
# Installs what the project needs, builds it, starts the site with its services on a fresh
# configuration, and runs the tests.
set -e
root="$(cd "$(dirname "$0")/.." && pwd)"
rm -rf "$root/src/App_Data/Configuration"
"$root/scripts/start.sh"
cd "$root"
TM_SITE_URL="http://127.0.0.1:${PORT:-8080}" dotnet test tests/TenantManagement.Tests.csproj -nologo -v q
