#!/usr/bin/env bash
# Stand-in for the gateway's TLS certificate: makes, once, a self-signed certificate for
# "localhost" where Mono's HttpListener looks for the certificate of an https port
# (<config>/.mono/httplistener/<port>.cer and .pvk), and makes Mono's TLS trust it for this user
# (<config>/.mono/new-certs/Trust), so that the Poller module's relay (https://<gateway host>:443)
# trusts the gateway stand-in. <config> is $XDG_CONFIG_HOME, else ~/.config, as Mono reads it.
# Usage: gateway-tls.sh [PORT]
set -euo pipefail
port="${1:-443}"
config="${XDG_CONFIG_HOME:-$HOME/.config}"
listener="$config/.mono/httplistener"
trust="$config/.mono/new-certs/Trust"
work=$(mktemp -d)
trap 'rm -rf "$work"' EXIT
mkdir -p "$listener" "$trust"
if [ ! -f "$listener/$port.cer" ] || [ ! -f "$listener/$port.pvk" ]; then
  openssl req -x509 -newkey rsa:2048 -nodes -days 365 -subj "/CN=localhost" \
    -addext "subjectAltName=DNS:localhost" -keyout "$work/key.pem" -out "$work/cert.pem" 2>/dev/null
  openssl x509 -in "$work/cert.pem" -outform DER -out "$listener/$port.cer"
  openssl rsa -in "$work/key.pem" -outform PVK -pvk-none -out "$listener/$port.pvk" 2>/dev/null
fi
openssl x509 -inform DER -in "$listener/$port.cer" -out "$work/cert.pem"
# Every "localhost" certificate has the same subject hash: each port's copy takes the next free
# suffix (.0, .1, ...), and the suffix that already holds this certificate is kept.
hash=$(openssl x509 -in "$work/cert.pem" -noout -subject_hash)
n=0
while [ -f "$trust/$hash.$n" ] && ! cmp -s "$work/cert.pem" "$trust/$hash.$n"; do n=$((n + 1)); done
cp "$work/cert.pem" "$trust/$hash.$n"
echo "Gateway certificate for localhost on port $port: $listener/$port.cer (trusted)"
