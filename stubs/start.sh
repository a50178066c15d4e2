#!/bin/bash
# Starts the stand-ins that the programs and the tests use (see README, "Stand-ins"):
#  - the stand-in USB key (stubs/key/make-key.sh), made fresh;
#  - StandInServer: the vendor's web servers, on 127.0.0.1 at the port of its appsettings.json;
#  - the download centre's placeholder setup programs it serves (DLCenterSetup).
# Then: . stubs/env.sh  (the environment that points the programs at the stand-in key)
# Safe to run again: what already runs is left as it is.
set -e
cd "$(dirname "$0")"
bash key/make-key.sh
# The download centre's placeholder setup programs (DLCenterSetup/Setup.cs), served from the server's data folder.
mcs -nologo -target:winexe -r:System.Windows.Forms.dll -out:StandInServer/data/utcres/UTC_PDF.exe DLCenterSetup/Setup.cs
mcs -nologo -target:winexe -r:System.Windows.Forms.dll -define:OFFICE -out:StandInServer/data/utcres/UTC_OFFICE.exe DLCenterSetup/Setup.cs
url=$(sed -n 's/.*"Urls": *"\([^"]*\)".*/\1/p' StandInServer/appsettings.json)
if ! curl -s -o /dev/null "$url/"; then
  dotnet build StandInServer/StandInServer.csproj -v q -nologo
  nohup dotnet StandInServer/bin/Debug/net10.0/StandInServer.dll > /tmp/StandInServer.log 2>&1 &
  for i in $(seq 1 60); do curl -s -o /dev/null "$url/" && break; sleep 0.5; done
fi
curl -s -o /dev/null "$url/" && echo "StandInServer: $url"
