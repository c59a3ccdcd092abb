#!/usr/bin/env bash
# Installs what the tests need, starts the local chain, builds and runs the tests, stops the chain.
set -euo pipefail
cd "$(dirname "$0")"
(cd stubs/chain && npm ci --no-audit --no-fund --loglevel=error)
export CHAIN_PORT="${CHAIN_PORT:-8545}"
export ETH_NODE_URL="http://127.0.0.1:$CHAIN_PORT"
log=$(mktemp)
node stubs/chain/chain.js start >"$log" 2>&1 &
chain=$!
trap 'kill $chain 2>/dev/null || true; rm -f "$log"' EXIT
until grep -q "chain ready" "$log"; do
  kill -0 $chain 2>/dev/null || { cat "$log"; exit 1; }
  sleep 0.5
done
dotnet test tests/Tests.csproj "$@"
