#!/bin/sh
# Starts LabsakPdfClient on this machine: MariaDB with the schema, the PDF service stand-in,
# the registry settings that ProgramSettings reads, then the program under Mono.
# LABSAK_HOME (default ~/labsak) holds the document folder; LABSAK_USER (default 1) is LastLogin.
set -e
ROOT=$(cd "$(dirname "$0")/.." && pwd)
cd "$ROOT"
HOME_DIR=${LABSAK_HOME:-$HOME/labsak}
mkdir -p "$HOME_DIR/Document" "$HOME_DIR/pickup"
002_LabsakPdfClient/sql/setup-db.sh labsak
dotnet build Build.sln -v q -nologo
REG='Software\Fenlatia Data AS\LabOra'
csharp -e "
var s = @\"HKEY_CURRENT_USER\\$REG Saksbehandler\\Settings\";
Microsoft.Win32.Registry.SetValue(@\"HKEY_CURRENT_USER\\$REG Saksbehandler\\Paths\", \"ServerPath\", \"$HOME_DIR/\");
Microsoft.Win32.Registry.SetValue(s, \"Provider\", \"SQLOLEDB.1\");
Microsoft.Win32.Registry.SetValue(s, \"DataSource\", \"127.0.0.1\");
Microsoft.Win32.Registry.SetValue(s, \"Catalog\", \"labsak\");
Microsoft.Win32.Registry.SetValue(s, \"StoreDocumentsInDatabase\", \"NO\");
Microsoft.Win32.Registry.SetValue(@\"HKEY_CURRENT_USER\\$REG Login Manager\\Settings\", \"LastLogin\", \"${LABSAK_USER:-1}\");"
export MONO_IOMAP=all
cd "$HOME_DIR"
mono "$ROOT/stubs/PdfService/bin/Debug/net48/PdfService.exe" &
SERVICE=$!
trap 'kill $SERVICE' EXIT
if [ -z "$DISPLAY" ]; then XVFB=xvfb-run; fi
$XVFB mono "$ROOT/002_LabsakPdfClient/bin/Debug/net48/LabsakPdfClient.exe"
