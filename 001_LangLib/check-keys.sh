#!/usr/bin/env bash
# Lists each LangKey member that the code uses and a language file lacks; fails if there is one.
set -euo pipefail
cd "$(dirname "$0")/.."
used=$(grep -rhoE "LangKey\.[A-Za-z_][A-Za-z_0-9]*" 002_BelteTor 003_OEMDriver --include=*.cs --include=*.xaml | sort -u)
missing=0
for f in 001_LangLib/src/Themes/{CN,EN,JP,KR}.xaml; do
    lack=$(comm -23 <(echo "$used") <(grep -oE 'x:Key="LangKey\.[A-Za-z_0-9]+"' "$f" | sed -E 's/x:Key="(.*)"/\1/' | sort -u))
    if [ -n "$lack" ]; then echo "$f lacks: $lack"; missing=1; fi
done
exit $missing
