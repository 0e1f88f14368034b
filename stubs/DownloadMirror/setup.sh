#!/usr/bin/env bash
# Setup for the download mirror stand-in (mirror.py), for tests and runs only: makes a CA and a
# server certificate for downloadmirror.intel.com in the given folder, trusts the CA for Mono in
# the current user's store (cert-sync --user) and maps the name to this machine in /etc/hosts.
# Usage: setup.sh <certificate folder>
set -euo pipefail
dir=$1
mkdir -p "$dir"
cd "$dir"
if [ ! -f server.crt ]; then
  openssl req -x509 -newkey rsa:2048 -nodes -keyout ca.key -out ca.crt -days 30 -subj "/CN=DSA test mirror CA $(date +%s)" 2>/dev/null
  openssl req -newkey rsa:2048 -nodes -keyout server.key -out server.csr -subj "/CN=downloadmirror.intel.com" 2>/dev/null
  printf 'subjectAltName=DNS:downloadmirror.intel.com\n' > san.ext
  openssl x509 -req -in server.csr -CA ca.crt -CAkey ca.key -CAcreateserial -out server.crt -days 30 -extfile san.ext 2>/dev/null
fi
cert-sync --user ca.crt >/dev/null
grep -q ' downloadmirror.intel.com$' /etc/hosts || echo '127.0.0.1 downloadmirror.intel.com' >> /etc/hosts
