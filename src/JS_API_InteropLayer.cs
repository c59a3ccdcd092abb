/*
 * Connects the game to the hosting web page through functions bound with DllImport("__Internal"),
 * the form used for WebGL JavaScript plugins. Opening a bet sends the current percentage for queue
 * queueId, shows the info panel, then polls once per second until the page reports the bet as
 * "success" and confirms it. A finished game stores its result and waits for ApproveResult, which
 * applies it to the balances, clears it and plays the winning place's effect. The nested structs
 * give JsonUtility the shape of the queue JSON that AskForGameState returns.
 */
using UnityEngine;
using System.Runtime.InteropServices;
using System.Collections;

public class JS_API_InteropLayer : MonoBehaviour
{
    public InfoAnimation infoPanel;
    /// <summary>
    /// -1 means no result awaits approval; 1 is a win and 0 a loss.
    /// </summary>
    private int result;

    #region DllMethods
    // Reference the Web Functions in A Plugin Container the Jslib :
    [DllImport("__Internal")]
    private static extern void Hello();

    [DllImport("__Internal")]
    private static extern void SendInfoText(string str);

    [DllImport("__Internal")]
    private static extern void EnableUIelement(string idName);

    [DllImport("__Internal")]
    private static extern string GetQueueJson(int queueId);

    [DllImport("__Internal")]
    private static extern void PlaceBet(int queueId, float percentage);

    [DllImport("__Internal")]
    private static extern string GetPlacedBetStatus(int queueId);

    #endregion

    private void Start()
    {
        result = -1;
    }

    public void InteropUpdateBalance(float change)
    {
        BalanceManager.getInstance().balance += change;
        BalanceManager.getInstance().UpdateBalance();
    }

    public void InteropQ_change(int value)
    {
        if (GameManager.canSpin)
        {
            return;
        }
        // The value is a queue size and the dropdown index is size - 2, so size 5 picks option 3;
        // the call is ignored once a bet is open for spinning.
        GameManager.gmInstance.dynTextureBehavior.dropdown.value = value - 2;
    }
    void AskForMoney()
    {
        // Example how to send information back to the HTML Basic0 input text object
        SendInfoText("Give The Player some tokens, so he can place a bet");
    }

    void StartSpin()
    {
        GameManager.gmInstance.Spin();
    }

    void ResultFX()
    {
        GameManager.gmInstance.dynTextureBehavior.PlayBetFX();
    }
  
    public void SendRequestOpenBet()
    {
        PlaceBet(queueId, GameManager_LMP.gmInstance.GetCurrentPercentage());
        SendInfoText("Bet is Placed, Approve the Bet transaction");
        EnableUIelement("approveBet");
        infoPanel.gameObject.SetActive(true);
        infoPanel.SetMessage(" The Bet is Placed awaiting for the blockchain to process the transaction");
        StartCoroutine(PollForApproval());
    }

    public void ApproveBet()
    {
        SendInfoText("Bet is Approved");
        infoPanel.PlayOut();
        GameManager_LMP.gmInstance.mpPanel.IncrementPlayer();
    }


    public void SendRequestProcessResult(int _result)
    {
        result = _result;
        SendInfoText("Game Finished, Approve the Result : " + result);
        EnableUIelement("approveResult");
        infoPanel.gameObject.SetActive(true);

        if (result == 1)
        {
            infoPanel.SetMessage("You Win!, awaiting for the blockchain to process the result");
        }
        else if (result == 0)
        {
            infoPanel.SetMessage("You Loose!, awaiting for the blockchain to process the result");
        }
    }

    public void ApproveResult()
    {
        SendInfoText(" Result is Approved, Bets Are Open");
        // Must run before result is reset to -1, which CalculateResult would treat as neither a
        // win nor a loss.
        GameManager.gmInstance.CalculateResult(result);
        result = -1;
        infoPanel.PlayOut();
        // Plays on the place index that DynamicTexture recorded when Spin reset the bet places.
        ResultFX();
    }
    /// <summary>
    /// Field names must match the JSON keys for JsonUtility to fill them.
    /// </summary>
    [System.Serializable]
    public struct GameState
    {
        public int id;
        public int size;
        public int pendingStartBlock;
        public int openingStartBlock;
        public string state; // "pending" / "opening" / closed
        public PlayerBets[] bets;
        public int[] availableSlots;
    }

    [System.Serializable]
    public struct PlayerBets
    {
        public int player;
        public int winningProbabilityNumerator;
        public bool randomnessCommitmentOpened;
        public int winner;
    }
    
    public string AskForGameState()
    {
        Debug.Log(" AskForGameState! ");
        
        return GetQueueJson(queueId);
    }

    private int queueId = 1;
    WaitForSeconds pollDelay = new WaitForSeconds(1);
    IEnumerator PollForApproval()
    {
        // Polls without limit until the status is exactly "success", reusing the cached
        // WaitForSeconds each second.
        while(JS_API_InteropLayer.GetPlacedBetStatus(queueId) != "success"){
            yield return pollDelay;
        }
        Debug.Log("Bet Is Approved");
        ApproveBet();
        yield return null;
    }
}
