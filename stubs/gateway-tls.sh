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
  # The .pvk stores the private exponent at the modulus's 256 bytes and the primes and CRT numbers
  # at 128, and Mono hands them on to its TLS at that length: one that begins with a zero byte it
  # does not need in DER makes the key refused and every handshake reset. The key is made again
  # until each of them needs its full length (the 4th INTEGER at least 256 bytes, the next 5 128).
  while :; do
    openssl genrsa -traditional -out "$work/key.pem" 2048 2>/dev/null
    openssl asn1parse -in "$work/key.pem" | awk '/INTEGER/ { n++; sub(/.*l= */, "")
      if ($1 < (n == 4 ? 256 : n > 4 ? 128 : 0)) short = 1 } END { exit short }' && break
  done
  openssl req -x509 -new -key "$work/key.pem" -days 365 -subj "/CN=localhost" \
    -addext "subjectAltName=DNS:localhost" -out "$work/cert.pem"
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
