#!/usr/bin/env bash
# Stand-in for the update server (updates.example): serves the folder given over HTTPS on
# 127.0.0.1:443 as updates.example and www.updates.example, with real 404s for missing files.
# It makes a throwaway CA and a server certificate for both names, has this machine (and Mono)
# trust the CA, points both names at 127.0.0.1 in /etc/hosts and starts the server in the
# background; a server started earlier by this script is stopped first. Needs root.
# Usage: start.sh FOLDER
set -e
root=$(cd "$1" && pwd)
state=/tmp/update-server
trusted=/usr/local/share/ca-certificates/update-server-test-ca.crt
mkdir -p "$state" && cd "$state"
if [ ! -f server.pem ] || [ ! -f "$trusted" ] || ! cmp -s ca.pem "$trusted"; then
  openssl req -x509 -newkey rsa:2048 -nodes -days 3650 -subj "/CN=update-server test CA" -keyout ca.key -out ca.pem 2>/dev/null
  openssl req -newkey rsa:2048 -nodes -subj "/CN=updates.example" -keyout server.key -out server.csr 2>/dev/null
  echo "subjectAltName=DNS:updates.example,DNS:www.updates.example" > ext
  openssl x509 -req -in server.csr -CA ca.pem -CAkey ca.key -CAcreateserial -days 3650 -extfile ext -out server.pem 2>/dev/null
  cp ca.pem "$trusted"
  update-ca-certificates >/dev/null 2>&1
fi
grep -q "^127.0.0.1 updates.example www.updates.example$" /etc/hosts || echo "127.0.0.1 updates.example www.updates.example" >> /etc/hosts
[ -f pid ] && kill "$(cat pid)" 2>/dev/null && sleep 0.5 || true
nohup python3 -c '
import functools, http.server, ssl, sys
handler = functools.partial(http.server.SimpleHTTPRequestHandler, directory=sys.argv[1])
httpd = http.server.ThreadingHTTPServer(("127.0.0.1", 443), handler)
context = ssl.SSLContext(ssl.PROTOCOL_TLS_SERVER)
context.load_cert_chain("server.pem", "server.key")
httpd.socket = context.wrap_socket(httpd.socket, server_side=True)
httpd.serve_forever()
' "$root" > log 2>&1 &
echo $! > pid
for i in $(seq 50); do
  (exec 3<>/dev/tcp/127.0.0.1/443) 2>/dev/null && exit 0
  sleep 0.1
done
echo "update server did not start, see $state/log" >&2
exit 1
