#!/usr/bin/env bash
# Stand-in for Windows COM activation: builds the native ole32 stand-in (ole32.c) and writes a mono
# config that maps ole32.dll to it. Prints the config's path, for MONO_CONFIG.
set -euo pipefail
here=$(cd "$(dirname "$0")" && pwd)
mkdir -p "$here/bin"
gcc -shared -fPIC -O2 -o "$here/bin/libole32.so" "$here/ole32.c"
sed "s|</configuration>|  <dllmap dll=\"ole32.dll\" target=\"$here/bin/libole32.so\"/>\n</configuration>|" \
    /etc/mono/config > "$here/bin/mono.config"
echo "$here/bin/mono.config"
