using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Nethereum.Hex.HexConvertors.Extensions;
using Nethereum.Signer;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Tests.ChainTests;

/// <summary>
/// The game scene as a new user plays it against the local chain (ETH_NODE_URL): an account in the
/// book, unlocked in the holder, reaches the table through the start menu; the chain script
/// funds it and plays the other players and time.
/// </summary>
public class GameSceneTests
{
    string address;

    SceneTest Player(string fund = "10 100")
    {
        var t = new SceneTest();
        var key = EthECKey.GenerateKey();
        address = key.GetPublicAddress();
        SaveSystem.SaveAccount(new AccountData("player", address, "{}"));
        if (fund != null) Chain("fund " + address + " " + fund);
        t.Host.Start("start");
        PersistentAccountManager.accountManager.SetPublicAddress(address);
        PersistentAccountManager.accountManager.SetPKey(key.GetPrivateKeyAsBytes().ToHex(true));
        t.Run("click Play", "wait 1");
        return t;
    }

    /// <summary>Creates a game through the create panel and returns its id once its board loaded.</summary>
    static int Create(SceneTest t, int sizeIndex, string bet = "2", string allowance = "10")
    {
        if (allowance != null) t.Run("click ChangeAllowance", "type AllowanceAmount " + allowance, "click RaiseAllowance", "wait 3");
        t.Run("click NewGame", "select QueueSize " + sizeIndex, "type BetAmount " + bet, "click CreateOK");
        int id = int.Parse(Text(t, "TxText").Split(": ")[1]);
        t.Run("wait 9", "click CloseLog");
        Assert.StartsWith("game ID: " + id + " ", Text(t, "GameId"));
        return id;
    }

    static string Text(SceneTest t, string name) => t.Find(name).GetComponent<TMP_Text>().text;
    static bool Pressable(SceneTest t, string name) => t.Find(name).GetComponent<Button>().interactable;
    static bool Shown(SceneTest t, string name) => t.Find(name)?.activeInHierarchy == true;
    static Token[] Tokens(SceneTest t, int slot) => t.Find("Holder" + slot).GetComponentsInChildren<Token>();
    // The spin is read after as many steps as its prediction ran (6 s and one).
    static void Frames(int n) { for (int i = 0; i < n; i++) Engine.Frame(); }
    static T The<T>() => Engine.AllObjects.Select(g => g.GetComponent<T>()).First(c => c != null);

    [Fact]
    public void UserInfoShowsTheFiguresAndChangesTheAllowance()
    {
        using var t = Player();
        Assert.Equal((address, "10", "100", "0"), (Text(t, "Address"), Text(t, "Ether"), Text(t, "Tokens"), Text(t, "Allowance")));

        t.Run("click ChangeAllowance", "type AllowanceAmount 7", "click RaiseAllowance");
        Assert.Equal("transaction mined", Text(t, "TxText"));
        Assert.StartsWith("0x", Text(t, "TxHash"));
        t.Run("wait 3");
        Assert.Equal("7", Text(t, "Allowance"));
        Assert.False(Shown(t, "TxMessage"));

        // Lowering approves the amount in whole tokens, as raising does; reopening the panel reads it.
        t.Run("type AllowanceAmount 3", "click LowerAllowance", "wait 3", "click User", "click User");
        Assert.Equal(3m, The<UserInfo>().GetCurrentAllowance());
        Assert.Equal("3", Text(t, "Allowance"));
        t.Run("click RaiseAllowance", "wait 3", "click WithdrawAllowance", "wait 3");
        Assert.Equal(0m, The<UserInfo>().GetCurrentAllowance());
        Assert.Equal("0", Text(t, "Allowance"));
    }

    static List<GameListEntry> Entries() => Engine.AllObjects.Select(g => g.GetComponent<GameListEntry>()).Where(e => e != null && e.gameObject.activeInHierarchy).ToList();

