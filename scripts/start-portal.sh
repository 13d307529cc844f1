#!/bin/bash
# Starts the customer portal (BririFen): MariaDB with the database (created from db/AS3.sql when missing; the portal's
# English texts and settings row from BririFen/seed/cp-texts.sql), the build, the register-server stand-in (always refuses),
# the SMTP stand-in (mails stored as files in $PORTAL_RUN/mail), fastcgi-mono-server4 and nginx on 127.0.0.1; prints the URL.
#   bash scripts/start-portal.sh          start (servers keep running in the background)
#   bash scripts/start-portal.sh stop     stop the servers this script started
# Settings (environment): AS3_DB (database, default AS3), PORTAL_PORT (http, default 8082), PORTAL_FCGI_PORT (default 9082),
# PORTAL_SMTP_PORT (default 2526), PORTAL_REG_PORT (register server, default 8095), PORTAL_RUN (scratch folder), SKIP_BUILD=1,
# PORTAL_SSO_HOST (the setting HostingIdSSO: requests whose URL holds it are the single sign-on host's; default empty = none).
set -e
ROOT="$(cd "$(dirname "$0")/.." && pwd)"
DB="${AS3_DB:-AS3}"
PORT="${PORTAL_PORT:-8082}"
FCGI="${PORTAL_FCGI_PORT:-9082}"
SMTP="${PORTAL_SMTP_PORT:-2526}"
REG="${PORTAL_REG_PORT:-8095}"
RUN="${PORTAL_RUN:-/tmp/as3-portal-$PORT}"
WEB="$ROOT/BririFen/web"

. "$ROOT/scripts/host.sh"

stop() { stop_pids "$RUN/watch.pid" "$RUN/nginx.pid" "$RUN/fastcgi.pid" "$RUN/smtp.pid" "$RUN/register.pid"; }
if [ "$1" = "stop" ]; then stop; exit 0; fi

bash "$ROOT/scripts/db-up.sh" "$DB"
mysql -h127.0.0.1 -uas3 -pas3 "$DB" < "$ROOT/BririFen/seed/cp-texts.sql"

if [ "$SKIP_BUILD" != "1" ]; then
  for p in BririFen/BririFen.csproj stubs/SmtpSink/SmtpSink.csproj stubs/RegisterServer/RegisterServer.csproj; do
    dotnet build "$ROOT/$p" 2>&1 | grep -E " error |Build succeeded" | sort -u | head -20
  done
  [ -f "$WEB/bin/BririFen.dll" ] || { echo "build failed"; exit 1; }
fi

stop
mkdir -p "$RUN/www" "$RUN/tmp" "$RUN/mail" "$RUN/home"
# The SMTP stand-in's certificate (the portal always mails over SSL); Mono trusts it through the HOME of this run only.
if [ ! -f "$RUN/smtp.pfx" ]; then
  openssl req -x509 -newkey rsa:2048 -nodes -keyout "$RUN/smtp.key" -out "$RUN/smtp.crt" -days 3650 -subj "/CN=127.0.0.1" \
    -addext "subjectAltName=IP:127.0.0.1" 2>/dev/null
  openssl pkcs12 -export -out "$RUN/smtp.pfx" -inkey "$RUN/smtp.key" -in "$RUN/smtp.crt" -passout pass:sink \
    -keypbe PBE-SHA1-3DES -certpbe PBE-SHA1-3DES -macalg sha1
  HOME="$RUN/home" cert-sync --user "$RUN/smtp.crt" > /dev/null
fi
setsid mono "$ROOT/stubs/SmtpSink/bin/Debug/net48/SmtpSink.exe" "$SMTP" "$RUN/mail" "$RUN/smtp.pfx" sink > "$RUN/smtp.log" 2>&1 &
echo $! > "$RUN/smtp.pid"
setsid mono "$ROOT/stubs/RegisterServer/bin/Debug/net48/RegisterServer.exe" "http://127.0.0.1:$REG/00000000/" > "$RUN/register.log" 2>&1 &
echo $! > "$RUN/register.pid"

# The web root of this run (host.sh); web.config and the mail settings with this run's database and ports.
fill_web_root web.config EmailSettings App_Data
mkdir -p "$RUN/www/EmailSettings" "$RUN/www/App_Data"
sed "s/<SMTPPort>[0-9]*</<SMTPPort>$SMTP</" "$WEB/EmailSettings/EmailSettings.xml" > "$RUN/www/EmailSettings/EmailSettings.xml"
sed -e "s/Database=AS3;/Database=$DB;/" -e "s#key=\"HostingIdSSO\" value=\"\"#key=\"HostingIdSSO\" value=\"${PORTAL_SSO_HOST:-}\"#" -e "s#http://127.0.0.1:8093/#http://127.0.0.1:$REG/#" -e "s#127.0.0.1:8082/#127.0.0.1:$PORT/#" \
  "$WEB/web.config" > "$RUN/www/web.config"

set_mono_environment
fastcgi() {
  HOME="$RUN/home" setsid fastcgi-mono-server4 /applications=/:"$RUN/www" /socket=tcp:127.0.0.1:"$FCGI" >> "$RUN/fastcgi.log" 2>&1 &
  echo $! > "$RUN/fastcgi.pid"
}
: > "$RUN/fastcgi.log"
fastcgi
# The admin app restarts the portal by creating or deleting bin/restartme.txt (IIS restarts an app on any change in bin);
# fastcgi-mono-server4 restarts only on *.dll changes, so the host is restarted here when the marker changes.
(
  marker() { [ -e "$WEB/bin/restartme.txt" ] && echo 1 || echo 0; }
  last=$(marker)
  while sleep 2; do
    [ "$(marker)" = "$last" ] && continue
    last=$(marker)
    pid=$(cat "$RUN/fastcgi.pid")
    kill "$pid" || true
    while kill -0 "$pid" 2> /dev/null; do sleep 0.2; done
    fastcgi
  done
) > /dev/null 2>&1 &
echo $! > "$RUN/watch.pid"

# Extensionless URLs (the code redirects to "Login", "ResetPassword?..", "AccountConfirm?..") are served by their .aspx page.
serve "" 'if (-f $request_filename.aspx) { rewrite ^(.*)$ $1.aspx last; }'
