#!/usr/bin/env bash
# Installs what is missing from Debian's packages, builds the program and its tests, and runs all
# tests under Mono and Xvfb. Prints "N passed, N failed"; exits non-zero when a test fails.
set -euo pipefail
cd "$(dirname "$0")"

need=()
command -v mono >/dev/null || need+=(mono-complete)
command -v xvfb-run >/dev/null || need+=(xvfb)
command -v xauth >/dev/null || need+=(xauth)
if [ ${#need[@]} -gt 0 ]; then
  apt-get update -qq && DEBIAN_FRONTEND=noninteractive apt-get install -y -qq "${need[@]}" >/dev/null
fi

dotnet build tests/Lesenka.Tests/Lesenka.Tests.csproj -nologo -v q

out=tests/Lesenka.Tests/bin/Debug/net48

# One run at a time on a machine: the stand-in server takes a fixed port.
exec 9>/tmp/lesenka-tests.lock
flock 9

# The maker's servers can't be had: the stand-in server answers for them on this machine (README,
# "Stand-ins"), and the host names the program writes are pointed here.
for h in server.example bot-service.example; do
  grep -qE "^127\.0\.0\.1\s(.*\s)?$h(\s|$)" /etc/hosts || echo "127.0.0.1 $h" >> /etc/hosts
done
dotnet build stubs/StandInServer/StandInServer.csproj -nologo -v q
export STANDIN_UPDATE_FOLDER="$PWD/tests/Lesenka.Tests/bin/StandInUpdate"
rm -rf "$STANDIN_UPDATE_FOLDER" && mkdir -p "$STANDIN_UPDATE_FOLDER"
mono stubs/StandInServer/bin/Debug/net48/StandInServer.exe UpdateFolder="$STANDIN_UPDATE_FOLDER" > "$out/StandInServer.log" 2>&1 &
srv=$!
trap 'kill $srv 2>/dev/null' EXIT
for i in $(seq 50); do (exec 3<>/dev/tcp/127.0.0.1/5123) 2>/dev/null && break; sleep 0.2; done
log=$(mktemp)
set +e
(cd "$out" && MONO_IOMAP=all LANG=ru_RU.UTF-8 xvfb-run -a mono xunit.console.exe Lesenka.Tests.dll -noshadow) 2>&1 | tee "$log"
rc=${PIPESTATUS[0]}
set -e
summary=$(grep -E "Total: [0-9]+" "$log" | tail -1)
rm -f "$log"
total=$(sed -E 's/.*Total: ([0-9]+).*/\1/' <<<"$summary")
failed=$(sed -E 's/.*Failed: ([0-9]+).*/\1/' <<<"$summary")
errors=$(sed -E 's/.*Errors: ([0-9]+).*/\1/' <<<"$summary")
skipped=$(sed -E 's/.*Skipped: ([0-9]+).*/\1/' <<<"$summary")
if [ -z "$summary" ]; then echo "0 passed, 1 failed"; exit 1; fi
echo "$((total - failed - skipped)) passed, $((failed + errors)) failed"
[ "$rc" -eq 0 ] && [ "$failed" -eq 0 ] && [ "$errors" -eq 0 ]