    [Fact]
    public void TheGamesListShowsTheTenNewestQueuesAndLoadsThePickedOne()
    {
        // A freshly started chain holds fewer than ten games: all are listed, newest first, and
        // the list plays its animation.
        using (new FreshChain())
        using (var fresh = Player())
        {
            for (int i = 0; i < 2; i++) Create(fresh, 0, "1", i == 0 ? "20" : null);
            int from = fresh.Output.Count;
            fresh.Run("click LoadGame", "wait 2");
            Assert.Equal(new[] { "GAME # 1", "GAME # 0" }, Entries().Select(e => e.idTxt.text));
            Assert.Contains("SequenceForward", fresh.Output.Skip(from));
        }

        using var t = Player();
        int last = 0;
        for (int i = 0; i < 10; i++) last = Create(t, 0, "1", i == 0 ? "20" : null);

        t.Run("click LoadGame", "wait 2");
        var entries = Entries();
        Assert.Equal(Enumerable.Range(0, 10).Select(i => "GAME # " + (last - i)), entries.Select(e => e.idTxt.text));
        Assert.All(entries, e => Assert.Equal(("Accepting bets", "size 2 | free slots 1 | bet 1"), (e.stateTxt.text, e.detailsTxt.text)));

        t.Run("click GameEntry#3", "wait 2");
        Assert.False(Shown(t, "LoadPanel"));
        Assert.Equal("game ID: " + (last - 2) + " bet amount: 1", Text(t, "GameId"));

        // With the node out of reach no queue is read, and no entry repeats one read before.
        var node = Environment.GetEnvironmentVariable("ETH_NODE_URL");
        Environment.SetEnvironmentVariable("ETH_NODE_URL", "http://127.0.0.1:9");
        t.Run("click LoadGame", "wait 2");
        Environment.SetEnvironmentVariable("ETH_NODE_URL", node);
        Assert.Empty(Entries());
    }

    [Fact]
    public void CreatingAGameReportsEachMissingRequirementThenLoadsItsBoard()
    {
        using var t = Player(fund: null);
        t.Run("click NewGame", "select QueueSize 1", "type BetAmount 2", "click CreateOK");
        Assert.Equal("please add some ether to your account", Text(t, "NotificationText"));

        Chain("fund " + address + " 1 0");
        t.Run("click User", "click User", "click CreateOK");
        Assert.Matches("^please add some [A-Z]+ to your account$", Text(t, "NotificationText"));
        Assert.DoesNotContain("ether", Text(t, "NotificationText"));

        Chain("fund " + address + " 0 100");
        t.Run("click User", "click User", "click CreateOK");
        Assert.Equal("please increase the Allowance", Text(t, "NotificationText"));
        Assert.True(Shown(t, "AllowancePanel"));

        // After a size change the chance sent is the first one the refilled list shows.
        t.Run("select QueueSize 2", "select WinChance 2", "select QueueSize 1");
        t.Run("click NotificationOK", "type AllowanceAmount 2", "click RaiseAllowance", "wait 3", "click CreateOK");
        Assert.False(Shown(t, "CreatePanel"));
        Assert.StartsWith("transaction mined\nNew Game Id: ", Text(t, "TxText"));
        t.Run("wait 9");
        Assert.Equal("game ID: " + Text(t, "TxText").Split(": ")[1] + " bet amount: 2", Text(t, "GameId"));
        Assert.Single(Tokens(t, 1));
        Assert.Equal("33.3 %", Text(t, "GreenPercent"));

        // A game the chain refuses (more tokens than the user holds) loads no board.
        int from = t.Output.Count;
        t.Run("type AllowanceAmount 150", "click RaiseAllowance", "wait 3", "click NewGame", "type BetAmount 150", "click CreateOK", "wait 9");
        Assert.StartsWith("ERROR ", Text(t, "TxText"));
        Assert.DoesNotContain(t.Output.Skip(from), l => l.StartsWith("CheckQueueWithID"));
    }

    [Fact]
    public void TheBoardShowsItsSlotsPollsForBetsCountsDownAndExpires()
    {
        using var t = Player();
        int id = Create(t, 1);
        Assert.Equal(("33.3%", "X3.0", "66.7%", "X1.5"), (Text(t, "Percent1"), Text(t, "Multiplier1"), Text(t, "Percent2"), Text(t, "Multiplier2")));
        Assert.True(Pressable(t, "Slot1") && Pressable(t, "Slot2"));
        Assert.False(Shown(t, "Slot3"));

        Chain($"join {id} 2");
        t.Run("wait 11");
        Assert.Single(Tokens(t, 1));
        Assert.Single(Tokens(t, 2));
        Assert.Matches("^3[0-9] blocks$", Text(t, "TimeoutText"));

        t.Run("type LogSlot 1", "click CheckQueue", "click CheckSlot", "click CheckAvailability");
        var log = Text(t, "LogText");
        Assert.Contains("\nID: " + id + "\nSize: 3", log);
        Assert.Contains("winningPrNum: 2", log.Substring(log.LastIndexOf("Player:")));
        Assert.EndsWith("probabilityNum: 1\nis available: True\n\nprobabilityNum: 2\nis available: True", log);

        Chain("mine 40");
        t.Run("wait 11");
        Assert.True(Shown(t, "Expired"));
        Assert.False(Shown(t, "Timeout"));
        Assert.False(Pressable(t, "Slot1"));
    }

