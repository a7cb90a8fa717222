#!/usr/bin/env bash
# Starts the back end: builds, makes the database from schema.sql when it is absent, then runs
# fastcgi-mono-server4 for the site src/ behind nginx on 127.0.0.1:$PORT (FastCGI on $FASTCGI_PORT).
set -euo pipefail
cd "$(dirname "$0")"
PORT=${PORT:-8080}
FASTCGI_PORT=${FASTCGI_PORT:-9000}
export MONO_IOMAP=all
dotnet build src
[ -f src/App_Data/midalia.db ] || sqlite3 src/App_Data/midalia.db < src/App_Data/schema.sql
run=$(mktemp -d)
cat > "$run/nginx.conf" <<CONF
daemon off;
pid $run/nginx.pid;
error_log $run/error.log;
events {}
http {
  access_log off;
  client_body_temp_path $run/body;
  fastcgi_temp_path $run/fastcgi;
  server {
    listen 127.0.0.1:$PORT;
    root $PWD/src;
    location / {
      include /etc/nginx/fastcgi_params;
      fastcgi_param PATH_INFO "";
      fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
      fastcgi_pass 127.0.0.1:$FASTCGI_PORT;
    }
  }
}
CONF
fastcgi-mono-server4 /applications=/:"$PWD/src" /socket=tcp:127.0.0.1:"$FASTCGI_PORT" &
trap 'kill $!' EXIT
nginx -e "$run/error.log" -c "$run/nginx.conf"
