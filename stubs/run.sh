#!/usr/bin/env bash
# Starts the plug-in the way its host does: bash stubs/run.sh; the contact module's part: bash stubs/run.sh contact
# Builds, lays the sample data (run/) and the registry value DeployManualContents where they are not there
# yet, serves the update server's files on 127.0.0.1:$PELVOVAN_PORT (default 8765), runs the Host with
# MONO_IOMAP=all and the OS stand-in, then stops the server.
# Start afresh: rm -rf run ~/.mono/registry/CurrentUser/software/pelvovan\ care
set -e
cd "$(dirname "$0")/.."
port=${PELVOVAN_PORT:-8765}
key=042f92bbfbaaf152000561f7e9f1dd20947f9b1ac6079d0537273549ed8db4a1
iv=71441c28a1f20442d6be5c6f5c2313ec
export PELVOVAN_DATA=$PWD/run/data PELVOVAN_CASE_DATA=$PWD/run/case
export PELVOVAN_REGION=${PELVOVAN_REGION:-US} PELVOVAN_MODEL=${PELVOVAN_MODEL:-PVC15A}
export PELVOVAN_MANUAL_FILE="$PELVOVAN_DATA/Sony Corporation/VAIO Care/LocalSite/VAIO User Guide/US/html/index.html"

gcc -shared -fPIC -o stubs/libuname.so stubs/uname.c -ldl
dotnet build stubs/Host -nologo -v q

# Lays stubs/data/$1 into run/$2: each .xml file encrypted with the stand-in's key (PORT replaced),
# each folder named *.zip zipped, every other file copied.
lay() {
    (cd "stubs/data/$1" && find . -name '*.zip' -prune -print -o -type f -print) | while read -r f; do
        to="run/$2/$f"
        [ -e "$to" ] && continue
        mkdir -p "$(dirname "$to")"
        case "$f" in
            *.zip) (cd "stubs/data/$1/$f" && python3 -m zipfile -c "$OLDPWD/$to" *) ;;
            *.xml) sed "s/PORT/$port/g" "stubs/data/$1/$f" | openssl enc -aes-256-cbc -K $key -iv $iv -out "$to" ;;
            *) cp "stubs/data/$1/$f" "$to" ;;
        esac
    done
}
lay local data
lay server server
mkdir -p run/case
csharp -e 'var key = @"HKEY_CURRENT_USER\Software\PELVOVAN Care";
if (Microsoft.Win32.Registry.GetValue(key, "DeployManualContents", null) == null) Microsoft.Win32.Registry.SetValue(key, "DeployManualContents", "1");'

python3 -m http.server --bind 127.0.0.1 "$port" --directory run/server >run/server.log 2>&1 &
trap "kill $!" EXIT
until python3 -c "import socket; socket.create_connection(('127.0.0.1', $port))" 2>/dev/null; do sleep 0.2; done
MONO_IOMAP=all LD_PRELOAD=$PWD/stubs/libuname.so mono stubs/Host/bin/Debug/net48/Host.exe "$@"
