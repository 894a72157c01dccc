#!/usr/bin/env bash
# Builds the program, then runs it as a user does and checks what it prints and logs.
cd "$(dirname "$0")/.." || exit 1
dotnet build src -nologo -v q >/dev/null || { echo "build failed"; echo "0 passed, 1 failed"; exit 1; }
exe=src/bin/Debug/net48/AggregatorPingUtility.exe log=src/bin/Debug/net48/log.txt
pass=0 fail=0
check() { if eval "$2"; then pass=$((pass + 1)); else fail=$((fail + 1)); echo "FAIL: $1"; fi; }
run() { rm -f "$log"; out=$(mono "$exe" 2>&1); }

run # nothing listens at serverurl
check "connection error printed and logged" 'grep -q "There was an error opening the connection" <<<"$out" && grep -q "There was an error opening the connection" "$log"'

echo "$pass passed, $fail failed"
[ "$fail" -eq 0 ]
