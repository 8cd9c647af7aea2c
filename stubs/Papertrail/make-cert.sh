#!/usr/bin/env bash
# Makes the certificate for the Papertrail stand-in (stubs/Papertrail) and makes it trusted on this machine.
# The real Papertrail endpoint has a publicly trusted certificate; PapertrailLoggingProvider accepts only a
# certificate that validates, so the stand-in needs one the machine trusts: a local CA made here signs a
# server certificate for CN=localhost (SAN DNS:localhost, IP:127.0.0.1).
#
#   bash stubs/Papertrail/make-cert.sh [<folder>]     (default: /var/lib/telleno-stand-in/certs)
#
# The default folder is one fixed place on this machine, outside any checkout, so every checkout (other
# worktrees, CI clones) uses the same CA and server certificate and none replaces the trust another relies on.
# In <folder>, made once and kept while present: ca.key, ca.crt (the local CA), server.key, server.crt,
# server.pfx (PKCS#12 of the server certificate and key, empty password; what the stand-in loads).
# Every run (as root) makes the CA trusted: it is copied to /usr/local/share/ca-certificates/ and
# update-ca-certificates rebuilds the system bundle; cert-sync then copies that bundle into Mono's
# certificate stores (/usr/share/.mono/certs and new-certs), which Mono's SslStream validates against.
# Runs at the same time (several checkouts starting at once) wait for each other on <folder>/.lock.
# Needs the Debian packages openssl, ca-certificates and ca-certificates-mono (cert-sync).
set -euo pipefail

dir="${1:-/var/lib/telleno-stand-in/certs}"
mkdir -p "$dir"
cd "$dir"
exec 9>.lock
flock 9

if [ ! -s ca.crt ] || [ ! -s ca.key ]; then
    rm -f server.key server.crt server.pfx
    openssl req -x509 -newkey rsa:2048 -nodes -sha256 -days 3650 \
        -keyout ca.key -out ca.crt -subj "/CN=TelleNo stand-in local CA" \
        -addext "basicConstraints=critical,CA:TRUE" \
        -addext "keyUsage=critical,keyCertSign,cRLSign" 2>/dev/null
    echo "made the local CA: $dir/ca.crt"
fi

if [ ! -s server.pfx ] || [ ! -s server.crt ] || [ ! -s server.key ]; then
    cat > server.ext <<'EXT'
basicConstraints=CA:FALSE
keyUsage=critical,digitalSignature,keyEncipherment
extendedKeyUsage=serverAuth
subjectAltName=DNS:localhost,IP:127.0.0.1
EXT
    openssl req -newkey rsa:2048 -nodes -sha256 -keyout server.key -out server.csr -subj "/CN=localhost" 2>/dev/null
    openssl x509 -req -sha256 -days 825 -in server.csr -CA ca.crt -CAkey ca.key -set_serial "0x$(openssl rand -hex 8)" \
        -extfile server.ext -out server.crt 2>/dev/null
    # Mono reads PKCS#12 files with the older SHA1/3DES encryption (not OpenSSL 3's default AES one).
    openssl pkcs12 -export -in server.crt -inkey server.key -certfile ca.crt -name localhost \
        -certpbe PBE-SHA1-3DES -keypbe PBE-SHA1-3DES -macalg sha1 -passout pass: -out server.pfx
    rm -f server.csr server.ext
    echo "made the localhost certificate: $dir/server.pfx"
fi

if [ "$(id -u)" != 0 ]; then
    echo "make-cert.sh: run as root to make $dir/ca.crt trusted on this machine" >&2
    exit 1
fi
trusted=/usr/local/share/ca-certificates/telleno-stand-in-shared-ca.crt
if ! cmp -s ca.crt "$trusted"; then
    cp ca.crt "$trusted"
    update-ca-certificates >/dev/null
fi
# The whole bundle, never a single file: cert-sync also removes from Mono's stores what the file lacks.
cert-sync --quiet /etc/ssl/certs/ca-certificates.crt
echo "trusted on this machine: $trusted"
