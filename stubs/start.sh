#!/bin/bash
# Starts the stand-ins that the programs and the tests use (see README, "Stand-ins"):
#  - StandInServer: the vendor's web servers, on 127.0.0.1 at the port of its appsettings.json.
# Safe to run again: what already runs is left as it is.
set -e
cd "$(dirname "$0")"
url=$(sed -n 's/.*"Urls": *"\([^"]*\)".*/\1/p' StandInServer/appsettings.json)
if ! curl -s -o /dev/null "$url/"; then
  dotnet build StandInServer/StandInServer.csproj -v q -nologo
  nohup dotnet StandInServer/bin/Debug/net10.0/StandInServer.dll > /tmp/StandInServer.log 2>&1 &
  for i in $(seq 1 60); do curl -s -o /dev/null "$url/" && break; sleep 0.5; done
fi
curl -s -o /dev/null "$url/" && echo "StandInServer: $url"
