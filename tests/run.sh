#!/usr/bin/env bash
# The test command: builds the solution, starts what the tests need (the SQL Server stand-in of
# stubs/SqlServer with the schema of 002_MasterDataData/db, one more stand-in per DCMStar server,
# and OpenSSH's sshd on 127.0.0.1:2222 with a password account), runs the tests, stops them after.
set -euo pipefail
cd "$(dirname "$0")/.."
ROOT=$(pwd)
WORK=$(mktemp -d)
PIDS=()
cleanup() {
    for pid in "${PIDS[@]}"; do kill "$pid" 2>/dev/null || true; done
    [ -f "$WORK/sshd.pid" ] && kill "$(cat "$WORK/sshd.pid")" 2>/dev/null || true
    rm -rf "$WORK"
}
trap cleanup EXIT

dotnet build MasterData.slnx -v q -nologo

# SFTP: the real OpenSSH server, on this machine only.
if [ ! -x /usr/sbin/sshd ]; then
    apt-get update -q && DEBIAN_FRONTEND=noninteractive apt-get install -y -q openssh-server
fi
id mdsftp >/dev/null 2>&1 || useradd -m -s /bin/sh mdsftp
echo 'mdsftp:mdsftp-pass' | chpasswd
mkdir -p /run/sshd
ssh-keygen -q -t ed25519 -N '' -f "$WORK/host_key"
cat > "$WORK/sshd_config" <<CONF
Port 2222
ListenAddress 127.0.0.1
HostKey $WORK/host_key
PidFile $WORK/sshd.pid
PasswordAuthentication yes
KbdInteractiveAuthentication no
UsePAM no
Subsystem sftp internal-sftp
CONF
/usr/sbin/sshd -f "$WORK/sshd_config" -E "$WORK/sshd.log"

# SQL Server stand-in: Staging and Inventory on 14330, a DCMStar server on 14331 and on 14332.
STANDIN="dotnet stubs/SqlServer/bin/Debug/net10.0/SqlServer.dll"
DB=002_MasterDataData/db
$STANDIN 14330 "$WORK/sql" "Staging=$DB/Staging.sql" "Inventory=$DB/Inventory.sql" > "$WORK/sql.log" 2>&1 & PIDS+=($!)
$STANDIN 14331 "$WORK/dcm1" "DCMStar=$DB/DCMStar.sql" > "$WORK/dcm1.log" 2>&1 & PIDS+=($!)
$STANDIN 14332 "$WORK/dcm2" "DCMStar=$DB/DCMStar.sql" > "$WORK/dcm2.log" 2>&1 & PIDS+=($!)
for port in 14330 14331 14332 2222; do
    for _ in $(seq 100); do (echo > /dev/tcp/127.0.0.1/$port) 2>/dev/null && break; sleep 0.2; done
done

dotnet test tests/MasterData.Tests --no-build -nologo "$@"
