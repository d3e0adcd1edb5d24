#!/bin/bash
# Builds TelteZa and starts it all: MariaDB (scripts/db-setup.sh), the mail server (aiosmtpd on 127.0.0.1:2525),
# fastcgi-mono-server4 on 127.0.0.1:9000 and nginx on 127.0.0.1:8080. PIDs and logs go to .run/.
set -e
cd "$(dirname "$0")/.."
lcRoot="$(pwd)"; lcWeb="$lcRoot/web"; lcRun="$lcRoot/.run"; lcUrl="http://127.0.0.1:8080/TelteZa.ashx"
# The site's folders that GetInitSettings would make, for the jobs that write there before it is called
mkdir -p "$lcRun/tmp" "$lcWeb/bin" "$lcWeb/Download" "$lcWeb/Contract" "$lcWeb/pdfReports" "$lcWeb/Form10DB"
isRunning() { [ -f "$lcRun/$1.pid" ] && kill -0 "$(cat "$lcRun/$1.pid")" 2>/dev/null; }

# 1. Build, and copy TelteZa.dll, Stubs.dll and every dependency DLL into the site's bin folder
dotnet build TelteZa.csproj -c Release -p:CopyLocalLockFileAssemblies=true -nologo -v q
cp -f bin/Release/net48/*.dll "$lcWeb/bin/"

# 2. MariaDB with db/ and stubs/db/ loaded
bash scripts/db-setup.sh

# 3. Mail server (Debian's python3-aiosmtpd)
if ! isRunning smtp; then
    nohup /usr/bin/python3 -m aiosmtpd -n -l 127.0.0.1:2525 >"$lcRun/smtp.log" 2>&1 &
    echo $! >"$lcRun/smtp.pid"
fi

# 4. fastcgi-mono-server4 serving the web folder
export MONO_IOMAP=all
if ! isRunning fastcgi; then
    nohup fastcgi-mono-server4 /applications=/:"$lcWeb" /socket=tcp:127.0.0.1:9000 >"$lcRun/fastcgi.log" 2>&1 &
    echo $! >"$lcRun/fastcgi.pid"
fi

# 5. nginx in front of it
cat >"$lcRun/nginx.conf" <<CONF
worker_processes 1;
user root;
pid $lcRun/nginx.pid;
error_log $lcRun/nginx-error.log;
events { worker_connections 64; }
http {
    access_log $lcRun/nginx-access.log;
    client_body_temp_path $lcRun/tmp/body;
    fastcgi_temp_path $lcRun/tmp/fastcgi;
    proxy_temp_path $lcRun/tmp/proxy;
    uwsgi_temp_path $lcRun/tmp/uwsgi;
    scgi_temp_path $lcRun/tmp/scgi;
    client_max_body_size 50m;
    server {
        listen 127.0.0.1:8080;
        root $lcWeb;
        location / {
            fastcgi_pass 127.0.0.1:9000;
            include /etc/nginx/fastcgi_params;
            fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
            fastcgi_param PATH_INFO "";
        }
    }
}
CONF
[ "$(id -u)" = 0 ] || sed -i '/^user root;/d' "$lcRun/nginx.conf"
if ! isRunning nginx; then
    nginx -p "$lcRun" -e "$lcRun/nginx-error.log" -c "$lcRun/nginx.conf"
fi

# 6. Wait until the URL answers (the first request starts the ASP.NET application)
for lnI in $(seq 1 60); do
    if curl -sf -o /dev/null "$lcUrl?method=getFileName"; then
        echo "TelteZa is running: $lcUrl"
        exit 0
    fi
    sleep 1
done
echo "TelteZa did not answer at $lcUrl; see $lcRun/fastcgi.log and $lcRun/nginx-error.log" >&2
exit 1
