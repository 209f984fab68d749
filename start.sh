#!/bin/bash
# Starts the site: the SMTP sink, fastcgi-mono-server4 and nginx on 127.0.0.1, in the foreground.
# Ctrl-C ends them all. Settings: PORT (8080), FASTCGI_PORT (9000), POI_DATA_DIR (the database
# folder, src/App_Data), MAIL_DIR (where sent mail lands, ./mail). SMTP is on 127.0.0.1:2525 (Web.config).
set -e
ROOT="$(cd "$(dirname "$0")" && pwd)"
PORT="${PORT:-8080}"
FASTCGI_PORT="${FASTCGI_PORT:-9000}"
MAIL_DIR="${MAIL_DIR:-$ROOT/mail}"
RUN_DIR="$(mktemp -d)"
export POI_DATA_DIR="${POI_DATA_DIR:-$ROOT/src/App_Data}"

[ -f "$ROOT/src/bin/DrateNo.ZENMEZO.ProofOfIdea.dll" ] || dotnet build "$ROOT/src/ProofOfIdea.csproj" -nologo -v q

mkdir -p "$MAIL_DIR"/{cur,new,tmp} "$RUN_DIR/logs"
cat > "$RUN_DIR/nginx.conf" <<CONF
daemon off;
pid $RUN_DIR/nginx.pid;
error_log $RUN_DIR/logs/error.log;
events { worker_connections 64; }
http {
    access_log off;
    client_body_temp_path $RUN_DIR/body;
    fastcgi_temp_path $RUN_DIR/fastcgi;
    client_max_body_size 20m;
    server {
        listen 127.0.0.1:$PORT;
        root $ROOT/src;
        location / {
            include /etc/nginx/fastcgi_params;
            fastcgi_param PATH_INFO "";
            fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
            fastcgi_pass 127.0.0.1:$FASTCGI_PORT;
        }
    }
}
CONF

trap 'kill $(jobs -p) 2>/dev/null; wait; rm -rf "$RUN_DIR"' EXIT INT TERM
/usr/bin/python3 -m aiosmtpd -n -l 127.0.0.1:2525 -c aiosmtpd.handlers.Mailbox "$MAIL_DIR" &
fastcgi-mono-server4 /applications=/:"$ROOT/src" /socket=tcp:127.0.0.1:"$FASTCGI_PORT" /printlog=False &
nginx -p "$RUN_DIR" -c "$RUN_DIR/nginx.conf" &
echo "ZENMEZO Proof of Idea: http://127.0.0.1:$PORT/"
wait
