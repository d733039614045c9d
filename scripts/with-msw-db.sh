#!/usr/bin/env bash
# Runs a command against a private MSW database: starts a PostgreSQL cluster in a temp folder on
# a loopback port, loads the SQL Server stand-in's compat.sql, db/*.sql and any extra files given
# in MSW_EXTRA_SQL (space separated), starts the stand-in (stubs/SqlServer) on another loopback
# port, starts a private CUPS server (cupsd on a unix socket in the temp folder) with two printers
# that print to /dev/null and a private Samba server (smbd on another loopback port) with one share
# for the backups, exports MSW_DB_ADDR, MSW_DB_NAME, MSW_DB_USER, MSW_DB_PASS, MSW_PG_PORT,
# MSW_DOC_PRINTER, MSW_LABEL_PRINTER, CUPS_SERVER and MSW_SHARE_HOST ("127.0.0.1:PORT"),
# MSW_SHARE_PATH, MSW_SHARE_USER, MSW_SHARE_PASS for the command, and stops all four afterwards.
# The stand-in must be built (Release) beforehand; smbd needs root, as CI runs.
# Usage: bash scripts/with-msw-db.sh <command> [args...]
set -u
top=$(cd "$(dirname "$0")/.." && pwd)
pgbin=/usr/lib/postgresql/15/bin

port_open() { (echo > /dev/tcp/127.0.0.1/$1) 2>/dev/null; }

free_port() {
  local p
  while :; do
    p=$(( 20000 + RANDOM % 12000 ))  # below the ephemeral range, which outgoing connections use
    port_open $p || { echo $p; return; }
  done
}

work=$(mktemp -d /tmp/msw-db.XXXXXX)
chmod 755 "$work"
as_pg() {
  if [ "$(id -u)" = 0 ]; then runuser -u postgres -- "$@"; else "$@"; fi
}
[ "$(id -u)" = 0 ] && chown postgres "$work"

pgport=$(free_port)
export MSW_PG_PORT=$pgport MSW_DB_NAME=MSW MSW_DB_USER=msw MSW_DB_PASS=msw-test-pass
standin_pid=
cupsd_pid=
smbd_pid=

cleanup() {
  [ -n "$standin_pid" ] && kill "$standin_pid" 2>/dev/null && wait "$standin_pid" 2>/dev/null
  [ -n "$cupsd_pid" ] && kill "$cupsd_pid" 2>/dev/null && wait "$cupsd_pid" 2>/dev/null
  [ -n "$smbd_pid" ] && kill "$smbd_pid" 2>/dev/null && wait "$smbd_pid" 2>/dev/null
  as_pg "$pgbin/pg_ctl" -D "$work/data" -m fast stop >/dev/null 2>&1
  rm -rf "$work"
}
trap cleanup EXIT

as_pg "$pgbin/initdb" -D "$work/data" -U postgres --auth-local=trust --auth-host=scram-sha-256 \
  -E UTF8 --locale=C.UTF-8 >"$work/initdb.log" 2>&1 || { cat "$work/initdb.log"; exit 1; }
as_pg "$pgbin/pg_ctl" -D "$work/data" -l "$work/pg.log" -w \
  -o "-p $pgport -k $work -c listen_addresses=127.0.0.1" start >/dev/null || { cat "$work/pg.log"; exit 1; }

psql_pg() { as_pg psql -X -q -v ON_ERROR_STOP=1 -h "$work" -p "$pgport" "$@"; }
psql_pg -U postgres -d postgres -c "create role $MSW_DB_USER login password '$MSW_DB_PASS'" \
  -c "create database \"$MSW_DB_NAME\" owner $MSW_DB_USER" || exit 1
