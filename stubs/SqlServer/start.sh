#!/bin/sh
# Stand-in for SQL Server: starts it on 127.0.0.1:PORT with a fresh SQLite database DBFILE and the
# service's schema applied. Builds the stand-in first (quick when it is up to date).
# Usage: stubs/SqlServer/start.sh PORT DBFILE   (runs in the foreground; end it with kill)
set -e
here=$(cd "$(dirname "$0")" && pwd)
port=${1:?usage: start.sh PORT DBFILE}
db=${2:?usage: start.sh PORT DBFILE}
dll=$here/bin/Release/net10.0/SqlServer.dll
dotnet build "$here/SqlServer.csproj" -c Release -v q -nologo >&2
rm -f "$db" "$db-wal" "$db-shm"
exec dotnet "$dll" --port "$port" --db "$db" --schema "$here/../../001_AcquireLibrary/Database/Schema.sql"
