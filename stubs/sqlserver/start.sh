#!/usr/bin/env bash
# Starts PostgreSQL and the SQL Server stand-in (tds_server.py, on 127.0.0.1:1433), creates the
# databases acloud and evvedor from sql/ and the data beside this file when they don't exist yet,
# and registers this machine's MAC addresses as terminals of shop 0001.
set -e
here=$(cd "$(dirname "$0")" && pwd)
root=$(cd "$here/../.." && pwd)

version=$(pg_lsclusters -h | awk 'NR == 1 { print $1 }')
pg_ctlcluster "$version" main status > /dev/null 2>&1 || pg_ctlcluster "$version" main start
user=$(id -un)
runuser -u postgres -- psql -tAc "SELECT 1 FROM pg_roles WHERE rolname = '$user'" | grep -q 1 \
  || runuser -u postgres -- createuser -s "$user"

/usr/bin/python3 "$here/tds_server.py" --load acloud "$root/sql/acloud.sql" "$here/acloud_data.sql"
/usr/bin/python3 "$here/tds_server.py" --load evvedor "$root/sql/evvedor.sql" "$here/evvedor_data.sql"

for mac in $(cat /sys/class/net/*/address | tr -d ':' | tr a-f A-F | grep -v '^0*$' | sort -u); do
  psql -q -d acloud -v mac="$mac" <<'SQL'
INSERT INTO 端末テーブル
SELECT :'mac', 店舗コード, 接続文字列, type, project_id, private_key_id, private_key, client_email, client_id,
       auth_uri, token_uri, auth_provider_x509_cert_url, client_x509_cert_url
FROM 端末テーブル WHERE MACアドレス = '000000000000'
ON CONFLICT DO NOTHING;
SQL
done

if ! (exec 3<> /dev/tcp/127.0.0.1/1433) 2> /dev/null; then
  nohup /usr/bin/python3 "$here/tds_server.py" > "$here/tds_server.log" 2>&1 &
  for _ in $(seq 50); do
    (exec 3<> /dev/tcp/127.0.0.1/1433) 2> /dev/null && break
    sleep 0.2
  done
fi
