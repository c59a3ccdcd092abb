// Stand-in for the Ethereum network: a local ganache node with the game contract and token
// stand-ins installed, and the network's other parts: a faucet, other players and time.
//   node chain.js start                          start the node (foreground), install the contracts
//   node chain.js fund ADDRESS [ETHER] [TOKENS]  send ether (default 10) and mint tokens (default 100)
//   node chain.js join QUEUEID NUMERATOR         another player bets in the queue
//   node chain.js reveal QUEUEID                 those players open their commitments
//   node chain.js mine [N]                       N blocks pass (default 1)
// The node listens on 127.0.0.1:$CHAIN_PORT (default 8545); the other commands talk to
// $ETH_NODE_URL when set. The players' randomness is kept in state/ beside this file, one file a queue.
const fs = require("fs");
const path = require("path");
const crypto = require("crypto");

const GAME = "0xab0f4a0b996363785a73ef4a14595403a89c7aee";
const source = (f) => fs.readFileSync(path.join(__dirname, "contracts", f), "utf8");
// The game contract names the token's address as a constant; the token is installed there.
const TOKEN = source("Game.sol").match(/IToken\((0x[0-9a-fA-F]{40})\)/)[1].toLowerCase();
const PORT = Number(process.env.CHAIN_PORT || 8545);
const URL = process.env.ETH_NODE_URL || `http://127.0.0.1:${PORT}`;
const STATE = path.join(__dirname, "state");

async function start() {
  const ganache = require("ganache");
  const solc = require("solc");
  const input = {
    language: "Solidity",
    sources: { "Game.sol": { content: source("Game.sol") }, "Token.sol": { content: source("Token.sol") } },
    settings: {
      evmVersion: "shanghai",
      optimizer: { enabled: true, runs: 200 },
      outputSelection: { "*": { "*": ["evm.deployedBytecode.object"] } },
    },
  };
  const out = JSON.parse(solc.compile(JSON.stringify(input)));
  const errors = (out.errors || []).filter((e) => e.severity === "error");
  if (errors.length) throw new Error(errors.map((e) => e.formattedMessage).join("\n"));
  const code = (file, name) => "0x" + out.contracts[file][name].evm.deployedBytecode.object;

  const server = ganache.server({
    chain: { chainId: 1337, networkId: 1337 },
    wallet: { deterministic: true },
    miner: { instamine: "eager" },
    logging: { quiet: true },
  });
  await server.listen(PORT, "127.0.0.1");
  await server.provider.request({ method: "evm_setAccountCode", params: [GAME, code("Game.sol", "Game")] });
  await server.provider.request({ method: "evm_setAccountCode", params: [TOKEN, code("Token.sol", "Token")] });
  fs.rmSync(STATE, { recursive: true, force: true });
  const stop = () => server.close().then(() => process.exit(0));
  process.on("SIGTERM", stop);
  process.on("SIGINT", stop);
  console.log(`chain ready at http://127.0.0.1:${PORT} chain id 1337 game ${GAME} token ${TOKEN}`);
}

let rpcId = 0;
async function rpc(method, ...params) {
  const res = await fetch(URL, {
    method: "POST",
    headers: { "content-type": "application/json" },
    body: JSON.stringify({ jsonrpc: "2.0", id: ++rpcId, method, params }),
  });
  const json = await res.json();
  if (json.error) throw new Error(`${method}: ${json.error.message}`);
  return json.result;
}

const hex = (v) => "0x" + BigInt(v).toString(16);
const word = (v) => BigInt(v).toString(16).padStart(64, "0");
const words = (data) => data.slice(2).match(/.{64}/g).map((w) => BigInt("0x" + w));
const address = (w) => "0x" + w.toString(16).padStart(40, "0");

function toWei(amount) {
  const [whole, frac = ""] = String(amount).split(".");
  return BigInt(whole || 0) * 10n ** 18n + BigInt((frac + "0".repeat(18)).slice(0, 18));
}

async function encode(sig, args) {
  const selector = (await rpc("web3_sha3", "0x" + Buffer.from(sig).toString("hex"))).slice(0, 10);
  return selector + args.map(word).join("");
}

