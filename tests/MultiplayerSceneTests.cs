using System;
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class MultiplayerSceneTests
{
    /// <summary>The scene from the start with a seeded draw, the page's queue as given; the game's
    /// static switches live on between scenes, so each test starts them as a fresh player does.</summary>
    static SceneTest Start(int seed = 1, string queueSize = null, string queueBets = null)
    {
        GameManager_LMP.canSpin = GameManager_LMP.isSpinning = false;
        UnityEngine.Random.InitState(seed);
        Environment.SetEnvironmentVariable("PAGE_QUEUE_SIZE", queueSize);
        Environment.SetEnvironmentVariable("PAGE_QUEUE_BETS", queueBets);
        var t = new SceneTest("multiplayer");
        Environment.SetEnvironmentVariable("PAGE_QUEUE_SIZE", null);
        Environment.SetEnvironmentVariable("PAGE_QUEUE_BETS", null);
        t.Run("wait 1", "click bluechip");
        return t;
    }

    static MultyPlayer_Panel Panel => GameManager_LMP.gmInstance.mpPanel;
    static Text[] Rows => Engine.AllObjects.Where(g => g.activeInHierarchy && g.name == "PlayerText").Select(g => g.GetComponent<Text>()).ToArray();
    static int[] Stacks(SceneTest t, int place) => t.Find("Place" + place).GetComponent<BettingPlace_LMP>().chipStacks.Select(s => s.GetValue()).ToArray();

    /// <summary>The current player bets on the place and confirms; the page reports the bet a
    /// second later.</summary>
    static void Bet(SceneTest t, int place) => t.Run($"click Place{place}", $"click Place{place}", "click Confirm", "wait 1.5");

    /// <summary>The current player spins; the result of the pocket the ball rests in.</summary>
    static int Spin(SceneTest t)
    {
        t.Output.Clear();
        t.Run("click Spin");
        Assert.True(Engine.RunUntil(() => t.Said("result is"), 30));
        return t.Said("result is : 1") ? 1 : 0;
    }

    [Fact]
    public void PlayersJoinThePagesQueueBetThroughThePageInTurnAndSpinInTurn()
    {
        using var t = Start(1, "3", "0");
        Assert.Equal(Enumerable.Range(1, 4).Select(i => $"player {i} | balance 10.0 | "), Rows.Select(r => r.text));
        Assert.Equal(new[] { Color.white, Color.black, Color.black, Color.black }, Rows.Select(r => r.color));
        t.Run("wait 1.2");
        Assert.Equal("Game Q size : 3 | Active Players : 1", t.Find("GameButtonText").GetComponent<Text>().text);

        // Joining sizes the table to the queue and replays its bet as player 1's.
        t.Run("click GameButton(Clone)", "wait 4.5");
        Assert.Equal(3, Rows.Length);
        Assert.Equal(new[] { 1, 0, 0 }, Stacks(t, 1));
        Assert.False(t.Find("Place3").activeSelf);

        // A bet waits for the page to report it before the turn moves on.
        t.Run("click Place2", "click Place2", "click Confirm");
        Assert.True(t.Said("[page] bet sent to queue 1: 33.3 % (place 2)"));
        Assert.Equal(1, Panel.currentPlayer);
        t.Run("wait 1.5");
        Assert.Equal(2, Panel.currentPlayer);
        Bet(t, 1);
        var queue = JsonUtility.FromJson<JS_API_InteropLayer.GameState>(t.Find("JS_API_InteropLayer").GetComponent<JS_API_InteropLayer>().AskForGameState());
        Assert.Equal(new[] { 0, 1, 0 }, queue.bets.Select(b => b.winningProbabilityNumerator));

        // The spin circuit: each player's result pays their coefficient.
        Assert.Equal(1, Panel.state);
        var coefficients = new[] { 1.5f, 3f, 1.5f };
        for (int player = 0; player < 3; player++)
        {
            int result = Spin(t);
            Assert.Equal($"player {player + 1} | balance {10 + result * coefficients[player]:F1} | ", Rows[player].text);
        }
        Assert.Equal(0, Panel.state);
        Assert.Equal(new[] { 0, 0, 0 }, Stacks(t, 1));
        Assert.False(t.Find("Spin").GetComponent<Button>().interactable);
    }

    [Fact]
    public void TheTurnMovesOnAConfirmedBetOnlyAndUndoAndClearTakeBackTheCurrentOne()
    {
        using var t = Start();
        t.Run("click Place1");
        Assert.Equal("player 1 | balance 10.0 | bet 75.0%", Rows[0].text);
        t.Run("click blackchip", "click Place2", "click bluechip");
        Assert.Equal(new[] { 1, 0 }, new[] { Stacks(t, 1)[0], Stacks(t, 2)[0] });
        t.Run("click Undo");
        Assert.Equal(0, Stacks(t, 1)[0]);
        t.Run("click Place2", "click Clear");
        Assert.Equal(0, Stacks(t, 2)[0]);
        Assert.False(t.Find("Undo").GetComponent<Button>().interactable);

        t.Run("click Place2", "click Bowl", "click Cancel", "wait 1.5");
        Assert.Equal(0, Panel.currentPlayer);
        t.Run("click Bowl", "click Confirm", "wait 1.5");
        Assert.Equal(1, Panel.currentPlayer);
        Assert.Equal(new[] { Color.black, Color.white }, Rows.Take(2).Select(r => r.color));

        var rect = (RectTransform)Panel.transform;
        t.Run("click Fold", "wait 2.5");
        Assert.Equal(31, rect.sizeDelta.y, 1);
        t.Run("click Fold", "wait 2.5");
        Assert.Equal(4 * 27 + 4, rect.sizeDelta.y, 1);
        Assert.False(Panel.GetComponent<Mask>().enabled);
    }

    [Fact]
    public void AfterTheSpinCircuitEachPlayerKeepsTheirOwnBalanceAndTheTableIsFreeAgain()
    {
        using var t = Start(2);
        t.Run("select QueueSize 0");
        Bet(t, 1);
        Bet(t, 1);
        int first = Spin(t), second = Spin(t);
        // The draw gives the two players different results, so a balance passed on would show.
        Assert.NotEqual(first, second);
        Assert.Equal(new[] { 10 + 2f * first, 10 + 2f * second }, Rows.Select(r => float.Parse(r.text.Split(' ')[4], CultureInfo.InvariantCulture)));
        Assert.Equal(10 + 2f * first, BalanceManager.getInstance().balance);

        Assert.Equal(new[] { 0, 0 }, Stacks(t, 1));
        t.Run("click Place1");
        Assert.Equal(new[] { 1, 0 }, Stacks(t, 1));
    }
}
