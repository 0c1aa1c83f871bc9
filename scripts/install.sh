#!/usr/bin/env bash
# Installs what this project needs and a new machine lacks: Mono (to run the net48 library and its
# tests) and PostgreSQL (under the SQL Server stand-in), from Debian's packages. Skips what is there.
set -euo pipefail
packages=()
command -v mono >/dev/null && [ -e /usr/lib/mono/4.5/System.Web.dll ] && [ -e /usr/lib/mono/4.5/System.ServiceModel.dll ] ||
  packages+=(mono-devel libmono-system-web4.0-cil libmono-system-servicemodel4.0a-cil libmono-system-identitymodel4.0-cil)
ls /usr/lib/postgresql/*/bin/initdb >/dev/null 2>&1 || packages+=(postgresql)
if [ ${#packages[@]} -gt 0 ]; then
  apt-get update -qq
  DEBIAN_FRONTEND=noninteractive apt-get install -y -qq "${packages[@]}" >/dev/null
fi
