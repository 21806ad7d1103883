#!/usr/bin/env bash
# Rewrites src/NotCompiling.props: the src files left out of the build because they don't compile yet.
# Starts from all of src, builds, leaves out each file with an error, and repeats until the build passes.
set -e
cd "$(dirname "$0")/../src"
props=NotCompiling.props
out=$(mktemp); trap 'rm -f "$out"' EXIT
: > "$out.list"
while :; do
  { echo '<Project><ItemGroup>'; sed 's|.*|    <Compile Remove="&" />|' "$out.list"; echo '</ItemGroup></Project>'; } > "$props"
  dotnet build -nologo -v q 2>&1 | grep -E ': error ' > "$out" || true
  [ -s "$out" ] || break
  if grep -vq "/src/" "$out"; then grep -v "/src/" "$out" | sort -u | head -20; echo "errors outside src/"; exit 1; fi
  new=$(sed -E 's|^.*/src/([^(]+)\(.*|\1|' "$out" | sort -u)
  before=$(wc -l < "$out.list")
  printf '%s\n' $new | cat - "$out.list" | sort -u > "$out.tmp"; mv "$out.tmp" "$out.list"
  echo "left out: $(wc -l < "$out.list")"
  [ "$(wc -l < "$out.list")" -gt "$before" ] || { head "$out"; exit 1; }
done
rm -f "$out.list"
echo "builds; $(grep -c 'Compile Remove' "$props") files left out"
