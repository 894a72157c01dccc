#!/usr/bin/env bash
# Builds the program and the stand-in server, then runs the program as a user does, once a case,
# and checks what it prints and logs, the GUID file and whether killMono.sh stopped the server.
cd "$(dirname "$0")/.." || exit 1
{ dotnet build src -nologo -v q && dotnet build stubs/AggregatorServer -nologo -v q; } >/dev/null ||
  { echo "build failed"; echo "0 passed, 1 failed"; exit 1; }
exe=src/bin/Debug/net48/AggregatorPingUtility.exe log=src/bin/Debug/net48/log.txt guid=/home/Aggregator/GUID.txt
away=$(mktemp -d)/GUID.txt
export PATH="$PWD/stubs:$PATH"
pass=0 fail=0
check() { if eval "$2"; then pass=$((pass + 1)); else fail=$((fail + 1)); echo "FAIL: $1"; fi; }
run() { rm -f "$log"; out=$(mono "$exe" 2>&1); }
up() { (: </dev/tcp/127.0.0.1/8080) 2>/dev/null; }
down() { for _ in $(seq 50); do up || return 0; sleep 0.1; done; return 1; }
serve() {
  dotnet stubs/AggregatorServer/bin/Debug/net10.0/AggregatorServer.dll --urls http://localhost:8080 "$@" >/dev/null &
  echo $! > stubs/server.pid
  until up; do sleep 0.2; done
}
stop() { kill "$(cat stubs/server.pid)" 2>/dev/null; wait; }

run # nothing listens at serverurl
check "connection error printed and logged" 'grep -q "There was an error opening the connection" <<<"$out" && grep -q "There was an error opening the connection" "$log"'

rm -f "$guid"; serve; run
check "token written back: matched, file deleted, server left running" 'grep -q "File exist and guid matched." "$log" && [ ! -e "$guid" ] && up'
stop

rm -f "$guid"; serve --unavailable 1; run
check "first attempt refused: retried, pinged and matched" 'grep -q "File exist and guid matched." "$log"'
stop

echo old-token > "$guid"; serve --guidfile "$away"; run
check "other token in file: logged, server stopped, file deleted" 'grep -q "File exist but not same" "$log" && down && [ ! -e "$guid" ]'
stop

rm -f "$guid"; serve --guidfile "$away"; run
check "no file: server stopped" 'down'
stop

echo "$pass passed, $fail failed"
[ "$fail" -eq 0 ]
