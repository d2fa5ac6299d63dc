#!/usr/bin/env bash
# Builds ceTwit and its stand-ins, starts the service stand-in (stubs/services) as the program's
# http_proxy, trusts its CA, registers the browser stand-in, then runs the program (`./run.sh`)
# or all tests (`./run.sh test`), under Xvfb when there is no display.
set -euo pipefail
cd "$(dirname "$0")"
mode=${1:-run}
here=$PWD
build() { local out; out=$(dotnet build -nologo -v q "$@" 2>&1) || { echo "$out"; return 1; }; }
build stubs/services/Services.csproj
if [ "$mode" = test ]; then build tests/ceTwit.Tests.csproj; else build src/ceTwit.csproj; fi

# A HOME of the run's own: Mono keeps HKCU and its trust store there; HKCR goes to MONO_REGISTRY_PATH.
# The browser's command is lower-cased by the program, so this path is lower case.
export DOTNET_CLI_HOME=${DOTNET_CLI_HOME:-$HOME} NUGET_PACKAGES=${NUGET_PACKAGES:-$HOME/.nuget/packages}
export HOME=${CETWIT_HOME:-/tmp/cetwit-$mode}
export MONO_REGISTRY_PATH=$HOME/machine-registry
mkdir -p "$HOME"
rm -f "$HOME/ca.pem"
port=${CETWIT_PORT:-8123}
dotnet stubs/services/bin/Services.dll "$port" stubs/services/data.json "$HOME/ca.pem" > "$HOME/services.log" 2>&1 &
services=$!
trap 'kill $services 2>/dev/null || true' EXIT
for _ in $(seq 100); do [ -s "$HOME/ca.pem" ] && break; sleep 0.1; done
rm -rf "$HOME/.config/.mono"
cert-sync --quiet --user "$HOME/ca.pem"
# The phone's browser and its shell's way of opening a URL (stubs/browser).
install -m 755 stubs/browser/browser.sh "$HOME/browser.exe"
gcc -shared -fPIC -o "$HOME/libshell.so" stubs/browser/shell.c -ldl
csharp -e "Microsoft.Win32.Registry.ClassesRoot.CreateSubKey(@\"http\\shell\\open\\command\").SetValue(\"\", \"$HOME/browser.exe\");" > /dev/null
export http_proxy=http://127.0.0.1:$port BROWSER_LOG=$HOME/browser.log COREDLL_LOG=$HOME/coredll.log
export CETWIT_BROWSER=$HOME/browser.exe LD_PRELOAD=$HOME/libshell.so
echo "stand-in log: $HOME/services.log; browser: $BROWSER_LOG; coredll: $COREDLL_LOG"

x() { if [ -n "${DISPLAY:-}" ]; then "$@"; else xvfb-run -a -s "-screen 0 800x600x24" "$@"; fi; }
if [ "$mode" = test ]; then
    x dotnet test --no-build tests/ceTwit.Tests.csproj
else
    x mono "$here/bin/ceTwit.exe"
fi
