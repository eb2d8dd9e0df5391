#!/usr/bin/env bash
# Sets this machine up for the tests, as root: the stand-in for the Microsoft identity platform and
# Microsoft Graph (stubs/GraphServer) answers https://login.microsoftonline.com,
# https://graph.microsoft.com and https://outlook.office365.com on 127.0.0.1:443, with a
# certificate from a local CA that the system and Mono trust. Re-running it is harmless: it installs
# only what is missing, keeps the CA and certificate, and leaves a current server running.
# Nothing here contacts any address but 127.0.0.1 (apart from apt's package mirror).
set -euo pipefail

here="$(cd "$(dirname "$0")" && pwd)"
server="$here/GraphServer"
certs="$server/certs"
dll="$server/bin/Release/net10.0/GraphServer.dll"
pidfile=/tmp/graphserver.pid        # one server per machine: port 443 is the machine's
logfile=/tmp/graphserver.log
names=(login.microsoftonline.com graph.microsoft.com outlook.office365.com)
export DOTNET_CLI_TELEMETRY_OPTOUT=1 DOTNET_NOLOGO=1 DOTNET_CLI_WORKLOAD_UPDATE_NOTIFY_DISABLE=1

[ "$(id -u)" = 0 ] || { echo "setup.sh: run as root" >&2; exit 1; }
command -v dotnet >/dev/null || { echo "setup.sh: the .NET SDK (dotnet) is needed" >&2; exit 1; }

# 1. Packages (waits for any apt or dpkg already running).
missing=()
for p in mono-complete xvfb xauth openssl ca-certificates curl; do
    dpkg-query -W -f='${Status}' "$p" 2>/dev/null | grep -q 'install ok installed' || missing+=("$p")
done
if [ ${#missing[@]} -gt 0 ]; then
    echo "setup.sh: installing ${missing[*]}"
    for _ in $(seq 900); do pgrep -x 'apt(-get)?|dpkg' >/dev/null || break; sleep 1; done
    export DEBIAN_FRONTEND=noninteractive
    apt-get -o DPkg::Lock::Timeout=900 update -qq
    apt-get -o DPkg::Lock::Timeout=900 install -y -qq "${missing[@]}" >/dev/null
fi

# 2. A local CA and a server certificate for the three names (kept once made).
mkdir -p "$certs"
if [ ! -s "$certs/ca.crt" ] || [ ! -s "$certs/ca.key" ]; then
    openssl req -x509 -newkey rsa:2048 -nodes -sha256 -days 3650 -keyout "$certs/ca.key" -out "$certs/ca.crt" \
        -subj "/CN=MsgToO365 Suite Test CA" \
        -addext "basicConstraints=critical,CA:TRUE" -addext "keyUsage=critical,keyCertSign,cRLSign" 2>/dev/null
    rm -f "$certs/server.crt"
fi
if [ ! -s "$certs/server.crt" ] || [ ! -s "$certs/server.key" ] ||
   ! openssl verify -CAfile "$certs/ca.crt" "$certs/server.crt" >/dev/null 2>&1 ||
   ! openssl x509 -in "$certs/server.crt" -checkend 86400 >/dev/null; then
    san=$(printf 'DNS:%s,' "${names[@]}")
    openssl req -newkey rsa:2048 -nodes -sha256 -keyout "$certs/server.key" -out "$certs/server.csr" \
        -subj "/CN=graph.microsoft.com" 2>/dev/null
    openssl x509 -req -sha256 -days 825 -in "$certs/server.csr" -CA "$certs/ca.crt" -CAkey "$certs/ca.key" \
        -set_serial "0x$(openssl rand -hex 16)" -out "$certs/server.crt" -extfile <(printf '%s\n' \
        "subjectAltName=${san%,}" "basicConstraints=critical,CA:FALSE" \
        "keyUsage=critical,digitalSignature,keyEncipherment" "extendedKeyUsage=serverAuth" \
        "subjectKeyIdentifier=hash" "authorityKeyIdentifier=keyid") 2>/dev/null
    rm -f "$certs/server.csr"
fi
chmod 600 "$certs"/*.key

# 3. Trust the CA: the system store (curl, .NET), then Mono's.
trusted=/usr/local/share/ca-certificates/msgtoo365-suite-test-ca.crt
if ! cmp -s "$certs/ca.crt" "$trusted"; then
    cp "$certs/ca.crt" "$trusted"
    update-ca-certificates >/dev/null 2>&1
fi
cert-sync --quiet /etc/ssl/certs/ca-certificates.crt >/dev/null

# 4. The three names resolve to 127.0.0.1.
for n in "${names[@]}"; do
    grep -Eq "^[[:space:]]*127\.0\.0\.1[[:space:]]+(.*[[:space:]])?${n//./\\.}([[:space:]]|$)" /etc/hosts ||
        echo "127.0.0.1 $n" >> /etc/hosts
done

# 5. Build, then start the server unless a current one of this checkout is already answering.
answers() {
    [ "$(curl -s --noproxy '*' -m 5 -o /dev/null -w '%{http_code}' https://graph.microsoft.com/v1.0/users)" = 401 ] &&
    [ "$(curl -s --noproxy '*' -m 5 -o /dev/null -w '%{http_code}' 'https://login.microsoftonline.com/common/discovery/instance?api-version=1.1')" = 200 ]
}
ours() {   # the pid file names a live server of this checkout
    [ -s "$pidfile" ] && tr '\0' ' ' 2>/dev/null < "/proc/$(cat "$pidfile")/cmdline" | grep -qF "$dll"
}
running_other() {   # the pid file names a live stand-in server (of this or another checkout)
    [ -s "$pidfile" ] && tr '\0' ' ' 2>/dev/null < "/proc/$(cat "$pidfile")/cmdline" | grep -q 'GraphServer\.dll'
}

(cd "$server" && dotnet build -c Release -nologo -v q >/dev/null) ||
    { echo "setup.sh: building GraphServer failed" >&2; (cd "$server" && dotnet build -c Release -nologo -v q) >&2; exit 1; }

if ours && [ ! "$dll" -nt "$pidfile" ] && [ ! "$server/tenant.json" -nt "$pidfile" ] && [ ! "$certs/server.crt" -nt "$pidfile" ] && answers; then
    echo "setup.sh: GraphServer already answering (pid $(cat "$pidfile"))"
    exit 0
fi
if running_other; then
    pid=$(cat "$pidfile")
    kill "$pid" 2>/dev/null || true
    for _ in $(seq 50); do kill -0 "$pid" 2>/dev/null || break; sleep 0.2; done
    kill -9 "$pid" 2>/dev/null || true
fi
rm -f "$pidfile"
if curl -s --noproxy '*' -k -m 3 -o /dev/null https://127.0.0.1/ || [ $? != 7 ]; then
    echo "setup.sh: something else already listens on 127.0.0.1:443; stop it first" >&2
    exit 1
fi

cd "$server"
ASPNETCORE_ENVIRONMENT=Production nohup dotnet "$dll" >> "$logfile" 2>&1 < /dev/null &
echo $! > "$pidfile"

for _ in $(seq 60); do
    kill -0 "$(cat "$pidfile")" 2>/dev/null || break
    if answers; then
        echo "setup.sh: GraphServer answering (pid $(cat "$pidfile"), log $logfile)"
        exit 0
    fi
    sleep 1
done
echo "setup.sh: GraphServer did not answer; last lines of $logfile:" >&2
tail -n 30 "$logfile" >&2
exit 1
