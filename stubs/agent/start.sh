#!/usr/bin/env bash
# Starts the agent stand-in (Program.cs) beside the SQL Server stand-in: it runs the [AgentProtocol] rows due for this
# machine as `mono EvveRo.exe <RequestCommand>` in the program's folder (EVVERO_PROGRAM_DIR, default src/bin/Debug/net48,
# built with `dotnet build src/EvveRo.csproj`), on the metadata database at 127.0.0.1,EVVERO_SQLSERVER_PORT (default 14330).
# Log: EVVERO_AGENT_LOG (default /tmp/evvero-agent.log). Stop: kill "$(cat /tmp/evvero-agent.pid)" (EVVERO_AGENT_PID names
# another pid file). The processes it starts get its environment (MONO_IOMAP=all, DISPLAY).
set -euo pipefail
here=$(cd "$(dirname "$0")" && pwd); root=$(cd "$here/../.." && pwd)
program=${EVVERO_PROGRAM_DIR:-$root/src/bin/Debug/net48}; log=${EVVERO_AGENT_LOG:-/tmp/evvero-agent.log}
pidf=${EVVERO_AGENT_PID:-/tmp/evvero-agent.pid}
dotnet build -c Release -nologo -v q "$here/agent.csproj" -o "$here/bin" >/dev/null
if [ -f "$pidf" ] && kill -0 "$(cat "$pidf")" 2>/dev/null; then
  kill "$(cat "$pidf")"; sleep 1
fi
MONO_IOMAP=all nohup dotnet "$here/bin/agent-standin.dll" --program "$program" >"$log" 2>&1 &
echo $! > "$pidf"
sleep 2
kill -0 "$(cat "$pidf")" 2>/dev/null || { cat "$log" >&2; echo "agent stand-in did not start" >&2; exit 1; }
echo "agent stand-in for $program (log $log)"
