#!/usr/bin/env bash
# Starts the back-office server stand-in (stubs/DraleLixServer) and then the web host
# (SyvaTra/src/SyvaTra.Web), each on 127.0.0.1, and prints the address to open. Ctrl+C stops both.
set -euo pipefail
cd "$(dirname "$0")"
SERVER_URL=${SERVER_URL:-http://127.0.0.1:5100}
WEB_URL=${WEB_URL:-http://127.0.0.1:5000}

dotnet build stubs/DraleLixServer/DraleLixServer.csproj -nologo -v q -clp:ErrorsOnly
dotnet build SyvaTra/src/SyvaTra.Web/SyvaTra.Web.csproj -nologo -v q -clp:ErrorsOnly

dotnet run --no-build --project stubs/DraleLixServer -- --urls "$SERVER_URL" &
server=$!
trap 'kill $server 2>/dev/null' EXIT
for _ in $(seq 1 60); do curl -s -o /dev/null "$SERVER_URL/Admin/FileManager/ImageTextExtraction" && break; sleep 1; done

echo "Open $WEB_URL in a browser (server stand-in on $SERVER_URL)."
cd SyvaTra/src/SyvaTra.Web
DraleLixServer__BaseUrl="$SERVER_URL" dotnet run --no-build -- --urls "$WEB_URL"
