#!/bin/bash
# Stand-in for the PC's USB radios and the air between radios: run as root, it builds the radios' network
# in network namespaces of its own (nothing reaches outside) and runs a command there, by default the wizard
# from its build folder. All it starts ends with the command.
#   PC (the command runs here): NICs radio1 192.168.101.2/24 and radio2 192.168.102.2/24, each with a default
#     route via its radio; the PC's CAI receiver addresses 13.0.0.101 and 13.0.0.102 on lo. What the PC sends
#     to 13.0.0.0/8 follows the main table (so the wizard's routes) out through a radio, not straight to lo.
#   Radios: 192.168.101.1 (radio 101, portable) and 192.168.102.1 (radio 102, mobile); over the air the remote
#     radios 7 and 9 (12.0.0.7, 12.0.0.9; their PCs 13.0.0.7, 13.0.0.9); talkgroup 225.0.0.5.
#   WMI_STUB_DIR (stubs/wmi), XNL_AUTH_KEY (the radios' lab key, unless the caller sets another for the
#   command), stubs/ first on PATH.
set -e
stubs=$(cd "$(dirname "$0")" && pwd)
root=$(dirname "$stubs")
lab_key="2F6A1C3D 8B4E9A71 C0D25E3F 7A19B4C6"

if [ -z "$LAB_PC" ]; then
    LAB_PC=1 exec unshare -n "$0" "$@"
fi

unshare -n sleep infinity &
radios=$!
radios_ns="nsenter -t $radios -n"
trap 'kill $(jobs -p) 2>/dev/null; kill $radios 2>/dev/null; wait 2>/dev/null' EXIT
sleep 0.2

ip link set lo up
ip addr add 13.0.0.101/32 dev lo
ip addr add 13.0.0.102/32 dev lo
ip rule add pref 100 lookup local
ip rule del pref 0
ip rule add pref 10 iif lo to 13.0.0.0/8 lookup main
$radios_ns ip link set lo up
for n in 1 2; do
    ip link add radio$n type veth peer name air$n
    ip link set air$n netns "$radios"
    ip addr add 192.168.10$n.2/24 dev radio$n
    ip link set radio$n up
    ip route add default via 192.168.10$n.1 dev radio$n metric $n
    $radios_ns ip addr add 192.168.10$n.1/24 dev air$n
    $radios_ns ip link set air$n up
done
sysctl -qw net.ipv4.conf.radio1.accept_local=1 net.ipv4.conf.radio2.accept_local=1
for a in 12.0.0.101 12.0.0.102 12.0.0.7 12.0.0.9 13.0.0.7 13.0.0.9; do
    $radios_ns ip addr add $a/32 dev lo
done
$radios_ns sysctl -qw net.ipv4.ip_forward=1
$radios_ns ip route add 13.0.0.101/32 via 192.168.101.2
$radios_ns ip route add 13.0.0.102/32 via 192.168.102.2

radio="$stubs/Radio/bin/Debug/net48/Radio.exe"
XNL_AUTH_KEY="$lab_key" $radios_ns mono "$radio" 101 SN101A0001 192.168.101.1 12.0.0.101 225.0.0.5 &
XNL_AUTH_KEY="$lab_key" $radios_ns mono "$radio" 102 SN102B0002 192.168.102.1 12.0.0.102 &
$radios_ns mono "$radio" 7 SN007C0007 - 12.0.0.7 &
$radios_ns mono "$radio" 9 SN009D0009 - 12.0.0.9 &
sleep 1

export WMI_STUB_DIR="$stubs/wmi"
export XNL_AUTH_KEY="${XNL_AUTH_KEY:-$lab_key}"
export PATH="$stubs:$PATH"
if [ $# -eq 0 ]; then
    cd "$root/ConfigAdvisor/bin/Debug/net48"
    set -- mono ConfigAdvisor.exe
fi
set +e
"$@"
status=$?
exit $status
