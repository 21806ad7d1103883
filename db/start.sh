#!/usr/bin/env bash
# Starts moto's DynamoDB server on the address of the setting dynamodb.url when nothing answers there,
# then creates the tables (db/schema.py).
cd "$(dirname "$0")/.."
url=${GAME_DYNAMODB_URL:-$(sed -n 's/^dynamodb.url=//p' resources/settings.ini)}
hostport=${url#*://}; host=${hostport%:*}; port=${hostport##*:}
if ! curl -s -o /dev/null "$url"; then
  nohup moto_server -H "$host" -p "$port" > /tmp/moto_server.log 2>&1 &
  for _ in $(seq 50); do curl -s -o /dev/null "$url" && break; sleep 0.2; done
fi
python3 db/schema.py
