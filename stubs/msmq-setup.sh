#!/usr/bin/env bash
# Stand-in for installing MSMQ and the agent's queues (Linux has no MSMQ): records MSMQ as
# installed in Mono's registry (HKLM\SOFTWARE\Microsoft\MSMQ\Parameters\CurrentBuild, which
# Ralnovex.Common.Messaging checks) and creates the queues that the agent's installer would create,
# as folders of the System.Messaging stand-in under $MSMQ_ROOT (default /var/tmp/msmq).
# Uses MONO_REGISTRY_PATH when set, as the programs do.
set -euo pipefail
root="${MSMQ_ROOT:-/var/tmp/msmq}"
for queue in hl-agent hl-gateway test-hl-agent test-hl-gateway; do
  mkdir -p "$root/$queue"
done
csharp -e 'Microsoft.Win32.Registry.SetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\MSMQ\Parameters", "CurrentBuild", "6.3.9600");' >/dev/null
echo "MSMQ stand-in ready: queues under $root"
