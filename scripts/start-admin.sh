#!/bin/bash
# Starts the admin web app (001_MelriRa): MariaDB with the database (created from db/AS3.sql when
# missing, one admin user seeded), the build, fastcgi-mono-server4 and nginx on 127.0.0.1; prints the URL.
#   bash scripts/start-admin.sh          start (servers keep running in the background)
#   bash scripts/start-admin.sh stop     stop the servers this script started
# Settings (environment): AS3_DB (database, default AS3), ADMIN_PORT (http, default 8081),
# ADMIN_SMTP=0 / ADMIN_BILLING=0 (no SMTP / billing stand-in), ADMIN_FCGI_PORT (default 9081), ADMIN_HTTPS_PORT (https with a self-signed certificate, default 8443), ADMIN_RUN (scratch folder), SKIP_BUILD=1 (use the existing build).
# Seeded user: admin / Start#2026 (SHA1 as Login.aspx hashes it); a company row and one project.
set -e
ROOT="$(cd "$(dirname "$0")/.." && pwd)"
DB="${AS3_DB:-AS3}"
PORT="${ADMIN_PORT:-8081}"
FCGI="${ADMIN_FCGI_PORT:-9081}"
HTTPS_PORT="${ADMIN_HTTPS_PORT:-8443}"
RUN="${ADMIN_RUN:-/tmp/as3-admin-$PORT}"
WEB="$ROOT/001_MelriRa/web"

stop() {
  for f in "$RUN/nginx.pid" "$RUN/fastcgi.pid" "$RUN/smtp.pid" "$RUN/billing.pid"; do
    [ -f "$f" ] && kill "$(cat "$f")" 2>/dev/null || true
    rm -f "$f"
  done
}
if [ "$1" = "stop" ]; then stop; exit 0; fi

bash "$ROOT/scripts/db-up.sh" "$DB"
HASH=$(printf '%s' 'Start#2026' | sha1sum | cut -d' ' -f1 | tr a-f A-F)
mysql -h127.0.0.1 -uas3 -pas3 "$DB" <<SQL
INSERT INTO tblUser (Username, Password, FirstName, LastName, Alias, eMail, IsAdministrator, ViewAndModify, Tools,
  IsActive, CreateKeys, Reports, Language, DateFormat, AllProjects, SessionTimeout, PasswordUpdatedDate, Metrics,
  CreateAddressOrReseller, DeactivateLicenseUsage, DisplayFieldsWASRequest, DisplayFieldsWASActivation)
SELECT 'admin', '$HASH', 'Admin', 'User', 'admin', 'admin@mail.local', 1, 1, 1, 1, 1, 1, 'english', 'YYYY-MM-DD', 1, 30, NOW(), 1, 1, 1,
  '100;38;45;47;46;85;68;69;39;493;496;492', '39;35;37;36;46;85;70;89;492;203;38;45'
FROM DUAL WHERE NOT EXISTS (SELECT 1 FROM tblUser WHERE Username = 'admin');
INSERT INTO tblCompanyInformation (CompanyName, PasswordExpiryPeriod, TwoFactorAuth, CreatedBy)
SELECT 'Local company', 0, 0, 'start-admin' FROM DUAL WHERE NOT EXISTS (SELECT 1 FROM tblCompanyInformation);
INSERT INTO tblProject (Projectname, Projectdesc, Active)
SELECT 'DemoProject', 'Demo project', 1 FROM DUAL WHERE NOT EXISTS (SELECT 1 FROM tblProject);
SQL

if [ "$SKIP_BUILD" != "1" ]; then
  dotnet build "$ROOT/stubs/SmtpSink/SmtpSink.csproj" > /dev/null 2>&1
  dotnet build "$ROOT/stubs/Billing/Billing.csproj" > /dev/null 2>&1
  dotnet build "$ROOT/001_MelriRa/MelriRa.csproj" 2>&1 | grep -E " error |Build succeeded" | sort -u | head -20
  [ -f "$WEB/bin/MelriRa.dll" ] || { echo "build failed"; exit 1; }
fi

# The web root of this run: the app's files copied (Mono's static file handler sends a symlink's own size) and its
# folders linked; pagecontent entry by entry, so that the session folders of pagecontent/UserDirectories, the uploaded
# logo (pagecontent/img) and the settings the app writes stay in the run folder (kept from an earlier start);
# web.config with this run's database.
stop
mkdir -p "$RUN/www/pagecontent/img" "$RUN/tmp"
for f in "$WEB"/* ; do
  case "$(basename "$f")" in web.config|pagecontent) ;; *)
    if [ -d "$f" ]; then ln -sfn "$f" "$RUN/www/$(basename "$f")"; else cp --remove-destination "$f" "$RUN/www/"; fi ;; esac
done
for f in "$WEB"/pagecontent/* ; do
  t="$RUN/www/pagecontent/$(basename "$f")"
  if [ -d "$f" ]; then ln -sfn "$f" "$t"; elif [ -L "$t" ] || [ ! -e "$t" ]; then cp --remove-destination "$f" "$t"; fi
done
sed "s/Database=AS3;/Database=$DB;/" "$WEB/web.config" > "$RUN/www/web.config"

export MONO_IOMAP=all
# Mono's list of time zones lacks UTC and Etc/*: a UTC machine runs the app in Africa/Abidjan (UTC, no summer time).
TZ="${TZ:-$(cat /etc/timezone 2>/dev/null)}"
case "$TZ" in ""|UTC|Etc/*) TZ=Africa/Abidjan ;; esac
export TZ
# The SMTP stand-in of EmailSettings.xml (127.0.0.1:2525) keeps the mails in $RUN/mail (ADMIN_SMTP=0: not started).
if [ "$ADMIN_SMTP" != "0" ]; then
  setsid mono "$ROOT/stubs/SmtpSink/bin/Debug/net48/SmtpSink.exe" 2525 "$RUN/mail" > "$RUN/smtp.log" 2>&1 &
  echo $! > "$RUN/smtp.pid"
fi
# The billing stand-in of the subscription pages (web.config CleverBridgeUrl) (ADMIN_BILLING=0: not started).
if [ "$ADMIN_BILLING" != "0" ]; then
  setsid mono "$ROOT/stubs/Billing/bin/Debug/net48/Billing.exe" http://127.0.0.1:48195/ "$RUN/billing.json" as3billing 'billing#local' \
    > "$RUN/billing.log" 2>&1 &
  echo $! > "$RUN/billing.pid"
fi
setsid fastcgi-mono-server4 /applications=/:"$RUN/www" /socket=tcp:127.0.0.1:"$FCGI" > "$RUN/fastcgi.log" 2>&1 &
echo $! > "$RUN/fastcgi.pid"

# ChkLic.aspx answers client software only over HTTPS.
[ -f "$RUN/cert.pem" ] || openssl req -x509 -newkey rsa:2048 -nodes -keyout "$RUN/key.pem" -out "$RUN/cert.pem" \
  -days 30 -subj /CN=127.0.0.1 > /dev/null 2>&1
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
    listen 127.0.0.1:$HTTPS_PORT ssl;
    ssl_certificate $RUN/cert.pem;
    ssl_certificate_key $RUN/key.pem;
    root $RUN/www;
    index Login.aspx;
    location / {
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
