#!/usr/bin/env bash
# Stand-in for the product's packaging (its Windows Installer packages are not in the project): builds
# the package of the agent or of a module from a program and the other files of its folder, with
# Debian's wixl and stubs/package.wxs. The agent (NAME Agent) is the product "Ralnovex Agent Service"
# with the service HL.Agent.Service-VERSION in INSTALLFOLDER/Agent-VERSION; a module the product
# "Ralnovex Agent NAME Module" with the service HL.Agent.NAME-VERSION in INSTALLFOLDER/Modules/NAME-VERSION.
# The product code follows from NAME and VERSION, so a package built again is the same product.
# Usage: stubs/package.sh NAME VERSION PROGRAM OUTPUT.msi
set -euo pipefail
[ $# -eq 4 ] || { echo "Usage: $0 NAME VERSION PROGRAM OUTPUT.msi" >&2; exit 2; }
name=$1 version=$2 program=$(realpath "$3") output=$(realpath -m "$4")
wxs=$(cd "$(dirname "$0")" && pwd)/package.wxs
guid() { echo -n "$1" | md5sum | sed -E 's/^(.{8})(.{4})(.{4})(.{4})(.{12}).*/{\1-\2-\3-\4-\5}/'; }
if [ "$name" = Agent ]; then
  product="Ralnovex Agent Service" service="HL.Agent.Service-$version" parent=. folder="Agent-$version"
else
  product="Ralnovex Agent $name Module" service="HL.Agent.$name-$version" parent=Modules folder="$name-$version"
fi
files=$(mktemp --suffix=.wxs)
trap 'rm -f "$files"' EXIT
cd "$(dirname "$program")"
# wixl takes the files' sources relative to the folder it runs in.
find . -type f ! -path "./$(basename "$program")" ! -name '*.msi' \
  | wixl-heat -p ./ --directory-ref PRODUCTFOLDER --component-group Files --var var.Source >"$files"
wixl -D ProductName="$product" -D Version="$version" -D ProductCode="$(guid "$name$version")" -D UpgradeCode="$(guid "$name")" \
  -D Parent="$parent" -D Folder="$folder" -D ServiceName="$service" -D Program="$(basename "$program")" -D Source=. -o "$output" "$wxs" "$files"
