# What start-admin.sh and start-portal.sh share (sourced by both; they set ROOT, RUN, WEB, PORT and FCGI first).

# Stops the processes of the pid files named.
stop_pids() {
  for f in "$@"; do
    [ -f "$f" ] && kill "$(cat "$f")" 2>/dev/null || true
    rm -f "$f"
  done
}

# The web root of this run: the app's files copied (Mono's static file handler sends a symlink's own size) and its
# folders linked, but for the names given (the caller writes those itself).
fill_web_root() {
  for f in "$WEB"/* ; do
    case " $* " in *" $(basename "$f") "*) continue ;; esac
    if [ -d "$f" ]; then ln -sfn "$f" "$RUN/www/$(basename "$f")"; else cp --remove-destination "$f" "$RUN/www/"; fi
  done
}

# Mono's list of time zones lacks UTC and Etc/*: a UTC machine runs the app in Africa/Abidjan (UTC, no summer time).
set_mono_environment() {
  export MONO_IOMAP=all
  TZ="${TZ:-$(cat /etc/timezone 2>/dev/null)}"
  case "$TZ" in ""|UTC|Etc/*) TZ=Africa/Abidjan ;; esac
  export TZ
}

# nginx on 127.0.0.1:$PORT in front of fastcgi-mono-server4 on 127.0.0.1:$FCGI, with more lines for the server block ($1)
# and its location ($2); waits until Login.aspx answers and prints its URL.
serve() {
  USERLINE=""
  [ "$(id -u)" = "0" ] && USERLINE="user root;"
  cat > "$RUN/nginx.conf" <<CONF
$USERLINE
daemon off;
worker_processes 1;
pid $RUN/nginx.pid;
error_log $RUN/nginx-error.log;
events { worker_connections 64; }
http {
  access_log $RUN/access.log;
  client_body_temp_path $RUN/tmp/body;
  fastcgi_temp_path $RUN/tmp/fastcgi;
  proxy_temp_path $RUN/tmp/proxy;
  uwsgi_temp_path $RUN/tmp/uwsgi;
  scgi_temp_path $RUN/tmp/scgi;
  server {
    listen 127.0.0.1:$PORT;
    $1
    root $RUN/www;
    index Login.aspx;
    location / {
      $2
      include /etc/nginx/fastcgi_params;
      fastcgi_param PATH_INFO "";
      fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
      fastcgi_pass 127.0.0.1:$FCGI;
    }
  }
}
CONF
  setsid nginx -c "$RUN/nginx.conf" -p "$RUN" > "$RUN/nginx.log" 2>&1 &

  URL="http://127.0.0.1:$PORT/Login.aspx"
  for i in $(seq 1 120); do
    curl -s -o /dev/null -f "$URL" && break
    sleep 1
  done
  curl -s -o /dev/null -f "$URL" || { echo "the app does not answer; see $RUN/fastcgi.log"; exit 1; }
  echo "$URL"
}
