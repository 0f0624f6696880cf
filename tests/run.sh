#!/usr/bin/env bash
# Builds the whole solution (the WPF program included) and runs the tests against a MariaDB
# server of its own: a fresh data folder, 127.0.0.1, port LORLEZA_DB_PORT (3306 by default).
set -euo pipefail
cd "$(dirname "$0")/.."
PORT="${LORLEZA_DB_PORT:-3306}"

if ! command -v mariadbd >/dev/null; then
  apt-get update -qq
  DEBIAN_FRONTEND=noninteractive apt-get install -y -qq mariadb-server >/dev/null
  service mariadb stop >/dev/null 2>&1 || true  # the package's own server would hold the port
fi

DATA="$(mktemp -d)"
mariadb-install-db --user=root --datadir="$DATA" --auth-root-authentication-method=socket >/dev/null
mariadbd --user=root --datadir="$DATA" --socket="$DATA/sock" --pid-file="$DATA/pid" --port="$PORT" \
  --bind-address=127.0.0.1 --log-error="$DATA/error.log" &
trap 'mariadb-admin --socket="$DATA/sock" -uroot shutdown 2>/dev/null || kill %1; rm -rf "$DATA"' EXIT
for _ in $(seq 60); do
  mariadb-admin --socket="$DATA/sock" -uroot ping >/dev/null 2>&1 && break
  sleep 1
done
mariadb --socket="$DATA/sock" -uroot < database/lorleza.sql

export LANG=es_MX.UTF-8 DOTNET_CLI_UI_LANGUAGE=en
dotnet build Lorleza.sln
printf 'localhost\n%s\nlorleza\nlorleza\nlorleza\n' "$PORT" > tests/bin/Debug/net10.0/conexion.txt
dotnet test tests/Lorleza.Tests.csproj --no-build
