#!/usr/bin/env bash
# Starts the program as its users run it: builds it and the stand-in server, points the maker's host
# names at this machine, starts the stand-in server (update folder: ./Update, or $STANDIN_UPDATE_FOLDER)
# and runs Lesenka.exe with MONO_IOMAP=all and LANG=ru_RU.UTF-8 on $DISPLAY, or under Xvfb when there
# is no display. The stand-in server stops when the program ends.
set -euo pipefail
cd "$(dirname "$0")"

need=()
command -v mono >/dev/null || need+=(mono-complete)
command -v xvfb-run >/dev/null || need+=(xvfb)
command -v xauth >/dev/null || need+=(xauth)
if [ ${#need[@]} -gt 0 ]; then
  apt-get update -qq && DEBIAN_FRONTEND=noninteractive apt-get install -y -qq "${need[@]}" >/dev/null
fi

dotnet build Lesenka/Lesenka.csproj -nologo -v q
dotnet build stubs/StandInServer/StandInServer.csproj -nologo -v q

# The stand-in server takes a fixed port: one run (or test run) at a time on a machine.
exec 9>/tmp/lesenka-tests.lock
flock -n 9 || { echo "waiting for another run (test.sh or start.sh) to end ..."; flock 9; }

for h in server.example bot-service.example; do
  grep -qE "^127\.0\.0\.1\s(.*\s)?$h(\s|$)" /etc/hosts || echo "127.0.0.1 $h" >> /etc/hosts
done
update="${STANDIN_UPDATE_FOLDER:-$PWD/Update}"
mkdir -p "$update"
exe=Lesenka/bin/Debug/net48
mono stubs/StandInServer/bin/Debug/net48/StandInServer.exe UpdateFolder="$update" > "$exe/StandInServer.log" 2>&1 &
srv=$!
trap 'kill $srv 2>/dev/null' EXIT
for i in $(seq 50); do (exec 3<>/dev/tcp/127.0.0.1/5123) 2>/dev/null && break; sleep 0.2; done

cd "$exe"
# After an update the program starts its new copy and ends; "| cat" waits for that copy too (it
# writes to the same output).
run='mono Lesenka.exe 2>&1 | cat'
if [ -n "${DISPLAY:-}" ]; then
  MONO_IOMAP=all LANG=ru_RU.UTF-8 sh -c "$run"
else
  MONO_IOMAP=all LANG=ru_RU.UTF-8 xvfb-run -a -s "-screen 0 1280x1024x24" sh -c "$run"
fi
