#!/bin/bash
# Runs the built program as a user does, in a terminal given by script(1), against a Mono
# registry made for each case in a temporary MONO_REGISTRY_PATH.
cd "$(dirname "$0")/.." || exit 2
exe=bin/Debug/net48/IntuneAppRepair.exe
user=1b2c3d4e-aaaa-bbbb-cccc-123456789abc
zero=00000000-0000-0000-0000-000000000000
passed=0 failed=0
tmp=$(mktemp -d)
trap 'rm -rf "$tmp"' EXIT

# run KEYS KEY...: makes Win32Apps holding the given keys, then answers the prompts with KEYS.
run() {
  rm -rf "$tmp/registry"
  export MONO_REGISTRY_PATH=$tmp/registry
  apps=$MONO_REGISTRY_PATH/LocalMachine/software/microsoft/intunemanagementextension/win32apps
  local keys=$1; shift
  for k in "$@"; do mkdir -p "$apps/$k"; done
  out=$(printf "$keys" | script -qec "mono $exe" /dev/null)
}
check() { # check NAME COMMAND...
  if "${@:2}"; then passed=$((passed + 1)); else failed=$((failed + 1)); echo "FAIL: $1"; printf '%s\n' "$out"; fi
}
has() { grep -q "$1" <<<"$out"; }
kept() { for k in "$@"; do [ -d "$apps/$k" ] || return 1; done; }

run 'y\n' "$zero" "$user/app1" operationalstate
check "Y deletes the user's key and restarts the service" eval \
  '! [ -e "$apps/$user" ] && kept "$zero" operationalstate && has "User Object ID: $user" &&
   has "Stopping Microsoft Intune" && has "Starting Microsoft Intune" && has "Repair attempt is completed. Please wait"'

run 'n' "$zero" "$user/app1" operationalstate
check "N changes nothing" eval 'kept "$zero" "$user/app1" operationalstate && ! has "User Object ID"'

run 'y\n' "$zero" operationalstate
check "Y with no user key changes nothing" eval 'kept "$zero" operationalstate && ! has "Stopping"'

run 'y\n'
check "Y with no Win32Apps key ends without a crash" eval '! has Exception && ! has "Stopping"'

echo "$passed passed, $failed failed"
[ "$failed" -eq 0 ]
