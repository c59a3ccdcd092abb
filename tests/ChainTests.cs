/*
 * Sends the game and token service inputs through Nethereum's Unity request coroutines, which Run
 * steps to their end without waiting. Writes go through Send, which signs with the test's own key
 * and returns only a successful receipt; reads go through Call. The same service objects both
 * build the inputs and decode the returned data. Funding, other players and mining are done by
 * Chain, which runs the node script and fails the test on a non-zero exit.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Numerics;
using Nethereum.Contracts;
using Nethereum.Hex.HexConvertors.Extensions;
using Nethereum.JsonRpc.UnityClient;
using Nethereum.RPC.Eth.DTOs;
using Nethereum.Signer;
using Nethereum.Util;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The game contract and token through the project's services and the request coroutines, as
    /// the scripts use them, against the local node (stubs/chain) running at ETH_NODE_URL. Each test
    /// plays a new account that the faucet funds with 10 ether and 100 tokens.
    /// </summary>
    public class ChainTests
    {
        const string Url = "https://kovan.infura.io";
        const string NullAddress = "0x0000000000000000000000000000000000000000";

        readonly BouncyRoulletteGameService game = new BouncyRoulletteGameService();
        readonly BouncyTokenService token = new BouncyTokenService();
        readonly string key;
        readonly string address;

        public ChainTests()
        {
            // xUnit creates a new instance for each test, so each test signs from a new key;
            // ToHex(true) gives it the 0x prefix.
            var ecKey = EthECKey.GenerateKey();
            key = ecKey.GetPrivateKeyAsBytes().ToHex(true);
            address = ecKey.GetPublicAddress();
            Chain("fund " + address);
        }

        [Fact]
        public void CreatedQueueIsReadBack()
        {
            var id = CreateQueue(3, out var randomness);

            // The counter must already be past the new id, so it points to the next queue to be
            // created.
            Assert.True(game.DecodeQueueIdCounter(Call(game.CreateQueueIdCounterInput())) > id);
            var queue = game.DecodeQueues(Call(game.CreateQueuesInput(id.ToString())));
            // Compares id, size, state and bet as one tuple; the bet of 2 is in wei, 2×10^18, as
            // CreateQueue sent it.
            Assert.Equal((id, 3, 0, UnitConversion.Convert.ToWei(2)), (queue.ID, (int)queue.Size, (int)queue.State, queue.BetAmount));
            Assert.True(queue.PStartBlock > 0);

            var slot0 = game.DecodeQueSlotBets(Call(game.CreateQueuesSlotsBetsInput(id.ToString(), "0")));
            Assert.Equal(address.ToLower(), slot0.Player.ToLower());
            Assert.Equal(1, (int)slot0.WinningProbabilityNumerator);
            // Slot 0 holds the hash of the creator's randomness, not the randomness itself, which
            // is only revealed later.
            Assert.Equal(new RandHashUtils().GetByteHash(randomness), slot0.RandomnessCommitment);
            // An unfilled slot reads back as the null address.
            Assert.Equal(NullAddress, game.DecodeQueSlotBets(Call(game.CreateQueuesSlotsBetsInput(id.ToString(), "1"))).Player);

            // A size-3 queue holding only its creator lists two free slots, both true.
            Assert.Equal(new[] { true, true }, game.DecodeSlotsAvailability(Call(game.CreateSlotsAvailabilityInput(id.ToString()))).SlotsAvailabilityList);
            // This 40 is the same block count that PendingQueueTimesOutAndRefunds mines to reach
            // the timeout.
            Assert.Equal(40, (int)game.DecodePendingTimeoutBlocks(Call(game.CreatePendingTimeoutBlocksInput())));
        }

        [Fact]
        public void AnotherPlayerJoinsAndTheQueueOpens()
        {
            var id = CreateQueue(2, out _);
            // Another account joins through the node script; in a size-2 queue that fills slot 1,
            // the last slot.
            Chain("join " + id + " 1");

            var queue = game.DecodeQueues(Call(game.CreateQueuesInput(id.ToString())));
            Assert.Equal(1, (int)queue.State);
            Assert.True(queue.OStartBlock >= queue.PStartBlock);
            Assert.NotEqual(NullAddress, game.DecodeQueSlotBets(Call(game.CreateQueuesSlotsBetsInput(id.ToString(), "1"))).Player);
            Assert.Equal(new[] { false }, game.DecodeSlotsAvailability(Call(game.CreateSlotsAvailabilityInput(id.ToString()))).SlotsAvailabilityList);
        }

        [Fact]
        public void RevealsOpenTheQueueAndOneSlotWinsThePot()
        {
            var id = CreateQueue(2, out var randomness);
            Chain("join " + id + " 1");

            // The creator reveals its randomness for slot 0, and the event in the receipt names
            // that slot.
            var receipt = Send(game.CreateOpenCommitmentInput(address, id, 0, randomness));
            Assert.Equal(0, (int)receipt.DecodeAllEvents<BouncyRoulletteGameService.CommitmentOpened>()[0].Event.SlotIndex);
            // The node script reveals for the other player, so both slots are opened.
            Chain("reveal " + id);

            // Filters logs by event, game address and the queue id as the first indexed topic, so
            // events from other queues are left out.
            var opened = Logs(BouncyRoulletteGameService.CommitmentOpenedDTO.GetEventABI(), id).DecodeAllEvents<BouncyRoulletteGameService.CommitmentOpenedDTO>();
            Assert.Equal(new[] { 0, 1 }, opened.Select(e => (int)e.Event.SlotIndex).OrderBy(s => s));
            var won = Logs(BouncyRoulletteGameService.PlayerWonDTO.GetEventABI(), id).DecodeAllEvents<BouncyRoulletteGameService.PlayerWonDTO>();
            Assert.Single(won);
            Assert.Equal(id, won[0].Event.QueueID);
            Assert.InRange((int)won[0].Event.SlotIndex, 0, 1);
            // Two players each bet 2 tokens, so the pot is 4 tokens, 4×10^18 wei.
            Assert.Equal(UnitConversion.Convert.ToWei(4), won[0].Event.WinAmount);
            Assert.Equal(3, (int)game.DecodeQueues(Call(game.CreateQueuesInput(id.ToString()))).State);
        }

        [Fact]
        public void TokenBalanceAndAllowance()
        {
            // Balances and allowances decode to whole tokens (100m), while CreateApproveInput
            // takes wei, so 7 tokens are passed as ToWei(7).
            Assert.Equal(100m, token.DecodeBalance(Call(token.CreateBalanceOfInput(address))));
            Send(token.CreateApproveInput(UnitConversion.Convert.ToWei(7), address));
            Assert.Equal(7m, token.DecodeAllowance(Call(token.CreateAllowanceInput(address))));
            Send(token.CreateIncreaseApprovalInput(5, address));
            Send(token.CreateDecreaseApprovalInput(2, address));
            // The increase and decrease inputs take plain token counts, so the allowance is 7 + 5
            // − 2 = 10.
            Assert.Equal(10m, token.DecodeAllowance(Call(token.CreateAllowanceInput(address))));
        }

        [Fact]
        public void PendingQueueTimesOutAndRefunds()
        {
            var id = CreateQueue(3, out _);
            // The 2-token bet leaves 98 of the faucet's 100; the approval of 10 moves no tokens by
            // itself.
            Assert.Equal(98m, token.DecodeBalance(Call(token.CreateBalanceOfInput(address))));
            // Mines the 40 blocks of the pending timeout.
            Chain("mine 40");

            var block = new EthBlockNumberUnityRequest(Url);
            Run(block.SendRequest());
            var queue = game.DecodeQueues(Call(game.CreateQueuesInput(id.ToString())));
            // The current block read back must be at least 40 past the block at which the queue
            // went pending.
            Assert.True(block.Result.Value >= queue.PStartBlock + 40);

            Chain("join " + id + " 1");
            // A join after the timeout leaves the queue in state 2 instead of filling it, and the
            // creator's 2 tokens come back, from 98 to 100.
            Assert.Equal(2, (int)game.DecodeQueues(Call(game.CreateQueuesInput(id.ToString()))).State);
            Assert.Equal(100m, token.DecodeBalance(Call(token.CreateBalanceOfInput(address))));
        }

        // Approves the game for 10 tokens and creates a queue betting 2 tokens with numerator 1.
        BigInteger CreateQueue(byte size, out byte[] randomness)
        {
            Send(token.CreateApproveInput(UnitConversion.Convert.ToWei(10), address));
            var randHash = new RandHashUtils();
            randomness = randHash.CreateRandBytes();
            // Size, a bet of 2 tokens in wei, a numerator of 1 and the hash of the randomness as
            // commitment; the randomness itself goes back to the caller for a later reveal.
            var receipt = Send(game.CreateCreateQueueInput(address, size, UnitConversion.Convert.ToWei(2), 1, randHash.GetByteHash(randomness)));
            // The id is taken from the first QueueStateChanged event in the receipt.
            return receipt.DecodeAllEvents<BouncyRoulletteGameService.QueueStateChanged>()[0].Event.QueueID;
        }

        string Call(CallInput input)
        {
            var request = new EthCallUnityRequest(Url);
            // Runs an eth_call against the latest block; a request error fails the test, and the
            // raw hex result is returned for the service's Decode methods.
            Run(request.SendRequest(input, BlockParameter.CreateLatest()));
            Assert.Null(request.Exception);
            return request.Result;
        }

        TransactionReceipt Send(TransactionInput input)
        {
            // Signs locally with the test's key and sends from its address.
            var request = new TransactionSignedUnityRequest(Url, key, address);
            Run(request.SignAndSendTransaction(input));
            Assert.Null(request.Exception);
            var polling = new TransactionReceiptPollingRequest(Url);
            Run(polling.PollForReceipt(request.Result, 2));
            // Receipt status 1 is a successful transaction; a reverted one gives 0 and fails the
            // test here.
            Assert.Equal(1, (int)polling.Result.Status.Value);
            return polling.Result;
        }

        FilterLog[] Logs(Nethereum.ABI.Model.EventABI eventAbi, BigInteger id)
        {
            var request = new EthGetLogsUnityRequest(Url);
            Run(request.SendRequest(EventExtensions.CreateFilterInput<BigInteger>(eventAbi, BouncyRoulletteGameService.ADDRESS, id)));
            Assert.Null(request.Exception);
            return request.Result;
        }

        // Steps a coroutine to its end, nested coroutines included; waits pass at once.
        static void Run(IEnumerator routine)
        {
            // An inner routine is stepped to its end before the outer routine moves on, and any
            // other yielded value is passed over.
            while (routine.MoveNext())
                if (routine.Current is IEnumerator inner)
                    Run(inner);
        }

        // The path of stubs/chain/chain.js, found upwards from the test build.
        internal static string Script()
        {
            var dir = AppContext.BaseDirectory;
            // At the filesystem root GetDirectoryName gives null and Path.Combine then throws, so
            // a missing folder ends the test with that exception instead of looping forever.
            while (!Directory.Exists(Path.Combine(dir, "stubs", "chain")))
                dir = Path.GetDirectoryName(dir);
            return Path.Combine(dir, "stubs", "chain", "chain.js");
        }

        // Runs stubs/chain/chain.js with the arguments; the node's other players, faucet and time.
        internal static string Chain(string arguments)
        {
            // Starts node with the script path followed by the command, such as "fund" with an
            // address or "join" with a queue id, as one argument string.
            var info = new ProcessStartInfo("node", Script() + " " + arguments)
            {
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            using (var process = Process.Start(info))
            {
                // Both streams are read before WaitForExit and joined, so a failure message shows
                // everything the script printed.
                var output = process.StandardOutput.ReadToEnd() + process.StandardError.ReadToEnd();
                process.WaitForExit();
                // A non-zero exit fails the test with the script's output as the message.
                Assert.True(process.ExitCode == 0, output);
                return output;
            }
        }
    }
}
