#!/bin/bash
# Starts the admin web app (MelriRa): MariaDB with the database (created from db/AS3.sql when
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
WEB="$ROOT/MelriRa/web"
. "$ROOT/scripts/host.sh"

stop() { stop_pids "$RUN/nginx.pid" "$RUN/fastcgi.pid" "$RUN/smtp.pid" "$RUN/billing.pid"; }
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
  dotnet build "$ROOT/MelriRa/MelriRa.csproj" 2>&1 | grep -E " error |Build succeeded" | sort -u | head -20
  [ -f "$WEB/bin/MelriRa.dll" ] || { echo "build failed"; exit 1; }
fi

# The web root of this run (host.sh); pagecontent entry by entry, so that the session folders of pagecontent/UserDirectories,
# the uploaded logo (pagecontent/img) and the settings the app writes stay in the run folder (kept from an earlier start);
# web.config with this run's database.
stop
mkdir -p "$RUN/www/pagecontent/img" "$RUN/tmp"
fill_web_root web.config pagecontent
for f in "$WEB"/pagecontent/* ; do
  t="$RUN/www/pagecontent/$(basename "$f")"
  if [ -d "$f" ]; then ln -sfn "$f" "$t"; elif [ -L "$t" ] || [ ! -e "$t" ]; then cp --remove-destination "$f" "$t"; fi
done
sed "s/Database=AS3;/Database=$DB;/" "$WEB/web.config" > "$RUN/www/web.config"

set_mono_environment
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
serve "listen 127.0.0.1:$HTTPS_PORT ssl; ssl_certificate $RUN/cert.pem; ssl_certificate_key $RUN/key.pem;" ""
