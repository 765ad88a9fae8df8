#!/usr/bin/env bash
# Starts the RoomMate web app: builds it if needed, then runs Mono's fastcgi-mono-server4 (site root 009_RoomMateWeb)
# behind nginx, both on 127.0.0.1, in the foreground until Ctrl-C.
# Needs Debian's mono-runtime, mono-devel, mono-fastcgi-server4, nginx-light, libmono-microsoft-web-infrastructure1.0-cil, libsqlite3-0.
# ROOMMATE_PORT: the web port (default 8080); ROOMMATE_FASTCGI_PORT: the fastcgi port (default ROOMMATE_PORT + 1000).
set -euo pipefail
cd "$(dirname "$0")"
port="${ROOMMATE_PORT:-8080}"
fastcgi_port="${ROOMMATE_FASTCGI_PORT:-$((port + 1000))}"
site="$PWD/009_RoomMateWeb"

dotnet build 009_RoomMateWeb/RoomMate.Web.csproj -nologo -v q
mkdir -p "$site/App_Data"

tmp="$(mktemp -d)"
chmod 755 "$tmp"
cat > "$tmp/nginx.conf" <<EOF
worker_processes 1;
pid $tmp/nginx.pid;
error_log stderr;
events { worker_connections 256; }
http {
  access_log off;
  client_max_body_size 20m;
  client_body_temp_path $tmp/body;
  fastcgi_temp_path $tmp/fastcgi;
  proxy_temp_path $tmp/proxy;
  uwsgi_temp_path $tmp/uwsgi;
  scgi_temp_path $tmp/scgi;
  server {
    listen 127.0.0.1:$port;
    root $site;
    location ~* ^/(bin|obj|src|App_Data)(/|\$) { return 404; }
    location / {
      include /etc/nginx/fastcgi_params;
      fastcgi_param PATH_INFO "";
      fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
      fastcgi_pass 127.0.0.1:$fastcgi_port;
    }
  }
}
EOF

pids=()
stop() {
  trap - INT TERM EXIT
  for pid in "${pids[@]}"; do kill "$pid" 2>/dev/null || true; done
  wait 2>/dev/null || true
  rm -rf "$tmp"
}
trap stop INT TERM EXIT

(cd "$site" && exec /usr/bin/fastcgi-mono-server4 --applications="/:$site" --socket="tcp:127.0.0.1:$fastcgi_port" --printlog --loglevels=Standard) &
pids+=($!)
/usr/sbin/nginx -e stderr -p "$tmp" -c "$tmp/nginx.conf" -g 'daemon off;' &
pids+=($!)

echo "RoomMate: http://127.0.0.1:$port/ (Ctrl-C stops)"
wait -n || true
