#!/usr/bin/env bash
# The offline server's seed (005): the server's seed (006_platform/data/seed) exported as store.snapshot + store.blobs
# (-Dexport.seed), with database.sql beside them and $CALLERSBANE_CONTENT, when set, as content/.
# Usage: tools/client-offline.sh [folder]   (default: the example client's StreamingAssets/offline)
set -euo pipefail
cd "$(dirname "$0")/.."
out="$(realpath -m "${1:-examples/Client/bin/Debug/net10.0/StreamingAssets/offline}")"
dotnet run --project 006_platform -- -Dexport.seed="$out"
cp 006_platform/data/seed/database.sql "$out/"
if [ -n "${CALLERSBANE_CONTENT:-}" ]; then rm -rf "$out/content"; cp -r "$CALLERSBANE_CONTENT" "$out/content"; fi
