#!/usr/bin/env bash
# Builds the page, then serves it on http://127.0.0.1:8080/ with the stand-in feed; Ctrl-C stops all.
cd "$(dirname "$0")" || exit 1
dotnet build src || exit 1
export RSS_FEED_URL="${RSS_FEED_URL:-http://127.0.0.1:8081/feed.xml}"
trap 'kill $(jobs -p) 2>/dev/null; wait' EXIT
trap 'exit 0' INT TERM
python3 -m http.server 8081 --bind 127.0.0.1 --directory stubs &
fastcgi-mono-server4 /applications=/:"$PWD/src" /socket=tcp:127.0.0.1:9000 &
nginx -p "$PWD/" -c nginx.conf &
wait
