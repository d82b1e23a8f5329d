#!/usr/bin/env bash
# Stand-in for the product installers (Windows Installer packages), which Linux lacks. Does what
# they would do on a machine: installs MSMQ's stand-in and the agent's queues (msmq-setup.sh),
# records the agent as an installed product (see stubs/WixToolset.Dtf.WindowsInstaller) and its
# service (through its own installer, run by stubs/InstallUtil), builds a package of each built
# module with Debian's wixl (stubs/module.wxs) and installs it through the Windows Installer
# stand-in into the agent's folder (Modules/NAME-VERSION, with its service), and points the agent's
# configuration at the gateway (GATEWAY_URL, default http://127.0.0.1:8780/).
# With arguments NAME:VERSION (such as Proxy:8.1.0.0) it only packages and installs those built
# modules as those versions.
# Uses MONO_REGISTRY_PATH and MSMQ_ROOT when set, as the programs do; CONFIGURATION picks the build.
set -euo pipefail
top=$(cd "$(dirname "$0")/.." && pwd)
configuration="${CONFIGURATION:-Debug}"
gateway="${GATEWAY_URL:-http://127.0.0.1:8780/}"
agent="$top/021_RalnovexAgentService/bin/$configuration/net48"
version=$(monodis --assembly "$agent/Ralnovex.Agent.dll" | awk '/^Version:/ {print $2}')
if [ $# -eq 0 ]; then
  "$top/stubs/msmq-setup.sh"
  mono "$top/stubs/InstallUtil/bin/$configuration/net48/InstallUtil.exe" "$agent/Ralnovex.Agent.Service.exe"
  sed -i "s#serverAddress=\"[^\"]*\"#serverAddress=\"$gateway\"#" "$agent/Ralnovex.Agent.Service.exe.config"
fi

# <module name>:<program> for every module the build holds.
modules=(
  "Proxy:016_RalnovexAgentModulesProxy/bin/$configuration/net48/Ralnovex.Agent.Modules.Proxy.exe"
  "Netflow:015_RalnovexAgentModulesNetFlow/bin/$configuration/net48/Ralnovex.Agent.Modules.NetFlow.exe"
  "Diagnostics:004_RalnovexAgentModulesDiagnosticsH/bin/$configuration/net48/Ralnovex.Agent.Modules.Diagnostics.Handlers.exe"
  "AgentPoller:003_RalnovexAgentModulesPoller/bin/$configuration/net48/Ralnovex.Agent.Modules.Poller.exe"
  "TechTest:011_RalnovexAgentModulesTechTest/bin/$configuration/net48/Ralnovex.Agent.Modules.TechTest.exe"
  "Device:Ralnovex.Agent.Modules.Device/bin/$configuration/net48/Ralnovex.Agent.Modules.Device.exe"
  "WiFi:020_RalnovexAgentModulesWiFi/bin/$configuration/net48/Ralnovex.Agent.Modules.WiFi.exe"
  "Update:019_RalnovexAgentModulesUpdate/bin/$configuration/net48/Ralnovex.Agent.Modules.Update.exe"
)
script=$(mktemp --suffix=.cs)
packages=$(mktemp -d)
trap 'rm -rf "$script" "$packages"' EXIT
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
[ $# -eq 0 ] && product "{6D2C1E60-0000-4000-8000-$(echo "$version" | tr -d . | cut -c1-12 | xargs printf '%012d')}" "Ralnovex Agent Service" "$agent" "$agent/Ralnovex.Agent.Service.exe"
# The drivers' packages put the built drivers beside the Device module, which loads them from there.
device="$top/Ralnovex.Agent.Modules.Device/bin/$configuration/net48"
for driver in "$top"/0[2-3][0-9]_RalnovexDriver[A-Z]*/bin/"$configuration"/net48; do
  [ -d "$device" ] && [ -d "$driver" ] && cp -n "$driver"/*.dll "$driver"/Ralnovex.Driver.*.exe "$device/" 2>/dev/null || true
done
# The Poller module's package brings the poller program (stubs/pollercli) beside the module.
poller="$top/003_RalnovexAgentModulesPoller/bin/$configuration/net48"
[ -d "$poller" ] && cp "$top/stubs/pollercli/bin/$configuration/net48/pollercli.exe" "$poller/"

# A module's package: its program and every other file of its build output.
package() { # name, version, program
  local folder code
  folder=$(dirname "$3")
  code="{$(echo -n "$1$2" | md5sum | sed -E 's/^(.{8})(.{4})(.{4})(.{4})(.{12}).*/\1-\2-\3-\4-\5/')}"
  find "$folder" -type f ! -path "$3" | wixl-heat -p "$folder/" --directory-ref MODULEFOLDER --component-group Files --var var.Source >"$packages/$1-files.wxs"
  (cd "$folder" && wixl -D Name="$1" -D Version="$2" -D ProductCode="$code" -D UpgradeCode="{$(echo -n "$1" | md5sum | sed -E 's/^(.{8})(.{4})(.{4})(.{4})(.{12}).*/\1-\2-\3-\4-\5/')}" \
    -D Source=. -D Program="$(basename "$3")" -o "$packages/$1-$2.msi" "$top/stubs/module.wxs" "$packages/$1-files.wxs")
  echo "WixToolset.Dtf.WindowsInstaller.Installer.InstallProduct(\"$packages/$1-$2.msi\", \"INSTALLFOLDER=\\\"$agent\\\"\");" >>"$script"
  echo "Installing module $1 $2"
}
requested=("$@")
[ $# -eq 0 ] && requested=("${modules[@]%%:*}")
for request in "${requested[@]}"; do
  for entry in "${modules[@]}"; do
    program="$top/${entry#*:}"
    if [ "${entry%%:*}" = "${request%%:*}" ] && [ -f "$program" ]; then
      package "${request%%:*}" "$([ "$request" = "${request#*:}" ] && echo "$version" || echo "${request#*:}")" "$program"
    fi
  done
done
csharp -r:"$top/stubs/WixToolset.Dtf.WindowsInstaller/bin/$configuration/net48/WixToolset.Dtf.WindowsInstaller.dll" "$script" >/dev/null
[ $# -gt 0 ] || echo "Installed the agent $version; gateway $gateway"
