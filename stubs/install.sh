#!/usr/bin/env bash
# Stand-in for the product installers (Windows Installer packages), which Linux lacks. Does what
# they would do on a machine: installs MSMQ's stand-in and the agent's queues (msmq-setup.sh), points
# the agent's configuration at the gateway (GATEWAY_URL, default http://127.0.0.1:8780/), then builds
# the package of the agent and of each built module (stubs/package.sh) and installs it through the
# Windows Installer stand-in (stubs/WixToolset.Dtf.WindowsInstaller), which lays the files down under
# /usr/share/Programs/Ralnovex Agent (Agent-VERSION, Modules/NAME-VERSION) and records the product
# and its service.
# With arguments NAME:VERSION (such as Proxy:8.1.0.0 or Agent:8.1.0.0) it only packages and installs
# those as those versions.
# Uses MONO_REGISTRY_PATH and MSMQ_ROOT when set, as the programs do; CONFIGURATION picks the build.
set -euo pipefail
top=$(cd "$(dirname "$0")/.." && pwd)
configuration="${CONFIGURATION:-Debug}"
gateway="${GATEWAY_URL:-http://127.0.0.1:8780/}"
agent="$top/021_RalnovexAgentService/bin/$configuration/net48"
version=$(monodis --assembly "$agent/Ralnovex.Agent.dll" | awk '/^Version:/ {print $2}')

# <name>:<program> for the agent and every module the build holds.
products=(
  "Agent:021_RalnovexAgentService/bin/$configuration/net48/Ralnovex.Agent.Service.exe"
  "Proxy:016_RalnovexAgentModulesProxy/bin/$configuration/net48/Ralnovex.Agent.Modules.Proxy.exe"
  "Netflow:015_RalnovexAgentModulesNetFlow/bin/$configuration/net48/Ralnovex.Agent.Modules.NetFlow.exe"
  "Diagnostics:004_RalnovexAgentModulesDiagnosticsH/bin/$configuration/net48/Ralnovex.Agent.Modules.Diagnostics.Handlers.exe"
  "AgentPoller:003_RalnovexAgentModulesPoller/bin/$configuration/net48/Ralnovex.Agent.Modules.Poller.exe"
  "TechTest:011_RalnovexAgentModulesTechTest/bin/$configuration/net48/Ralnovex.Agent.Modules.TechTest.exe"
  "Device:Ralnovex.Agent.Modules.Device/bin/$configuration/net48/Ralnovex.Agent.Modules.Device.exe"
  "WiFi:020_RalnovexAgentModulesWiFi/bin/$configuration/net48/Ralnovex.Agent.Modules.WiFi.exe"
  "Update:019_RalnovexAgentModulesUpdate/bin/$configuration/net48/Ralnovex.Agent.Modules.Update.exe"
)
requested=("$@")
if [ $# -eq 0 ]; then
  requested=("${products[@]%%:*}")
  "$top/stubs/msmq-setup.sh"
  sed -i "s#serverAddress=\"[^\"]*\"#serverAddress=\"$gateway\"#" "$agent/Ralnovex.Agent.Service.exe.config"
  # The drivers' packages put the built drivers beside the Device module, which loads them from there.
  device="$top/Ralnovex.Agent.Modules.Device/bin/$configuration/net48"
  for driver in "$top"/0[2-3][0-9]_RalnovexDriver[A-Z]*/bin/"$configuration"/net48; do
    [ -d "$device" ] && [ -d "$driver" ] && cp -n "$driver"/*.dll "$driver"/Ralnovex.Driver.*.exe "$device/" 2>/dev/null || true
  done
  # The Poller module's package brings the poller program (stubs/pollercli) beside the module.
  poller="$top/003_RalnovexAgentModulesPoller/bin/$configuration/net48"
  [ -d "$poller" ] && cp "$top/stubs/pollercli/bin/$configuration/net48/pollercli.exe" "$poller/"
fi

packages=$(mktemp -d)
trap 'rm -rf "$packages"' EXIT
script="$packages/install.cs"
: >"$script"
for request in "${requested[@]}"; do
  for entry in "${products[@]}"; do
    program="$top/${entry#*:}"
    if [ "${entry%%:*}" = "${request%%:*}" ] && [ -f "$program" ]; then
      name="${request%%:*}"
      [ "$request" = "$name" ] && release="$version" || release="${request#*:}"
      "$top/stubs/package.sh" "$name" "$release" "$program" "$packages/$name-$release.msi"
      echo "WixToolset.Dtf.WindowsInstaller.Installer.InstallProduct(\"$packages/$name-$release.msi\", \"\");" >>"$script"
      echo "Installing $name $release"
    fi
  done
done
csharp -r:"$top/stubs/WixToolset.Dtf.WindowsInstaller/bin/$configuration/net48/WixToolset.Dtf.WindowsInstaller.exe" "$script" >/dev/null
echo "Installed under /usr/share/Programs/Ralnovex Agent; gateway $gateway"
