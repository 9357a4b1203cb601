#!/usr/bin/env bash
# Stand-in for the classroom LAN. Makes a console namespace and a headsets namespace joined by a veth pair
# (multicast routed over it, the machine's host name mapped to the console's address), starts the stand-in
# servers on 127.0.0.1 inside the console namespace, and, with HEADSETS=N, N stand-in headsets in the
# headsets namespace. Then it runs the given command inside the console namespace, with http_proxy
# pointed at the servers, MONO_IOMAP=all and stubs/ on PATH (VRC_HEADSETS_NS names the headsets namespace, where
# tests start their own stand-in headsets), and removes all it made on exit.
#   usage: bash stubs/classroom.sh COMMAND [ARGS...]     (as root; build first: the namespaces reach no registry)
set -euo pipefail
here=$(cd "$(dirname "$0")" && pwd)
id=$$
ns=vrc-console-$id hs=vrc-headsets-$id
console_ip=10.213.0.1 headset_ip=10.213.0.2 proxy_port=18480

cleanup() {
  for p in $(ip netns pids "$ns" 2>/dev/null) $(ip netns pids "$hs" 2>/dev/null); do kill "$p" 2>/dev/null || true; done
  ip netns del "$ns" 2>/dev/null || true
  ip netns del "$hs" 2>/dev/null || true
  rm -rf "/etc/netns/$ns" "/etc/netns/$hs"
}
trap cleanup EXIT

ip netns add "$ns"
ip netns add "$hs"
ip link add "vrc${id}a" type veth peer name "vrc${id}b"
ip link set "vrc${id}a" netns "$ns"
ip link set "vrc${id}b" netns "$hs"
ip -n "$ns" addr add "$console_ip/24" dev "vrc${id}a"
ip -n "$hs" addr add "$headset_ip/24" dev "vrc${id}b"
for n in "$ns" "$hs"; do ip -n "$n" link set lo up; done
ip -n "$ns" link set "vrc${id}a" up multicast on
ip -n "$hs" link set "vrc${id}b" up multicast on
ip -n "$ns" route add 224.0.0.0/4 dev "vrc${id}a"
ip -n "$hs" route add 224.0.0.0/4 dev "vrc${id}b"
mkdir -p "/etc/netns/$ns" "/etc/netns/$hs"
printf '127.0.0.1 localhost\n%s %s\n' "$console_ip" "$(hostname)" > "/etc/netns/$ns/hosts"
printf '127.0.0.1 localhost\n%s %s\n' "$headset_ip" "$(hostname)" > "/etc/netns/$hs/hosts"
# The Android device's storage (vermanger's /storage/emulated/0).
mkdir -p /storage/emulated/0

servers="$here/servers/bin/Debug/net10.0/servers.dll"
if [ -f "$servers" ]; then
  ip netns exec "$ns" dotnet "$servers" --urls "http://127.0.0.1:$proxy_port" > /tmp/vrc-servers-$id.log 2>&1 &
  for _ in $(seq 100); do
    ip netns exec "$ns" bash -c "exec 3<>/dev/tcp/127.0.0.1/$proxy_port" 2>/dev/null && break
    sleep 0.2
  done
fi
headset="$here/headset/bin/Debug/net10.0/headset.dll"
if [ -f "$headset" ] && [ "${HEADSETS:-0}" -gt 0 ]; then
  ip netns exec "$hs" dotnet "$headset" "$HEADSETS" &
fi

ip netns exec "$ns" env http_proxy="http://127.0.0.1:$proxy_port" MONO_IOMAP=all PATH="$here:$PATH" PINGIP=127.0.0.1 \
  VRC_HEADSETS_NS="$hs" "$@"
