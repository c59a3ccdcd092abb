/*
 * Plays the roulette scene through SceneTest commands: clicks on chips, places, Confirm and Spin,
 * plus page calls into JS_InteropLayer that approve a bet and then a result. Every test begins
 * through Start, which clears the static spin flags, seeds Unity's draw and has the page set the
 * balance to 100. Round drives one confirm-spin-settle cycle and reads the pocket result from the
 * log. Money is the BalanceManager instance whose balance and bank balance the asserts follow.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class RouletteSceneTests
{
    /// <summary>The scene from the start with a seeded draw; the game's static switches live on
    /// between scenes, so each test starts them as a fresh player does.</summary>
    static SceneTest Start(int seed = 1)
    {
        GameManager.canSpin = GameManager.isSpinning = false;
        // Seeding the draw makes each seed give the same sequence of spin results, which tests
        // such as the win-and-loss loop rely on.
        Random.InitState(seed);
        var t = new SceneTest("roulette");
        // With the blue chip selected, one click on a place stacks 10, the stake every later
        // figure assumes.
        t.Run("page JS_InteropLayer InteropUpdateBalance 100", "click bluechip");
        return t;
    }

    static int Stack(SceneTest t, int place) => t.Find("Place" + place).GetComponent<BettingPlace>().chipStack.GetValue();
    static BalanceManager Money => BalanceManager.getInstance();
    static bool Pressable(SceneTest t, string name) => t.Find(name).GetComponent<Button>().interactable;

    /// <summary>Confirms the bet standing on the place, spins on the page's approval and returns the
    /// result of the pocket the ball rests in, which the page then approves.</summary>
    static int Round(SceneTest t, int place)
    {
        t.Output.Clear();
        // The spin only starts once the page approves the bet, so ApproveBet is sent last.
        t.Run("click Place" + place, "click Confirm", "click Spin", "page JS_InteropLayer ApproveBet");
        Assert.True(Engine.RunUntil(() => t.Said("Approve the Result"), 30));
        // A result of 1 is a win; any other logged result counts as 0.
        int result = t.Said("Approve the Result : 1") ? 1 : 0;
        // Balances settle only on ApproveResult, after the result is logged.
        t.Run("page JS_InteropLayer ApproveResult");
        return result;
    }

    [Fact]
    public void ABetIsSpunOnThePagesApprovalAndSettledOnThePocketsResult()
    {
        using var t = Start();
        t.Run("click Place3", "hover chipstack(Clone)#3");
        Assert.True(t.Said("[audio] Effects: one shot chip"));
        Assert.Equal(10, Stack(t, 3));
        // WinShare fills to the chosen place's chance: 0.25 for place 3 here, 0.5 for place 2 in a
        // later test.
        Assert.Equal(0.25f, t.Find("WinShare").GetComponent<Image>().fillAmount, 3);
        Assert.Equal("10", t.Find("ToolTipText").GetComponent<Text>().text);

        t.Run("drag 1 0", "scroll 2");
        var camera = Camera.main.transform;
        Assert.InRange(camera.eulerAngles.y, 30, 40);
        Assert.Equal(12, Vector3.Distance(camera.position, t.Find("Wheel").transform.position), 2);
        // On a phone a pinch zooms; a new pinch starts from its own spread, not the last one's.
        Camera.main.GetComponent<MouseOrbitImproved>().onMobile = true;
        // The spread grows from 100 to 110 within one pinch, moving the camera from about 12 to
        // about 11 from the wheel. The empty touches ends that pinch, so 300 only sets the next
        // pinch's start.
        t.Run("touches 0 0 100 0", "touches 0 0 110 0", "touches", "touches 0 0 300 0");
        Assert.Equal(11, Vector3.Distance(camera.position, t.Find("Wheel").transform.position), 2);

        t.Run("click Place3", "click Confirm", "click Spin");
        Assert.True(t.Said("[page] shows the approveBet button"));
        // The spin begins between 2.9 and 3.1 seconds after the approval.
        t.Run("page JS_InteropLayer ApproveBet", "wait 2.9");
        Assert.False(GameManager.isSpinning);
        t.Run("wait 0.2");
        Assert.True(GameManager.isSpinning);
        Assert.True(Engine.RunUntil(() => t.Said("Approve the Result"), 30));
        bool won = t.Said("Approve the Result : 1");
        t.Run("page JS_InteropLayer ApproveResult");
        // Stake 10 on place 3 from 100: a win adds 10×4−10 = 30 for 130, and a loss takes the
        // stake for 90.
        Assert.Equal(won ? 130 : 90, Money.balance);
        Assert.Equal(0, Stack(t, 3));
        Assert.True(t.Said("[particles] Place3FX: play"));
        Assert.False(Pressable(t, "Spin"));
    }

    [Fact]
    public void AWinPaysTheStakeTimesTheCoefficientLessTheStakeFromTheBankAndALossTakesTheStake()
    {
        using var t = Start(3);
        var seen = new bool[2];
        // Stops after 8 rounds or once both results were seen; the assert after the loop needs
        // both within that bound.
        for (int round = 0; round < 8 && !(seen[0] && seen[1]); round++)
        {
            float balance = Money.balance, bank = Money.bankBalance;
            t.Run("click Place2");
            int result = Round(t, 2);
            seen[result] = true;
            // Place 2 pays a coefficient of 2. A win changes the balance by 10×2−10 = +10 and a
            // loss by −10, while the bank moves the opposite way.
            float change = result == 1 ? 10 * 2f - 10 : -10;
            Assert.Equal(balance + change, Money.balance, 3);
            Assert.Equal(bank - change, Money.bankBalance, 3);
            Assert.Equal(Money.balance.ToString("F1"), t.Find("BalanceText").GetComponent<Text>().text);
        }
        Assert.True(seen[0] && seen[1]);

        // The page approving once more settles nothing.
        float held = Money.balance;
        t.Run("page JS_InteropLayer ApproveResult");
        Assert.Equal(held, Money.balance);
    }

    [Fact]
    public void APlaceTakesOneBetTheBalanceCoversMovesItOnAndOpensIt()
    {
        using var t = Start();
        t.Run("click blackchip", "click Place1");
        Assert.Equal(0, Stack(t, 1));

        // Clicking a second place moves the one bet over (place 1 back to 0, place 2 at 10)
        // instead of adding another.
        t.Run("click bluechip", "click Place1", "click Place2");
        Assert.Equal(new[] { 0, 10 }, new[] { Stack(t, 1), Stack(t, 2) });
        Assert.Equal(0.5f, t.Find("WinShare").GetComponent<Image>().fillAmount, 3);
        t.Run("click blackchip", "click Place3", "click bluechip");
        Assert.Equal(new[] { 10, 0 }, new[] { Stack(t, 2), Stack(t, 3) });

        // Clicking the bet's own place opens BetPanel. Cancel closes it and leaves Spin off; Bowl
        // reopens it, and Confirm turns Spin on.
        t.Run("click Place2");
        Assert.True(t.Find("BetPanel").activeSelf);
        t.Run("click Cancel");
        Assert.False(t.Find("BetPanel").activeSelf);
        Assert.False(Pressable(t, "Spin"));
        t.Run("click Bowl");
        Assert.True(t.Find("BetPanel").activeSelf);
        t.Run("click Confirm");
        Assert.True(Pressable(t, "Spin"));

        // A confirmed bet holds the table: no other bet, undo, clear or queue size.
        t.Run("click Place1", "click Undo", "click Clear", "select QueueSize 6");
        Assert.Equal(new[] { 0, 10 }, new[] { Stack(t, 1), Stack(t, 2) });
        Assert.False(t.Find("Place4").activeSelf);
    }

    [Fact]
    public void UndoAndClearTakeTheBetBackAndTheQueueSizeRedrawsTableAndWheel()
    {
        using var t = Start();
        t.Run("click Place1", "click Undo");
        Assert.Equal(0, Stack(t, 1));
        // Once the bet is taken back, neither Undo nor Clear stays pressable.
        Assert.False(Pressable(t, "Undo") || Pressable(t, "Clear"));

        // The table is free again: a new bet, then cleared.
        t.Run("click Place3", "click Clear");
        Assert.Equal(0, Stack(t, 3));
        t.Run("click Place1");
        Assert.Equal(10, Stack(t, 1));
        t.Run("click Undo");

        // Queue size index 6 shows seven of the nine places, and WinShare follows place 1's 87.5 %
        // chance.
        t.Run("select QueueSize 6");
        Assert.Equal(7, Enumerable.Range(1, 9).Count(i => t.Find("Place" + i).activeSelf));
        Assert.Equal("87.5 %", t.Find("Place1Chance").GetComponent<TMPro.TMP_Text>().text);
        Assert.Equal("8.0", t.Find("Place7Coef").GetComponent<TMPro.TMP_Text>().text);
        Assert.Equal(0.875f, t.Find("WinShare").GetComponent<Image>().fillAmount, 3);
    }
}
