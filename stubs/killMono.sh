#!/usr/bin/env bash
# Stand-in for the host's killMono.sh, which stops the Mono server for its supervisor to start
# again. This one stops the stand-in server by the process id kept in stubs/server.pid.
kill "$(cat "$(dirname "$0")/server.pid")"
