#!/usr/bin/env bash
# Stand-in for the SQL Anywhere server and the product's installer: starts PostgreSQL on this machine and registers
# the installation (the ODBC data source LXSYDSN, the registry values, the databases, the logins and sample rows).
# It runs again cleanly where it already ran. Run it as root.
set -euo pipefail
here=$(cd "$(dirname "$0")" && pwd)
server=/var/lib/tallatix/server
login='LxLogin!'

version=$(ls /usr/lib/postgresql | sort -n | tail -n 1)
pg_lsclusters -h | grep -q "^$version main" || pg_createcluster "$version" main >/dev/null
pg_ctlcluster "$version" main status >/dev/null || pg_ctlcluster "$version" main start

odbcinst -i -s -l -r >/dev/null <<INI
[LXSYDSN]
Driver = PostgreSQL Unicode
Servername = localhost
Port = 5432
Database = LXOffice
INI

# Mono keeps HKEY_LOCAL_MACHINE in folders of lower-case key names, with the values in values.xml.
registry() {
    local key="/etc/mono/registry/LocalMachine/software/tallatix/$1" pair
    shift
    mkdir -p "$key"
    { echo '<values>'
      for pair in "$@"; do echo "<value name=\"${pair%%=*}\" type=\"string\">${pair#*=}</value>"; done
      echo '</values>'; } > "$key/values.xml"
}
# The installation's key for Encryption.EncodeString, new at each setup.
key=$(head -c 16 /dev/urandom | base64)
registry '' EncodeKey="$key"
registry 'tallatix professional' DSN=LXSYDSN EngineName=localhost
registry 'tallatix professional/verzeichnisse' Datenbank=/var/lib/tallatix/db DatenbankServerPfad=$server \
    Hilfe=/opt/tallatix/help HTML=/opt/tallatix/html Formulare=/opt/tallatix/forms

as_postgres() { PGOPTIONS='-c client_min_messages=warning' runuser -u postgres -- psql -X -q -v ON_ERROR_STOP=1 "$@"; }
as_postgres <<'SQL'
DROP DATABASE IF EXISTS "LXOffice" WITH (FORCE);
DROP DATABASE IF EXISTS "F1" WITH (FORCE);
DROP DATABASE IF EXISTS "F2" WITH (FORCE);
DROP ROLE IF EXISTS "_login_", "U0", "U1", "U2";
CREATE DATABASE "LXOffice";
CREATE DATABASE "F1";
CREATE DATABASE "F2";
SQL

mkdir -p "$server"
# Passwords as the product derives them: a login's is Encryption.EncodeString of the plain one, a user row's is that
# in LxEncrDecr's scheme, and lxoffice.dd holds _login_'s plain password in LxEncrDecr's scheme.
cat "$here/../src/Tallatix.Pro.Persistence.GlobalEntities/GlobalDatabase.sql" - <<'SQL' |
CREATE EXTENSION pgcrypto;
SET tallatix.key = :'key';
CREATE FUNCTION pg_temp.encode_string(plain text) RETURNS text LANGUAGE sql
    AS $$ SELECT encode(encrypt(convert_to(plain, 'UTF8'), decode(current_setting('tallatix.key'), 'base64'), 'aes'), 'base64') $$;
CREATE FUNCTION pg_temp.lx(plain text) RETURNS text LANGUAGE sql
    AS $$ SELECT 'LX' || upper(encode(convert_to(reverse(plain), 'UTF8'), 'hex')) $$;

CREATE TEMP TABLE Accounts (Id integer, Name text, Plain text);
INSERT INTO Accounts VALUES (NULL, '_login_', :'login'), (0, 'Supervisor', 'super'), (1, 'anna', 'anna1'), (2, 'bernd', '.');
DO $$
DECLARE account record;
BEGIN
    FOR account IN SELECT coalesce('U' || Id, Name) AS Role, Plain FROM Accounts LOOP
        EXECUTE format('CREATE ROLE %I LOGIN PASSWORD %L', account.Role, pg_temp.encode_string(account.Plain));
    END LOOP;
END $$;

INSERT INTO Users SELECT Id, Name, pg_temp.lx(pg_temp.encode_string(Plain)) FROM Accounts WHERE Id IS NOT NULL;
INSERT INTO UserRights VALUES (0, 1, 1), (0, 2, 1), (1, 1, 1), (1, 2, 0), (2, 1, 0);
-- Gamma KG is listed, but the server has no database F3.
INSERT INTO Companies VALUES (1, 'Alpha GmbH'), (2, 'Beta AG'), (3, 'Gamma KG');
INSERT INTO CompanyUsers VALUES (1, 0), (2, 0), (1, 1), (3, 1), (2, 2);
INSERT INTO ServerPath VALUES ('D:\FIRMENDB\LAN\T1\LXOFFICE.DB');
GRANT SELECT ON ALL TABLES IN SCHEMA public TO PUBLIC;

SELECT pg_temp.lx(:'login');
SQL
    as_postgres -At -d LXOffice -v login="$login" -v key="$key" > "$server/lxoffice.dd"
