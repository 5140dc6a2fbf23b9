#!/usr/bin/env bash
# Builds, then runs the tests in a private network namespace whose only interface is loopback,
# so that the multicast feed that the tests send never leaves this machine.
set -euo pipefail
cd "$(dirname "$0")"
dotnet build AaoDcsBridge.Tests.csproj
unshare -n sh -c 'ip link set lo up multicast on && ip route add 224.0.0.0/4 dev lo && dotnet test --no-build AaoDcsBridge.Tests.csproj'
