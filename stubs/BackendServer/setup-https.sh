#!/usr/bin/env bash
# Points this machine's names for the backend stand-in's HTTPS routes at itself (run as root): a
# certificate for localhost, 127.0.0.1, every server address in backend.data and every server's
# remote-file host name api-<name>.evvato.com, trusted by the system and by Mono, and each of those
# host names mapped to 127.0.0.1 in /etc/hosts. A certificate made earlier that lacks one of these
# names is made again. The build copies tls/backend.pfx beside BackendServer.exe, which then serves
# HTTPS.
set -euo pipefail
cd "$(dirname "$0")"
addresses="127.0.0.1 $(awk -F'|' '$1 == "server" { print $3 }' backend.data | sort -u | xargs)"
hosts="$(awk -F'|' '$1 == "server" { print "api-" $2 ".evvato.com" }' backend.data | xargs)"

names="DNS:localhost"
for host in $hosts; do names="$names,DNS:$host"; done
# Mono matches an IP host only against DNS-type names, so each address is listed both ways.
for address in $addresses; do names="$names,IP:$address,DNS:$address"; done

mkdir -p tls
covered=true
if [ -f tls/backend.pfx ] && [ -f tls/backend.crt ]; then
  for name in localhost $hosts $addresses; do
    openssl x509 -in tls/backend.crt -noout -checkhost "$name" | grep -q " does match" || covered=false
  done
else
  covered=false
fi
if [ "$covered" = false ]; then
  openssl req -x509 -newkey rsa:2048 -nodes -days 3650 -subj "/CN=localhost" \
    -addext "subjectAltName=$names" \
    -keyout tls/backend.key -out tls/backend.crt
  openssl pkcs12 -export -out tls/backend.pfx -inkey tls/backend.key -in tls/backend.crt -passout pass: \
    -keypbe PBE-SHA1-3DES -certpbe PBE-SHA1-3DES -macalg sha1
fi
cp tls/backend.crt /usr/local/share/ca-certificates/backend-stand-in.crt
update-ca-certificates
cert-sync /etc/ssl/certs/ca-certificates.crt
for host in $hosts; do
  grep -q " $host\$" /etc/hosts || echo "127.0.0.1 $host" >> /etc/hosts
done
