#!/bin/bash
# Builds Program, then runs it under Mono as a user would: commands typed on its standard input,
# what it prints read back. Files for getinfo -lv and dl are served from the test's own folder.
set -o pipefail
cd "$(dirname "$0")/.." && dotnet build -nologo -v q || exit 1
exe=$PWD/bin/Debug/net48/Program.exe
work=$(mktemp -d)
mkdir "$work/information" "$work/scripts"
python3 -u -m http.server --bind 127.0.0.1 --directory "$work" 0 >"$work/server.log" 2>&1 &
trap 'kill $!; rm -rf "$work"' EXIT
for i in $(seq 50); do
  port=$(grep -o 'port [0-9]*' "$work/server.log" | cut -d' ' -f2)
  [ -n "$port" ] && break || sleep 0.1
done
url="http://127.0.0.1:$port/information/latest%20version.txt"
passed=0 failed=0
run() { (cd "$work" && MONO_IOMAP=all LASTVERSION_URL=$url timeout 30 mono "$exe"); }
result() { # name, then the test's condition
  if eval "$2"; then passed=$((passed + 1)); else failed=$((failed + 1)); echo "FAIL: $1"; fi
}
check() { # name, typed input, what is printed after the banner; the program must end by itself
  expected=$(printf '%b' "$banner$3") out=$(printf '%b' "$2" | run) rc=$?
  result "$1" '[ $rc = 0 ] && [ "$out" = "$expected" ]'
}
banner="PelvaNo's custom CMD\nDev build (special access : on )\n\n"
p='BlueCMD > '
notfound="Error : The remote server returned an error: (404) File not found."
error="Error : Command does not exist (or isn't accessible in current circumstances)"

check "start shows the banner and ends with the input" '' "$p"
check "unknown command and empty line" 'foo\n\n' "$p$error\n$p$error\n$p"
check "console -v, --version, no flag" 'console -v\nCONSOLE --version\nconsole\n' "${p}1.1 (Dev build)\n${p}1.1 (Dev build)\n$p$p"
check "clear and cls" 'clear\ncls\n' "$p$p$p"
check "getinfo help" 'getinfo\n' "$p-lv --lastversion : Get BlueCMD last version number\n$p"
printf '1.1\n' >"$work/information/latest version.txt"
check "getinfo -lv up to date" 'getinfo -lv\n' "${p}1.1(Up to date)\n$p"
printf '2.0\n' >"$work/information/latest version.txt"
check "getinfo --lastversion outdated" 'getinfo --lastversion\n' "${p}2.0(Update to the latest version, current : 1.1 )\n$p"
printf 'write hello\nwrite\ndl %s got.txt\ndl %s0 lost.txt\nwrite done\n' "$url" "$url" >"$work/scripts/test.bscript"
check "script writes and downloads, a failed download goes on" 'script\ntest\n' "${p}Script name (without .bscript) > hello\n\n$notfound\ndone\n$p"
result "script download" 'cmp -s "$work/got.txt" "$work/information/latest version.txt"'
check "script that does not exist" 'script\nnone\n' "${p}Script name (without .bscript) > Error : Script does not exist\n$p"
rm "$work/information/latest version.txt"
check "getinfo -lv when the host fails" 'getinfo -lv\n' "$p$notfound\n$p"

echo "$passed passed, $failed failed"
[ "$failed" = 0 ]