    [Fact]
    public void BettingNeedsTheAllowanceThenSendsTheBetAndTheBoardReloads()
    {
        using var t = Player();
        int id = Create(t, 2, allowance: "2");
        t.Run("click Slot3");
        Assert.Equal("please increase allowance", Text(t, "TxText"));
        Assert.False(Shown(t, "ConfirmBet"));

        t.Run("wait 3", "type AllowanceAmount 10", "click RaiseAllowance", "wait 3", "click Slot3");
        Assert.Single(Tokens(t, 3));
        Assert.Equal("75.0 %", Text(t, "GreenPercent"));
        t.Run("click ConfirmBet");
        Assert.Equal("transaction mined", Text(t, "TxText"));
        t.Run("wait 9");
        Assert.Equal("1, 3, ", Text(t, "BetsOnSlots"));
        Assert.Equal(1, Tokens(t, 3).Single().GetSlotIdx());
        Assert.Contains($"Player: {address}\nwinningPrNum: 3", Text(t, "LogText"));

        AndroidJavaObject.installedPackages = new() { "org.telegram.messenger" };
        t.Run("click Share", "focus on");
        AndroidJavaObject.installedPackages = new();
        Assert.True(t.Said("Here is my Game ID: " + id + "\", package=\"org.telegram.messenger\""));
    }

    /// <summary>A game of three: the player's bet at 33.3% and two others at 66.7%, who reveal
    /// before the player, or after, when the board's poll finds the end. Returns the winning slot.</summary>
    int PlayToTheEnd(SceneTest t, bool othersRevealLast = false)
    {
        int id = Create(t, 1);
        Chain($"join {id} 2");
        Chain($"join {id} 2");
        t.Run("wait 11");
        var own = Tokens(t, 1).Single();
        Assert.True(own.fxSystem.activeSelf);
        Assert.Equal(new[] { 1, 2 }, Tokens(t, 2).Select(k => k.GetSlotIdx()));
        if (!othersRevealLast) Chain($"reveal {id}");

        t.Run("click Token(Clone)#2");
        Assert.Equal(Tokens(t, 2)[0].GetAddress(), Text(t, "AddressText"));
        Assert.False(Shown(t, "BetConfirm"));
        t.Run("click Token(Clone)#1");
        Assert.Equal(address, Text(t, "AddressText"));
        t.Run("click ConfirmReveal");
        Assert.Equal(own.colorOpened, own.revealImage.color);
        t.Run("wait 2");
        if (othersRevealLast)
        {
            Chain($"reveal {id}");
            t.Run("wait 10");
        }
        Assert.True(Shown(t, "Spin"));
        Assert.False(Shown(t, "Timeout"));
        Assert.True(Engine.RunUntil(() => Pressable(t, "Spin"), 10));
        return int.Parse(t.Output.Last(l => l.StartsWith("event 0 qID")).Split(' ')[5]);
    }

    /// <summary>The wheel texture's colour under the ball, as the spin reads it.</summary>
    static Color UnderTheBall()
    {
        var spin = The<SpinController>();
        Assert.True(Physics.Raycast(new Ray(spin.ball.position, -Vector3.up), out var hit, 0.1f, 1 << 8));
        RenderTexture.active = spin.mainTexture;
        var pixel = new Texture2D(1, 1);
        pixel.ReadPixels(new Rect(hit.textureCoord.x * 512, hit.textureCoord.y * 512, 1, 1), 0, 0);
        return pixel.GetPixel(0, 0);
    }

    [Fact]
    public void AFullGameRevealsAndWorksOutASpinOfThePlayersOutcome()
    {
        using var t = Player();
        int winner = PlayToTheEnd(t, othersRevealLast: true);
        Assert.Equal(winner == 0 ? Color.green : Color.red, UnderTheBall());

        t.Run($"click LoadGame", "type QueueId " + Text(t, "GameId").Split(' ')[2], "click LoadOK", "wait 2");
        Assert.True(Tokens(t, winner == 0 ? 1 : 2).Single(k => k.GetSlotIdx() == winner).winFxSystem.activeSelf);
    }

