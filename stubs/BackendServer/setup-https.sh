#!/usr/bin/env bash
# Points this machine's names for the backend stand-in's HTTPS routes at itself (run as root): a
# certificate for localhost, the stand-in's first server address and the remote-file host name of
# that server, trusted by the system and by Mono, and that host name mapped to 127.0.0.1 in
# /etc/hosts. The build copies tls/backend.pfx beside BackendServer.exe, which then serves HTTPS.
set -euo pipefail
cd "$(dirname "$0")"
host=api-us-nyc-1.evvato.com

mkdir -p tls
if [ ! -f tls/backend.pfx ]; then
  openssl req -x509 -newkey rsa:2048 -nodes -days 3650 -subj "/CN=localhost" \
    -addext "subjectAltName=DNS:localhost,DNS:$host,IP:127.0.0.1,IP:127.0.0.2,DNS:127.0.0.1,DNS:127.0.0.2" \
    -keyout tls/backend.key -out tls/backend.crt
  openssl pkcs12 -export -out tls/backend.pfx -inkey tls/backend.key -in tls/backend.crt -passout pass: \
    -keypbe PBE-SHA1-3DES -certpbe PBE-SHA1-3DES -macalg sha1
fi
cp tls/backend.crt /usr/local/share/ca-certificates/backend-stand-in.crt
update-ca-certificates
cert-sync /etc/ssl/certs/ca-certificates.crt
grep -q " $host\$" /etc/hosts || echo "127.0.0.1 $host" >> /etc/hosts
