/*
 * Connects the game to the hosting web page through three extern functions bound from JavaScript
 * linked into the WebGL build under __Internal. A round alternates with the page:
 * SendRequestOpenBet asks for approval, ApproveBet starts the spin three seconds later,
 * SendRequestProcessResult stores the outcome and asks again, and ApproveResult settles it and
 * resets result to -1.
 */
using UnityEngine;
using System.Runtime.InteropServices;

public class JS_InteropLayer : MonoBehaviour
{
    [DllImport("__Internal", EntryPoint = "Hello")]
    private static extern void Hello();
    [DllImport("__Internal", EntryPoint = "SendInfoText")]
    static extern void SendInfoText(string str);
    [DllImport("__Internal", EntryPoint = "EnableUIelement")]
    static extern void EnableUIelement(string idName);

    public InfoAnimation infoPanel;
    
    /// <summary>
    /// -1 means no pending outcome; otherwise it holds the value given to SendRequestProcessResult,
    /// where 1 is a win and 0 a loss.
    /// </summary>
    private int result;

    public void InteropUpdateBalance(float change)
    {
        BalanceManager.getInstance().balance += change;
        BalanceManager.getInstance().UpdateBalance();
    }

    public void InteropQ_change(int value)
    {
        // Ignored once a spin is allowed; value is a queue size, so subtracting 2 gives the
        // dropdown index.
        if (GameManager.canSpin)
            return;

        GameManager.gmInstance.dynTextureBehavior.dropdown.value=value - 2;
    }


    void Start()
    {
        try
        {
            // Failures from the extern calls are swallowed, so the game still starts when the page
            // functions are absent, though AskForMoney is then never scheduled.
            Hello();
            SendInfoText("Game has Started");
            Invoke("AskForMoney", 5.0f);
        }
        catch
        {
        }
       
        result = -1;
    }

    private void AskForMoney()
    {

        SendInfoText("Give The Player some tokens, so he can place a bet");
        
    }

    private void StartSpin()
    {
        GameManager.gmInstance.Spin();
    }

    private void ResultFX()
    {
        GameManager.gmInstance.dynTextureBehavior.PlayBetFX();
    }

    public void SendRequestOpenBet()
    {
        SendInfoText("Bet is Placed, Approve the Bet transaction");
        EnableUIelement("approveBet");

        infoPanel.gameObject.SetActive(true);
        infoPanel.SetMessage(" The Bet is Placed awaiting for the blockchain to process the transaction");

    }

    public void ApproveBet()
    {
        SendInfoText("Bet is Approved, Spinning in 3 sec");
        // Invoke finds StartSpin by name, so renaming that method stops the delayed spin with no
        // compile error.
        Invoke("StartSpin", 3.0f);
        infoPanel.PlayOut();
    }

    public void SendRequestProcessResult(int _result)
    {
        result = _result;

        SendInfoText("Game Finished, Approve the Result : " + result);
        EnableUIelement("approveResult");

        infoPanel.gameObject.SetActive(true);
        if (result == 1)
            infoPanel.SetMessage("You Win!, awaiting for the blockchain to process the result");
        else if (result == 0)
            infoPanel.SetMessage("You Loose!, awaiting for the blockchain to process the result");
    }

    public void ApproveResult()
    {
        SendInfoText(" Result is Approved, Bets Are Open");
        // CalculateResult reads the stored outcome before it is reset.
        GameManager.gmInstance.CalculateResult(result);
        result = -1;
        infoPanel.PlayOut();
        ResultFX();
    }

    
}