psql_pg -U postgres -d "$MSW_DB_NAME" -c "alter database \"$MSW_DB_NAME\" set search_path = dbo, public" || exit 1
for f in "$top/stubs/SqlServer/compat.sql" "$top"/db/*.sql ${MSW_EXTRA_SQL:-}; do
  psql_pg -U "$MSW_DB_USER" -d "$MSW_DB_NAME" -f - < "$f" >/dev/null || { echo "loading $f failed"; exit 1; }
done

sqlport=$(free_port)
dotnet "$top/stubs/SqlServer/bin/Release/net10.0/SqlServer.dll" --port "$sqlport" \
  --pg-host 127.0.0.1 --pg-port "$pgport" >"$work/standin.log" 2>&1 &
standin_pid=$!
for _ in $(seq 1 100); do
  grep -q "listening on" "$work/standin.log" 2>/dev/null && break
  sleep 0.2
done
grep -q "listening on" "$work/standin.log" || { echo "the SQL Server stand-in did not start:"; cat "$work/standin.log"; exit 1; }
export MSW_DB_ADDR="127.0.0.1,$sqlport"
# Mono keeps the machine registry (the station GUID) here instead of its system folder.
export MONO_REGISTRY_PATH="$work/registry"

cups=$work/cups
mkdir -p "$cups/spool" "$cups/state"
printf '%s\n' "Listen $cups/cups.sock" "Browsing No" "DefaultAuthType None" \
  "<Policy default>" "<Limit All>" "Order deny,allow" "</Limit>" "</Policy>" >"$cups/cupsd.conf"
printf '%s\n' "ServerRoot $cups" "RequestRoot $cups/spool" "TempDir $cups/spool" "StateDir $cups/state" \
  "CacheDir $cups/state" "ErrorLog $cups/error_log" "AccessLog $cups/access_log" "PageLog $cups/page_log" \
  "FileDevice Yes" >"$cups/cups-files.conf"
/usr/sbin/cupsd -f -c "$cups/cupsd.conf" -s "$cups/cups-files.conf" &
cupsd_pid=$!
for _ in $(seq 1 100); do
  [ -S "$cups/cups.sock" ] && break
  sleep 0.1
done
export CUPS_SERVER=$cups/cups.sock MSW_DOC_PRINTER=MSW-Dokumenti MSW_LABEL_PRINTER=MSW-Nalepnice
for p in "$MSW_DOC_PRINTER" "$MSW_LABEL_PRINTER"; do
  /usr/sbin/lpadmin -h "$CUPS_SERVER" -p "$p" -v file:///dev/null -E || { echo "CUPS did not start:"; cat "$cups/error_log"; exit 1; }
done

smb=$work/samba
mkdir -p "$smb/private" "$smb/state" "$smb/cache" "$smb/lock" "$smb/pid" "$smb/share"
smbport=$(free_port)
export MSW_SHARE_HOST="127.0.0.1:$smbport" MSW_SHARE_PATH=kopije MSW_SHARE_USER=mswkopije MSW_SHARE_PASS=kopije-test-pass
printf '%s\n' "[global]" "server role = standalone server" "passdb backend = tdbsam" "private dir = $smb/private" \
  "state directory = $smb/state" "cache directory = $smb/cache" "lock directory = $smb/lock" "pid directory = $smb/pid" \
  "ncalrpc dir = $smb/ncalrpc" "log file = $smb/log" "interfaces = 127.0.0.1" "bind interfaces only = yes" \
  "smb ports = $smbport" "disable netbios = yes" "load printers = no" "disable spoolss = yes" \
  "[$MSW_SHARE_PATH]" "path = $smb/share" "read only = no" "valid users = $MSW_SHARE_USER" >"$smb/smb.conf"
id -u "$MSW_SHARE_USER" >/dev/null 2>&1 || useradd -M -s /usr/sbin/nologin "$MSW_SHARE_USER" || exit 1
chown "$MSW_SHARE_USER" "$smb/share"
printf '%s\n%s\n' "$MSW_SHARE_PASS" "$MSW_SHARE_PASS" | smbpasswd -c "$smb/smb.conf" -s -a "$MSW_SHARE_USER" >/dev/null || exit 1
/usr/sbin/smbd --foreground -s "$smb/smb.conf" </dev/null >"$smb/smbd.out" 2>&1 &
smbd_pid=$!
for _ in $(seq 1 100); do
  port_open $smbport && break
  sleep 0.1
done
port_open $smbport || { echo "Samba did not start:"; cat "$smb/smbd.out" "$smb/log" 2>/dev/null; exit 1; }

# The settings file goes under the user's documents folder: a private home keeps it here.
export HOME="$work/home"
mkdir -p "$HOME"

"$@"
rc=$?
if [ $rc -ne 0 ] && [ -n "${MSW_SHOW_LOGS:-}" ]; then tail -50 "$work/standin.log"; fi
exit $rc
