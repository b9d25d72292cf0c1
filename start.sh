#!/bin/bash
# Starts the automation service with its stand-ins: SQL Server (a fresh database with the schema,
# one data store that points back at it and the Reflex settings), the SMTP sink and the Reflex
# hub, which serves stubs/ReflexHub/payload.json. Files go under run/.
# Usage: ./start.sh [--once]    (Ctrl+C or end of input stops the service)
set -e
cd "$(dirname "$0")"
sql_port=${SQL_PORT:-14330}
smtp_port=${SMTP_PORT:-2525}
hub_port=${HUB_PORT:-5081}
run=$PWD/run
mkdir -p "$run/mail"
dotnet build Acquire.sln -v q -nologo >&2
dotnet build stubs/SqlServer/SqlServer.csproj -c Release -v q -nologo >&2
dotnet build stubs/Smtp/Smtp.csproj -v q -nologo >&2

connection="Server=127.0.0.1,$sql_port;Database=Acquire;User Id=sa;Password=standin;"
{
    cat Acquire.Library/Database/Schema.sql
    echo "GO"
    echo "INSERT INTO [AcqIntegration].[DataStore] ([DataStoreId], [Name], [Description], [ConnectionDetails]) VALUES (1, 'Acquire', 'Local data store', '$connection');"
    # The subscription key "subscription-key" as FileObfuscation.SimpleEncode stores it.
    for setting in "ApiUrl|http://127.0.0.1:$hub_port/api/data" "IntegrationKey|integration-key" \
        "ApiSubscriptionKey|<base64Binary>WycgYjlxa6Vqgrh8U7tl2sO8fabsdjU9Nze8Z2i/1eNzAwA=</base64Binary>"; do
        echo "INSERT INTO [AcqManagement].[Setting] ([Context], [Name], [Datatype], [SingleValue]) VALUES ('Reflex', '${setting%%|*}', 'nvarchar', '${setting#*|}');"
    done
} > "$run/init.sql"
# A database left by an earlier run is kept, so its jobs stay; delete run/ to start afresh.
init=()
[ -f "$run/acquire.db" ] || init=(--schema "$run/init.sql")
dotnet stubs/SqlServer/bin/Release/net10.0/SqlServer.dll --port "$sql_port" --db "$run/acquire.db" "${init[@]}" > "$run/sqlserver.log" 2>&1 &
sql_pid=$!
dotnet stubs/Smtp/bin/Debug/net10.0/Smtp.dll "$smtp_port" "$run/mail" > "$run/smtp.log" 2>&1 &
smtp_pid=$!
mono stubs/ReflexHub/bin/Debug/net48/ReflexHub.exe --port "$hub_port" --payload stubs/ReflexHub/payload.json \
    --integration-key integration-key --subscription-key subscription-key > "$run/hub.log" 2>&1 &
hub_pid=$!
trap 'kill $sql_pid $smtp_pid $hub_pid 2>/dev/null' EXIT
for i in $(seq 50); do grep -q listening "$run/sqlserver.log" && break; sleep 0.2; done

cat > "$run/System.config" <<CONFIG
<?xml version="1.0" encoding="utf-8"?>
<configuration>
  <configSections>
    <sectionGroup name="userSettings" type="System.Configuration.UserSettingsGroup, System, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089">
      <section name="System" type="System.Configuration.ClientSettingsSection, System, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089" allowExeDefinition="MachineToLocalUser" />
    </sectionGroup>
  </configSections>
  <userSettings>
    <System>
      <setting name="ConfigurationConnection" serializeAs="String"><value>$connection</value></setting>
      <setting name="MailServerName" serializeAs="String"><value>127.0.0.1</value></setting>
      <setting name="MailServerPort" serializeAs="String"><value>$smtp_port</value></setting>
      <setting name="MailServerFromAddress" serializeAs="String"><value>automation@localhost</value></setting>
    </System>
  </userSettings>
</configuration>
CONFIG
MONO_IOMAP=all mono AcquireService/bin/Debug/net48/AcquireService.exe "$run/System.config" "$@"
