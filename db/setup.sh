#!/usr/bin/env bash
# Starts the local PostgreSQL cluster, creates the role and database the program's config names
# (auditanet / auditanet on 127.0.0.1:5432) and applies the schema files of this folder in order.
set -euo pipefail
cd "$(dirname "$0")"
ver=$(ls /usr/lib/postgresql | sort -n | tail -1)
if ! pg_lsclusters -h | grep -q online; then
  pg_lsclusters -h | grep -q "^$ver main" || pg_createcluster "$ver" main >/dev/null
  pg_ctlcluster "$ver" main start
fi
psql_su() { su postgres -c "psql -v ON_ERROR_STOP=1 -qAt $*"; }
psql_su "-c \"SELECT 1 FROM pg_roles WHERE rolname='auditanet'\"" | grep -q 1 \
  || psql_su "-c \"CREATE ROLE auditanet LOGIN PASSWORD 'auditanet'\""
psql_su "-c \"SELECT 1 FROM pg_database WHERE datname='auditanet'\"" | grep -q 1 \
  || psql_su "-c \"CREATE DATABASE auditanet OWNER auditanet\""
for f in *.sql; do
  [ -e "$f" ] || continue
  PGPASSWORD=auditanet psql -v ON_ERROR_STOP=1 -q -h 127.0.0.1 -U auditanet -d auditanet -f "$f"
done
