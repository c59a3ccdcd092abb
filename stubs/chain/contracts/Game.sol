// SPDX-License-Identifier: MIT
// Stand-in for the game contract (the game's server on the network): queues of bets with
// hash commitments, reveals, one winner per queue chosen from all revealed values, timeouts in blocks.
// Installed from its runtime code (no constructor): state lives in constants and storage only.
pragma solidity ^0.8.0;

interface IToken {
    function transfer(address to, uint256 value) external returns (bool);
    function transferFrom(address from, address to, uint256 value) external returns (bool);
}

contract Game {
    IToken constant TOKEN = IToken(0x5D3F1e7C2a9B4e8F6c0D1A2b3C4D5E6F7A8B9c0D);
    uint256 public constant pendingTimeoutBlocks = 40;
    uint256 public constant openingTimeoutBlocks = 40;

    uint8 constant PENDING = 0;
    uint8 constant OPENING = 1;
    uint8 constant TIMED_OUT = 2;
    uint8 constant FINISHED = 3;

    struct Queue {
        uint256 id;
        uint8 size;
        uint256 pendingStartBlock;
        uint256 openingStartBlock;
        uint8 state;
        uint256 betAmount;
    }

    struct Bet {
        address player;
        uint8 winningProbabilityNumerator;
        bytes32 randomnessCommitment;
        bytes32 randomness;
        uint256 slotIndex;
    }

    uint256 public queueIdCounter;
    mapping(uint256 => Queue) public queues;
    mapping(uint256 => mapping(uint256 => Bet)) public queuesSlotsBets;
    mapping(uint256 => uint256) betsCount;
    mapping(uint256 => uint256) openedCount;

    event QueueStateChanged(uint256 indexed queueId, uint8 state);
    event CommitmentOpened(uint256 indexed queueId, uint256 slotIndex);
    event PlayerWon(uint256 indexed queueId, uint256 slotIndex, uint256 winAmount);

    function getSlotsAvailability(uint256 id) public view returns (bool[] memory slots) {
        Queue storage q = queues[id];
        if (q.size < 2) return new bool[](0);
        slots = new bool[](q.size - 1);
        bool free = q.state == PENDING && betsCount[id] < q.size;
        for (uint256 i = 0; i < slots.length; i++) slots[i] = free;
    }

    function createQueue(uint8 size, uint256 betAmount, uint8 numerator, bytes32 commitment) public {
        require(size >= 2, "size below 2");
        require(betAmount > 0, "bet amount is zero");
        uint256 id = queueIdCounter++;
        queues[id] = Queue(id, size, block.number, 0, PENDING, betAmount);
        emit QueueStateChanged(id, PENDING);
        _bet(id, numerator, commitment);
    }

    function placeBet(uint256 id, uint8 numerator, bytes32 commitment) public {
        if (_timedOut(id)) return;
        require(queues[id].size > 0 && queues[id].state == PENDING, "queue not accepting bets");
        _bet(id, numerator, commitment);
    }

    function openCommitment(uint256 id, uint256 slot, bytes32 randomness) public {
        if (_timedOut(id)) return;
        Queue storage q = queues[id];
        require(q.state == OPENING, "queue not opening");
        Bet storage b = queuesSlotsBets[id][slot];
        require(slot < q.size && b.player == msg.sender, "not your slot");
        require(b.randomness == bytes32(0), "already open");
        require(keccak256(abi.encodePacked(randomness)) == b.randomnessCommitment, "does not match the commitment");
        b.randomness = randomness;
        emit CommitmentOpened(id, slot);
        if (++openedCount[id] == q.size) _finish(id);
    }

    function _bet(uint256 id, uint8 numerator, bytes32 commitment) private {
        Queue storage q = queues[id];
        require(numerator >= 1 && numerator < q.size, "numerator out of range");
        require(TOKEN.transferFrom(msg.sender, address(this), q.betAmount), "token transfer failed");
        uint256 slot = betsCount[id]++;
        queuesSlotsBets[id][slot] = Bet(msg.sender, numerator, commitment, bytes32(0), slot);
        if (slot + 1 == q.size) {
            q.state = OPENING;
            q.openingStartBlock = block.number;
            emit QueueStateChanged(id, OPENING);
        }
    }

    function _finish(uint256 id) private {
        Queue storage q = queues[id];
        bytes memory all;
        uint256 total;
        for (uint256 i = 0; i < q.size; i++) {
            all = abi.encodePacked(all, queuesSlotsBets[id][i].randomness);
            total += queuesSlotsBets[id][i].winningProbabilityNumerator;
        }
        uint256 r = uint256(keccak256(all)) % total;
        uint256 winner;
        for (winner = 0; winner < q.size; winner++) {
            uint256 n = queuesSlotsBets[id][winner].winningProbabilityNumerator;
            if (r < n) break;
            r -= n;
        }
        uint256 pot = q.betAmount * q.size;
        q.state = FINISHED;
        require(TOKEN.transfer(queuesSlotsBets[id][winner].player, pot), "token transfer failed");
        emit PlayerWon(id, winner, pot);
        emit QueueStateChanged(id, FINISHED);
    }

    // Past its timeout a pending or opening queue is marked timed out and every bet refunded.
    function _timedOut(uint256 id) private returns (bool) {
        Queue storage q = queues[id];
        if (q.size == 0 || q.state > OPENING) return false;
        if (q.state == PENDING && block.number < q.pendingStartBlock + pendingTimeoutBlocks) return false;
        if (q.state == OPENING && block.number < q.openingStartBlock + openingTimeoutBlocks) return false;
        q.state = TIMED_OUT;
        for (uint256 i = 0; i < betsCount[id]; i++) {
            require(TOKEN.transfer(queuesSlotsBets[id][i].player, q.betAmount), "token transfer failed");
        }
        emit QueueStateChanged(id, TIMED_OUT);
        return true;
    }
}
