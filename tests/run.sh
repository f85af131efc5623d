#!/bin/sh
# Builds everything and runs the tests under Mono (MariaDB's test database made first, a display
# from xvfb-run where there is none).
set -e
cd "$(dirname "$0")/.."
002_LabsakPdfClient/sql/setup-db.sh labsak_test
dotnet build Build.sln -nologo -v q
if [ -z "$DISPLAY" ]; then XVFB="xvfb-run -a"; fi
MONO_IOMAP=all $XVFB mono "${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net472/xunit.console.exe" \
    tests/LabsakPdfClient.Tests/bin/Debug/net48/LabsakPdfClient.Tests.dll -noshadow
