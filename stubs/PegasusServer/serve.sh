# Sourced by start.sh and test.sh (from the repository root, after the build): starts the
# timesheet server stand-in on localhost (HTTP 80, HTTPS 443) in the background and stops it when
# the calling script ends. Its self-signed certificate is made once in .cert/, and this process
# and its children trust it through SSL_CERT_FILE. Where the caller sets server_state to a file, the
# server keeps its sessions and entries there from one run to the next.
mkdir -p .cert
if [ ! -f .cert/localhost.pem ]; then
    openssl req -x509 -newkey rsa:2048 -nodes -days 3650 -subj /CN=localhost \
        -addext "subjectAltName=DNS:localhost,IP:127.0.0.1,IP:::1" \
        -keyout .cert/localhost.key -out .cert/localhost.pem 2>/dev/null
fi
cat /etc/ssl/certs/ca-certificates.crt .cert/localhost.pem > .cert/bundle.pem
export SSL_CERT_FILE="$PWD/.cert/bundle.pem"
dotnet stubs/PegasusServer/bin/Debug/net10.0/PegasusServer.dll .cert/localhost.pem .cert/localhost.key ${server_state:-} > .cert/server.log 2>&1 &
server_pid=$!
trap 'kill $server_pid 2>/dev/null' EXIT
for _ in $(seq 100); do
    curl -sfI --cacert .cert/localhost.pem https://localhost/Pegasus/pegasus.php >/dev/null 2>&1 && break
    kill -0 $server_pid 2>/dev/null || { cat .cert/server.log >&2; exit 1; }
    sleep 0.2
done
