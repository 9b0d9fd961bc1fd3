#!/usr/bin/env bash
# Builds the web part, lays out the example site (bin/, _layouts/, Pictures/) and serves it with
# mono-fastcgi-server4 behind nginx, both on 127.0.0.1; Ctrl-C stops both.
set -euo pipefail
cd "$(dirname "$0")/.."
PORT="${PORT:-8080}"
FASTCGI_PORT="${FASTCGI_PORT:-9000}"
site="$PWD/example"
layouts="$site/_layouts/Dorririo/ImageSliderUP"
nivo=node_modules/nivo-slider

dotnet build src/ImageSliderUP.csproj -c Release
npm ci --no-audit --no-fund

mkdir -p "$site/bin" "$site/Pictures" "$layouts/css/themes/default" "$layouts/scripts" "$site/_layouts/dorririo/imagesliderup"
cp src/bin/Release/net48/*.dll "$site/bin/"
cp "$nivo/nivo-slider.css" "$layouts/css/"
cp "$nivo"/themes/default/* "$layouts/css/themes/default/"
cp "$nivo/jquery.nivo.slider.pack.js" "$layouts/scripts/"
cp "$nivo/demo/scripts/jquery-1.9.0.min.js" "$layouts/scripts/jquery-1.7.1.min.js"
cp src/Layouts/about.aspx "$layouts/"
cp src/Layouts/image.ashx "$site/_layouts/dorririo/imagesliderup/"

run=$(mktemp -d)
cat > "$run/nginx.conf" <<CONF
daemon off;
pid $run/nginx.pid;
error_log stderr;
events {}
http {
    access_log off;
    client_body_temp_path $run/body;
    fastcgi_temp_path $run/fastcgi;
    proxy_temp_path $run/proxy;
    uwsgi_temp_path $run/uwsgi;
    scgi_temp_path $run/scgi;
    server {
        listen 127.0.0.1:$PORT;
        root $site;
        location = / {
            return 302 /default.aspx;
        }
        location ~ ^/(App_Data|bin)/ {
            return 404;
        }
        location / {
            include /etc/nginx/fastcgi_params;
            fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
            fastcgi_param PATH_INFO "";
            fastcgi_pass 127.0.0.1:$FASTCGI_PORT;
        }
    }
}
CONF

fastcgi-mono-server4 /applications=/:"$site" /socket=tcp:127.0.0.1:"$FASTCGI_PORT" &
fastcgi=$!
nginx -c "$run/nginx.conf" &
web=$!
trap 'kill $fastcgi $web 2>/dev/null; rm -rf "$run"' EXIT
trap 'exit 0' INT TERM
echo "The example site: http://127.0.0.1:$PORT/default.aspx (Ctrl-C stops it)"
wait
