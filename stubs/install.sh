#!/usr/bin/env bash
# Stand-in for the product installers (Windows Installer packages), which Linux lacks. Does what
# they would do on a machine: installs MSMQ's stand-in and the agent's queues (msmq-setup.sh),
# records the agent and each built module as installed products (see
# stubs/WixToolset.Dtf.WindowsInstaller) and as services (the agent through its own installer, run
# by stubs/InstallUtil; a module as its package records it), and points the agent's configuration
# at the gateway (GATEWAY_URL, default http://127.0.0.1:8780/).
# Uses MONO_REGISTRY_PATH and MSMQ_ROOT when set, as the programs do; CONFIGURATION picks the build.
set -euo pipefail
top=$(cd "$(dirname "$0")/.." && pwd)
configuration="${CONFIGURATION:-Debug}"
gateway="${GATEWAY_URL:-http://127.0.0.1:8780/}"
agent="$top/021_RalnovexAgentService/bin/$configuration/net48"
"$top/stubs/msmq-setup.sh"

version=$(monodis --assembly "$agent/Ralnovex.Agent.dll" | awk '/^Version:/ {print $2}')
mono "$top/stubs/InstallUtil/bin/$configuration/net48/InstallUtil.exe" "$agent/Ralnovex.Agent.Service.exe"
sed -i "s#serverAddress=\"[^\"]*\"#serverAddress=\"$gateway\"#" "$agent/Ralnovex.Agent.Service.exe.config"

# <module name>:<program> for every module the build holds.
modules=(
  "Proxy:016_RalnovexAgentModulesProxy/bin/$configuration/net48/Ralnovex.Agent.Modules.Proxy.exe"
  "Netflow:015_RalnovexAgentModulesNetFlow/bin/$configuration/net48/Ralnovex.Agent.Modules.NetFlow.exe"
  "Diagnostics:004_RalnovexAgentModulesDiagnosticsH/bin/$configuration/net48/Ralnovex.Agent.Modules.Diagnostics.Handlers.exe"
  "AgentPoller:003_RalnovexAgentModulesPoller/bin/$configuration/net48/Ralnovex.Agent.Modules.Poller.exe"
  "TechTest:011_RalnovexAgentModulesTechTest/bin/$configuration/net48/Ralnovex.Agent.Modules.TechTest.exe"
  "Device:Ralnovex.Agent.Modules.Device/bin/$configuration/net48/Ralnovex.Agent.Modules.Device.exe"
  "WiFi:020_RalnovexAgentModulesWiFi/bin/$configuration/net48/Ralnovex.Agent.Modules.WiFi.exe"
)
script=$(mktemp --suffix=.cs)
trap 'rm -f "$script"' EXIT
product() { # code, name, location, package
  cat >>"$script" <<CS
{ var key = @"HKEY_LOCAL_MACHINE\\SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Installer\\Products\\$1";
  Microsoft.Win32.Registry.SetValue(key, "ProductName", "$2");
  Microsoft.Win32.Registry.SetValue(key, "VersionString", "$version");
  Microsoft.Win32.Registry.SetValue(key, "Publisher", "belvoLio");
  Microsoft.Win32.Registry.SetValue(key, "InstallDate", "$(date +%Y%m%d)");
  Microsoft.Win32.Registry.SetValue(key, "InstallLocation", "$3");
  Microsoft.Win32.Registry.SetValue(key, "LocalPackage", "$4"); }
CS
}
product "{6D2C1E60-0000-4000-8000-$(echo "$version" | tr -d . | cut -c1-12 | xargs printf '%012d')}" "Ralnovex Agent Service" "$agent" "$agent/Ralnovex.Agent.Service.exe"
for entry in "${modules[@]}"; do
  name="${entry%%:*}"
  program="$top/${entry#*:}"
  [ -f "$program" ] || continue
  code="{$(echo -n "$name$version" | md5sum | sed -E 's/^(.{8})(.{4})(.{4})(.{4})(.{12}).*/\1-\2-\3-\4-\5/')}"
  product "$code" "Ralnovex Agent $name Module" "$(dirname "$program")" "$program"
  cat >>"$script" <<CS
{ var key = @"HKEY_LOCAL_MACHINE\\SYSTEM\\CurrentControlSet\\Services\\HL.Agent.$name-$version";
  Microsoft.Win32.Registry.SetValue(key, "ServiceName", "HL.Agent.$name-$version");
  Microsoft.Win32.Registry.SetValue(key, "ImagePath", "$program");
  Microsoft.Win32.Registry.SetValue(key, "DisplayName", "Ralnovex Agent $name Module $version");
  Microsoft.Win32.Registry.SetValue(key, "Start", 3); }
CS
  echo "Installed module $name $version"
done
# The drivers' packages put the built drivers beside the Device module, which loads them from there.
device="$top/Ralnovex.Agent.Modules.Device/bin/$configuration/net48"
for driver in "$top"/0[2-3][0-9]_RalnovexDriver[A-Z]*/bin/"$configuration"/net48; do
  [ -d "$device" ] && [ -d "$driver" ] && cp -n "$driver"/*.dll "$driver"/Ralnovex.Driver.*.exe "$device/" 2>/dev/null || true
done
# The Poller module's package brings the poller program (stubs/pollercli) beside the module.
poller="$top/003_RalnovexAgentModulesPoller/bin/$configuration/net48"
[ -d "$poller" ] && cp "$top/stubs/pollercli/bin/$configuration/net48/pollercli.exe" "$poller/"
csharp "$script" >/dev/null
echo "Installed the agent $version; gateway $gateway"
