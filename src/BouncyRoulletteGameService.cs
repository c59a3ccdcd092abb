/*
 * Wraps a Nethereum Contract that has the game's ABI and address but no Web3 client, so nothing
 * here touches the network. Each Create method only builds the call or transaction input for
 * another component to send, and each Decode method turns the hex result that comes back into a
 * value or DTO. Read-only functions yield CallInput, while state-changing ones yield
 * TransactionInput with the sender's address as from. The nested classes map output tuples and
 * event logs by their parameter order, and the queue id is the indexed field of every event.
 */
using System.Collections.Generic;
using System.Numerics;
using Nethereum.ABI.FunctionEncoding.Attributes;
using Nethereum.ABI.Model;
using Nethereum.Contracts;
using Nethereum.RPC.Eth.DTOs;

/// <summary>
/// Encodes the calls and transactions of the game contract and decodes its answers and events.
/// </summary>
public class BouncyRoulletteGameService
{
    /// <summary>
    /// The contract address that every input built here is directed to.
    /// </summary>
    public const string ADDRESS = "0xab0f4a0b996363785a73ef4a14595403a89c7aee";

    /// <summary>
    /// Only functions appear in this ABI; the event classes below carry their own signatures
    /// through their attributes.
    /// </summary>
    private const string ABI = @"[
        {'type':'function','name':'queueIdCounter','inputs':[],'outputs':[{'type':'uint256'}]},
        {'type':'function','name':'queues','inputs':[{'type':'uint256'}],'outputs':[{'type':'uint256'},{'type':'uint8'},{'type':'uint256'},{'type':'uint256'},{'type':'uint8'},{'type':'uint256'}]},
        {'type':'function','name':'queuesSlotsBets','inputs':[{'type':'uint256'},{'type':'uint256'}],'outputs':[{'type':'address'},{'type':'uint8'},{'type':'bytes32'},{'type':'bytes32'},{'type':'uint256'}]},
        {'type':'function','name':'getSlotsAvailability','inputs':[{'type':'uint256'}],'outputs':[{'type':'bool[]'}]},
        {'type':'function','name':'createQueue','inputs':[{'type':'uint8'},{'type':'uint256'},{'type':'uint8'},{'type':'bytes32'}],'outputs':[]},
        {'type':'function','name':'placeBet','inputs':[{'type':'uint256'},{'type':'uint8'},{'type':'bytes32'}],'outputs':[]},
        {'type':'function','name':'openCommitment','inputs':[{'type':'uint256'},{'type':'uint256'},{'type':'bytes32'}],'outputs':[]},
        {'type':'function','name':'pendingTimeoutBlocks','inputs':[],'outputs':[{'type':'uint256'}]},
        {'type':'function','name':'openingTimeoutBlocks','inputs':[],'outputs':[{'type':'uint256'}]}
    ]";

    /// <summary>
    /// A null Web3 means this contract object can encode and decode but cannot send anything.
    /// </summary>
    private Contract contract = new Contract(null, ABI, ADDRESS);

    [FunctionOutput]
    public class Queues
    {
        /// <summary>
        /// Order numbers 1 to 6 must follow the six outputs of queues; the uint8 size and state
        /// each fit in a byte.
        /// </summary>
        [Parameter("uint256", "id", 1)] public BigInteger ID { get; set; }
        [Parameter("uint8", "size", 2)] public byte Size { get; set; }
        [Parameter("uint256", "pendingStartBlock", 3)] public BigInteger PStartBlock { get; set; }
        [Parameter("uint256", "openingStartBlock", 4)] public BigInteger OStartBlock { get; set; }
        [Parameter("uint8", "state", 5)] public byte State { get; set; }
        [Parameter("uint256", "betAmount", 6)] public BigInteger BetAmount { get; set; }
    }

    [FunctionOutput]
    public class QueSlotBets
    {
        [Parameter("address", "player", 1)] public string Player { get; set; }
        [Parameter("uint8", "winningProbabilityNumerator", 2)] public byte WinningProbabilityNumerator { get; set; }
        /// <summary>
        /// The bytes32 commitment and randomness decode to byte arrays of 32 bytes.
        /// </summary>
        [Parameter("bytes32", "randomnessCommitment", 3)] public byte[] RandomnessCommitment { get; set; }
        [Parameter("bytes32", "randomness", 4)] public byte[] Randomness { get; set; }
        [Parameter("uint256", "slotIndex", 5)] public BigInteger SlotIndex { get; set; }
    }

    [FunctionOutput]
    public class SlotsAvailability
    {
        /// <summary>
        /// Holds one flag per slot of the queue, read from an unnamed dynamic bool array output.
        /// </summary>
        [Parameter("bool[]", "", 1)] public List<bool> SlotsAvailabilityList { get; set; }
    }

    [Event("QueueStateChanged")]
    public class QueueStateChanged : IEventDTO
    {
        /// <summary>
        /// Marked indexed, the queue id is read from a log topic, while the state comes from the
        /// log data.
        /// </summary>
        [Parameter("uint256", "queueId", 1, true)] public BigInteger QueueID { get; set; }
        [Parameter("uint8", "state", 2, false)] public byte QueueState { get; set; }
    }

    [Event("CommitmentOpened")]
    public class CommitmentOpened : IEventDTO
    {
        [Parameter("uint256", "queueId", 1, true)] public BigInteger QueueID { get; set; }
        [Parameter("uint256", "slotIndex", 2, false)] public BigInteger SlotIndex { get; set; }
    }

    /// <summary>
    /// Shares the event name and fields of CommitmentOpened and only adds a way to get its event
    /// ABI from the typed registry.
    /// </summary>
    [Event("CommitmentOpened")]
    public class CommitmentOpenedDTO : CommitmentOpened
    {
        public static EventABI GetEventABI() { return ABITypedRegistry.GetEvent<CommitmentOpenedDTO>(); }
    }

    [Event("PlayerWon")]
    public class PlayerWonDTO : IEventDTO
    {
        [Parameter("uint256", "queueId", 1, true)] public BigInteger QueueID { get; set; }
        [Parameter("uint256", "slotIndex", 2, false)] public BigInteger SlotIndex { get; set; }
        [Parameter("uint256", "winAmount", 3, false)] public BigInteger WinAmount { get; set; }

        public static EventABI GetEventABI() { return ABITypedRegistry.GetEvent<PlayerWonDTO>(); }
    }

    public CallInput CreateQueueIdCounterInput()
    {
        return contract.GetFunction("queueIdCounter").CreateCallInput();
    }

    public BigInteger DecodeQueueIdCounter(string result)
    {
        return contract.GetFunction("queueIdCounter").DecodeTypeOutput<BigInteger>(result);
    }

    public CallInput CreateQueuesInput(string id)
    {
        // The id arrives as decimal text and BigInteger.Parse throws on text that is not a number;
        // "12" asks for queue 12.
        return contract.GetFunction("queues").CreateCallInput(BigInteger.Parse(id));
    }

    public Queues DecodeQueues(string result)
    {
        return contract.GetFunction("queues").DecodeDTOTypeOutput<Queues>(result);
    }

    public CallInput CreateQueuesSlotsBetsInput(string id, string slot)
    {
        // Queue id and slot index are both parsed from text the same way, id first as the function
        // expects.
        return contract.GetFunction("queuesSlotsBets").CreateCallInput(BigInteger.Parse(id), BigInteger.Parse(slot));
    }

    public QueSlotBets DecodeQueSlotBets(string result)
    {
        return contract.GetFunction("queuesSlotsBets").DecodeDTOTypeOutput<QueSlotBets>(result);
    }

    public CallInput CreateSlotsAvailabilityInput(string id)
    {
        return contract.GetFunction("getSlotsAvailability").CreateCallInput(BigInteger.Parse(id));
    }

    public SlotsAvailability DecodeSlotsAvailability(string result)
    {
        return contract.GetFunction("getSlotsAvailability").DecodeDTOTypeOutput<SlotsAvailability>(result);
    }

    public TransactionInput CreateCreateQueueInput(string address, byte size, BigInteger betAmount, byte numerator, byte[] commitment)
    {
        // Arguments follow createQueue's inputs: size as uint8, bet amount as uint256, numerator
        // as uint8 and commitment as bytes32.
        return contract.GetFunction("createQueue").CreateTransactionInput(address, size, betAmount, numerator, commitment);
    }

    public TransactionInput CreatePlaceBetInput(string address, BigInteger id, byte numerator, byte[] commitment)
    {
        // Unlike the read inputs, the queue id is already a number here; numerator and commitment
        // follow it as in the ABI.
        return contract.GetFunction("placeBet").CreateTransactionInput(address, id, numerator, commitment);
    }

    public TransactionInput CreateOpenCommitmentInput(string address, BigInteger id, BigInteger slot, byte[] randomness)
    {
        // The revealed randomness fills the bytes32 input that follows the queue id and slot.
        return contract.GetFunction("openCommitment").CreateTransactionInput(address, id, slot, randomness);
    }

    public CallInput CreatePendingTimeoutBlocksInput()
    {
        // Takes no arguments; the answer is read with the decode method below.
        return contract.GetFunction("pendingTimeoutBlocks").CreateCallInput();
    }

    public CallInput CreateOpeningTimeoutBlocksInput()
    {
        return contract.GetFunction("openingTimeoutBlocks").CreateCallInput();
    }

    // Both timeouts are a single uint256, so this decodes either answer.
    public BigInteger DecodePendingTimeoutBlocks(string result)
    {
        return contract.GetFunction("pendingTimeoutBlocks").DecodeTypeOutput<BigInteger>(result);
    }
}
