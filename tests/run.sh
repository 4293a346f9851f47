#!/usr/bin/env bash
# Starts the page with ./start.sh on a copy of stubs/feed.xml and checks what http://127.0.0.1:8080/ shows.
cd "$(dirname "$0")/.." || exit 1
feed=$(mktemp -d)
cp stubs/feed.xml "$feed/"
python3 -m http.server 8082 --bind 127.0.0.1 --directory "$feed" > /dev/null 2>&1 &
RSS_FEED_URL=http://127.0.0.1:8082/feed.xml ./start.sh > "$feed/start.log" 2>&1 &
trap 'kill %1 %2; wait; rm -rf "$feed"' EXIT
for i in $(seq 120); do curl -sf http://127.0.0.1:8080/ > /dev/null && break; sleep 1; done
passed=0 failed=0
check() { # name, text that the page must (or with !, must not) show
  page=$(curl -s http://127.0.0.1:8080/)
  if [ "$2" = ! ]; then ! grep -qF -- "$3" <<< "$page"; else grep -qF -- "$2" <<< "$page"; fi &&
    { passed=$((passed + 1)); } || { failed=$((failed + 1)); echo "FAIL: $1"; }
}
check "channel title" "<h1>Stand-in News</h1>"
check "item link and title" '<a href="http://127.0.0.1:8081/first">First item</a>'
check "bare tag escaped" '<a href="http://127.0.0.1:8081/second">Line&lt;br&gt;break</a>'
check "tag in two-line description escaped" "description&lt;br&gt;over"
check "CDATA item" '<a href="http://127.0.0.1:8081/third">Third item</a>'
check "no CDATA text" ! "CDATA"
: > "$feed/feed.xml"
check "empty feed" "RSS Feed is empty."
echo "<rss><<" > "$feed/feed.xml"
check "error details encoded" "&lt;"
rm "$feed/feed.xml"
check "missing feed" "Could not retrieve RSS Feed."
check "no stack trace" ! " at System."
echo "$passed passed, $failed failed"
[ "$failed" = 0 ]
