# Sourced by start.sh and test.sh from the project's top folder: puts the stand-ins first on PATH,
# points the program's outside URLs at the results stand-in, and starts what is not running yet:
# an iperf3 server on port 5001 (loopback only) and the results stand-in on 127.0.0.1:8099, which
# stores the uploaded reports under $RESULTS_DIR.
export PATH="$PWD/stubs:$PATH"
export RESULTS_DIR="${RESULTS_DIR:-/tmp/cyrarel-results}"
export http_proxy=http://127.0.0.1:8099
pgrep -f "iperf3 -s -p 5001" >/dev/null || iperf3 -s -p 5001 -B 127.0.0.1 -D
if ! pgrep -f "stubs/results-server" >/dev/null; then
  nohup "$PWD/stubs/results-server" 8099 "$RESULTS_DIR" >/tmp/results-server.log 2>&1 &
  sleep 1
fi
