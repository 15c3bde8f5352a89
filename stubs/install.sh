#!/usr/bin/env bash
# Stand-in for the Windows installer: writes the registry values that PrintClient reads into
# Mono's registry (/etc/mono/registry, one values.xml per key) pointing at the stand-ins in
# stubs/ and at servers on 127.0.0.1, and puts the blank placeholder printserver.jar and lib/*.jar
# next to every PrintClient.exe built in this checkout (the local print server's home).
set -e
stubs=$(cd "$(dirname "$0")" && pwd)
top=$(dirname "$stubs")

key() { # hive, key path, then the key's value elements
  local dir=/etc/mono/registry/$1/$(echo "$2" | tr 'A-Z\\' 'a-z/')
  shift 2
  mkdir -p "$dir"
  { echo '<values>'; printf '%s\n' "$@"; echo '</values>'; } > "$dir/values.xml"
}
str() { printf '<value name="%s" type="string">%s</value>' "$1" "$2"; }
int() { printf '<value name="%s" type="int">%s</value>' "$1" "$2"; }
arr() { printf '<value name="%s" type="string-array">' "$1"; shift; printf '<string>%s</string>' "$@"; printf '</value>'; }

key LocalMachine 'Software\Selvilia\Printclient' \
  "$(str LocalPrintStyleDir "$stubs/stylesheets")" "$(str LocalPrintCodePage Cp1252)" "$(int DownloadRetryTimeToWait 200)"
key LocalMachine 'Software\Selvilia\Printclient\Systems' \
  "$(arr NEWS 127.0.0.1 print secret)" "$(arr ARCHIV 127.0.0.1 print secret)" "$(arr WIRE 127.0.0.1 print secret)" \
  "$(arr OFFAIR 127.0.0.1 offprint secret)" "$(arr BADPASS 127.0.0.1 print wrong)"
key LocalMachine 'Software\Selvilia\Printclient\SMTPConfiguration' "$(str host 127.0.0.1)" "$(int ssl 0)"
key LocalMachine 'SOFTWARE\JavaSoft\Java Runtime Environment' "$(str CurrentVersion 1.6)"
key LocalMachine 'SOFTWARE\JavaSoft\Java Runtime Environment\1.6' "$(str JavaHome "$stubs/jre")"
key ClassesRoot 'Software\Adobe\Acrobat\Exe' "$(str '' "$stubs/pdfreader")"

find "$top/src" "$top/tests" -path '*/bin/*' -name PrintClient.exe 2>/dev/null | while read -r exe; do
  home=$(dirname "$exe")
  mkdir -p "$home/lib"
  cp "$stubs/printserver.jar" "$home/"
  cp "$stubs"/lib/*.jar "$home/lib/"
done
