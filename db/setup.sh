#!/usr/bin/env bash
# Installs MariaDB when missing, starts it, and rebuilds database evlatia (user evlatia/evlatia)
# from schema.sql, procedures/*.sql and seed.sql.
set -euo pipefail
cd "$(dirname "$0")"

if ! command -v mariadbd >/dev/null 2>&1; then
	export DEBIAN_FRONTEND=noninteractive
	apt-get update -qq
	apt-get install -y -qq mariadb-server >/dev/null
fi

if ! mariadb-admin ping --silent >/dev/null 2>&1; then
	service mariadb start >/dev/null || (mkdir -p /run/mysqld && chown mysql:mysql /run/mysqld && (mariadbd-safe >/dev/null 2>&1 &))
	for _ in $(seq 1 30); do mariadb-admin ping --silent >/dev/null 2>&1 && break; sleep 1; done
fi

mariadb <<'SQL'
DROP DATABASE IF EXISTS evlatia;
CREATE DATABASE evlatia CHARACTER SET utf8mb4 COLLATE utf8mb4_general_ci;
CREATE USER IF NOT EXISTS 'evlatia'@'localhost' IDENTIFIED BY 'evlatia';
GRANT ALL PRIVILEGES ON evlatia.* TO 'evlatia'@'localhost';
FLUSH PRIVILEGES;
SQL

{
	cat schema.sql
	for f in procedures/*.sql; do cat "$f"; done
	cat seed.sql
} | mariadb evlatia
echo "evlatia database ready"