    /// <summary>The slot the game contract draws once every slot is open (Game.sol's _finish): the
    /// hash of the revealed values in slot order, the player's first, against the numerators.</summary>
    static int Winner(int id, string own, params int[] numerators)
    {
        var state = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(Script()), "state", $"queue-{id}.json");
        var others = System.Text.Json.JsonDocument.Parse(System.IO.File.ReadAllText(state)).RootElement.EnumerateArray().Select(p => p.GetProperty("randomness").GetString());
        var hash = new Nethereum.Util.Sha3Keccack().CalculateHash(others.Prepend(own).SelectMany(r => r.HexToByteArray()).ToArray());
        var r = new System.Numerics.BigInteger(hash, isUnsigned: true, isBigEndian: true) % numerators.Sum();
        int w = 0;
        while (r >= numerators[w]) r -= numerators[w++];
        return w;
    }

    [Fact]
    public void ARevealThatOpensNothingFailsAndAnotherPlayersWinIsNotTheViewers()
    {
        int id, winner;
        using (var t = Player())
        {
            // A reveal past the opening timeout opens no slot, and says so.
            int late = Create(t, 0);
            Chain($"join {late} 1");
            t.Run("wait 11");
            Chain("mine 40");
            t.Run("click Token(Clone)#1", "click ConfirmReveal");
            Assert.Equal("ERROR transaction failed", Text(t, "TxText"));

            // A game of three that the player reveals in, whose winner is known before the others reveal.
            id = Create(t, 1);
            var own = t.Output.Last(l => l.StartsWith("RANDOMNESS: ")).Split(' ')[1];
            Chain($"join {id} 2");
            Chain($"join {id} 2");
            t.Run("wait 11", "click Token(Clone)#1", "click ConfirmReveal", "wait 2");
            winner = Winner(id, own, 1, 2, 2);
        }

        // Another user picks, in a game of their own, the slot button whose index is the winner's
        // slot, then watches that game end: the spin worked out for them is a loss.
        using var v = Player();
        Create(v, 3);
        v.Run($"click Slot{winner + 1}", "click LoadGame", $"type QueueId {id}", "click LoadOK", "wait 2");
        Chain($"reveal {id}");
        v.Run("wait 11");
        Assert.True(Engine.RunUntil(() => Pressable(v, "Spin"), 10));
        Assert.Equal(Color.red, UnderTheBall());
    }

    [Fact]
    public void TheSpinReplaysLiveWithSoundsThenShowsTheWin()
    {
        using var t = Player();
        int winner = PlayToTheEnd(t);
        var predicted = UnderTheBall();
        var spin = The<SpinController>();
        // A token the figure has not read yet.
        Chain("fund " + address + " 0 1");
        t.Run("click Spin");
        Frames(24);
        Assert.True(Shown(t, "SpinPanel"));
        Assert.NotEqual(Quaternion.identity, spin.rotor.rotation);
        Assert.True(t.Said("[audio] Ball: play roll"));
        Assert.Contains(t.Output, l => l.StartsWith("[audio] BallImpact: one shot impact-"));
        Frames(276);
        Assert.True(spin.ball.GetComponent<AudioSource>().volume <= 0);
        Assert.Equal(predicted, UnderTheBall());
        Assert.True(Tokens(t, winner == 0 ? 1 : 2).Single(k => k.GetSlotIdx() == winner).winFxSystem.activeSelf);
        // The user's token figure is the chain's: the winner takes the pot of three bets of 2.
        Assert.Equal(winner == 0 ? "105" : "99", Text(t, "Tokens"));

        t.Run("click Skip", "wait 1", "click Leave");
        Assert.False(Shown(t, "SpinPanel"));
        int left = t.Output.Count;
        t.Run("wait 21");
        Assert.DoesNotContain(t.Output.Skip(left), l => l.Contains("PollBetSlot") || l.Contains("expiringInNBlocks") || l.Contains("Check Opened"));
    }

    [Fact]
    public void ASpinIsWorkedOutForEachOutcome()
    {
        using var t = new SceneTest("game");
        The<DynTexture>().OnBetOpened(25);
        var spin = The<SpinController>();
        foreach (var (outcome, colour) in new[] { (0, Color.red), (1, Color.green) })
        {
            spin.spinBtn.interactable = false;
            spin.PedictSpin(outcome);
            Assert.True(Engine.RunUntil(() => spin.spinBtn.interactable, 10));
            Assert.Equal(colour, UnderTheBall());
            spin.RunLastSim();
            Frames(301);
            Assert.Equal(colour, UnderTheBall());
        }
    }

    /// <summary>A freshly started chain (the README's start) on a free port, which the requests
    /// and the chain script use until it is disposed.</summary>
    sealed class FreshChain : IDisposable
    {
        readonly Process node;
        readonly string main = Environment.GetEnvironmentVariable("ETH_NODE_URL");

        public FreshChain()
        {
            var free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            int port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            var info = new ProcessStartInfo("node", Script() + " start") { RedirectStandardOutput = true };
            info.Environment["CHAIN_PORT"] = port.ToString();
            node = Process.Start(info);
            while (!node.StandardOutput.ReadLine().StartsWith("chain ready")) { }
            Environment.SetEnvironmentVariable("ETH_NODE_URL", "http://127.0.0.1:" + port);
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("ETH_NODE_URL", main);
            node.Kill();
            node.WaitForExit();
            node.Dispose();
        }
    }
}