async function call(to, sig, ...args) {
  return words(await rpc("eth_call", { to, data: await encode(sig, args) }, "latest"));
}

// Sends from an unlocked ganache account; a call that would revert fails here with its reason.
async function send(from, to, sig, ...args) {
  const tx = { from, to, data: await encode(sig, args) };
  tx.gas = hex(BigInt(await rpc("eth_estimateGas", tx)) * 2n);
  const receipt = await rpc("eth_getTransactionReceipt", await rpc("eth_sendTransaction", tx));
  if (receipt.status !== "0x1") throw new Error(`${sig} failed`);
  return receipt;
}

async function queue(id) {
  const [, size, , , state, betAmount] = await call(GAME, "queues(uint256)", id);
  const players = [];
  for (let slot = 0; slot < size; slot++) {
    players.push(address((await call(GAME, "queuesSlotsBets(uint256,uint256)", id, slot))[0]));
  }
  return { size: Number(size), state: Number(state), betAmount, players };
}

const stateFile = (id) => path.join(STATE, `queue-${id}.json`);
const loadPlayers = (id) => (fs.existsSync(stateFile(id)) ? JSON.parse(fs.readFileSync(stateFile(id), "utf8")) : []);
function savePlayers(id, players) {
  fs.mkdirSync(STATE, { recursive: true });
  fs.writeFileSync(stateFile(id), JSON.stringify(players, null, 1));
}

async function fund(to, ether = "10", tokens = "100") {
  const [faucet] = await rpc("eth_accounts");
  await rpc("eth_sendTransaction", { from: faucet, to, value: hex(toWei(ether)) });
  await send(faucet, TOKEN, "mint(address,uint256)", to, toWei(tokens));
  console.log(`funded ${to} with ${ether} ether and ${tokens} tokens`);
}

async function join(id, numerator) {
  const q = await queue(id);
  if (q.size === 0) throw new Error(`queue ${id} does not exist`);
  const taken = q.players.filter((p) => BigInt(p) !== 0n);
  const player = (await rpc("eth_accounts")).slice(1).find((a) => !taken.includes(a.toLowerCase()));
  if (!player) throw new Error(`no ganache account left to join queue ${id}`);
  const randomness = "0x" + crypto.randomBytes(32).toString("hex");
  const commitment = await rpc("web3_sha3", randomness);
  await send(player, TOKEN, "mint(address,uint256)", player, q.betAmount);
  await send(player, TOKEN, "increaseApproval(address,uint256)", GAME, q.betAmount);
  await send(player, GAME, "placeBet(uint256,uint8,bytes32)", id, numerator, commitment);
  const after = await queue(id);
  const slot = taken.length;
  if (after.players[slot] !== player.toLowerCase()) {
    console.log(`queue ${id} took no bet from ${player} (queue state ${after.state})`);
    return;
  }
  savePlayers(id, [...loadPlayers(id), { player, slot, randomness }]);
  console.log(`${player} joined queue ${id} in slot ${slot} with numerator ${numerator} (queue state ${after.state})`);
}

async function reveal(id) {
  const players = loadPlayers(id);
  const mine = players.filter((p) => !p.revealed);
  if (!mine.length) throw new Error(`no unrevealed players of this script in queue ${id}`);
  for (const p of mine) {
    await send(p.player, GAME, "openCommitment(uint256,uint256,bytes32)", id, p.slot, p.randomness);
    p.revealed = true;
    savePlayers(id, players);
  }
  const q = await queue(id);
  console.log(`revealed queue ${id} slots ${mine.map((p) => p.slot).join(",")} (queue state ${q.state})`);
}

async function mine(n = "1") {
  await rpc("evm_mine", { blocks: Number(n) });
  console.log(`mined ${n} blocks, now at block ${Number(await rpc("eth_blockNumber"))}`);
}

const [command, ...args] = process.argv.slice(2);
const commands = { start, fund, join, reveal, mine };
if (!commands[command]) {
  console.error("usage: node chain.js start | fund ADDRESS [ETHER] [TOKENS] | join QUEUEID NUMERATOR | reveal QUEUEID | mine [N]");
  process.exit(2);
}
commands[command](...args).catch((e) => {
  console.error(`${command} failed: ${e.message}`);
  process.exit(1);
});
