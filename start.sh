#!/usr/bin/env bash
# Builds the site, then starts in the background the blob server (Azurite), the ASP.NET host
# (fastcgi-mono-server4) and nginx serving the site on http://127.0.0.1:8080/; logs and data in .run/.
set -e
cd "$(dirname "$0")"
dotnet build src -nologo -v q
# The converter path that the page names runs Debian's ffmpeg.
mkdir -p src/ffmpeg && ln -sf /usr/bin/ffmpeg src/ffmpeg/ffmpeg.exe
R=$PWD/.run
mkdir -p "$R/blobs"
cat > "$R/nginx.conf" <<CONF
pid $R/nginx.pid; error_log $R/nginx.log;
events {}
http { access_log off; server { listen 127.0.0.1:8080; root $PWD/src;
  location / { fastcgi_pass 127.0.0.1:9000; include /etc/nginx/fastcgi_params;
    fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name; } } }
CONF
nohup azurite-blob --blobHost 127.0.0.1 --blobPort 10000 --location "$R/blobs" > "$R/azurite.log" 2>&1 &
nohup fastcgi-mono-server4 /applications=/:$PWD/src/ /socket=tcp:127.0.0.1:9000 > "$R/mono.log" 2>&1 &
nginx -c "$R/nginx.conf"
# The first request compiles the page; wait until it answers.
for i in $(seq 90); do curl -sf -o /dev/null http://127.0.0.1:8080/ && exit 0; sleep 2; done
echo "The site did not start; see .run/" >&2
exit 1
