#!/usr/bin/env bash
# Starts the stand-ins that run as servers, each unless it already runs: the remote print server
# (printserver.py, FTP on 127.0.0.1:21), the SMTP receiver (smtp.py, 127.0.0.1:25), and CUPS with
# the printers Drucker_1 and Drucker_2 on file:///dev/null. Logs go to /tmp/printclient-stubs.
set -e
stubs=$(cd "$(dirname "$0")" && pwd)
run=/tmp/printclient-stubs
mkdir -p "$run"

listening() { (exec 3<>"/dev/tcp/127.0.0.1/$1") 2>/dev/null; }
serve() { # port, script
  listening "$1" && return
  nohup /usr/bin/python3 "$stubs/$2" > "$run/$2.log" 2>&1 &
  for _ in $(seq 50); do listening "$1" && return; sleep 0.2; done
  echo "$2 did not start" >&2; cat "$run/$2.log" >&2; return 1
}
serve 21 printserver.py
serve 25 smtp.py

grep -q '^FileDevice Yes' /etc/cups/cups-files.conf || echo 'FileDevice Yes' >> /etc/cups/cups-files.conf
scheduler() { lpstat -r 2> /dev/null | grep -q '^scheduler is running'; }
scheduler || cupsd
for _ in $(seq 50); do scheduler && break; sleep 0.2; done
for printer in Drucker_1 Drucker_2; do
  lpstat -p "$printer" > /dev/null 2>&1 || lpadmin -p "$printer" -E -v file:///dev/null
done
