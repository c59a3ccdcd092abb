/*
 * Shows one colored row per player with that player's balance and bet, tracks whose turn it is,
 * and folds or unfolds the panel. UpdatePanels runs a second after Start and rebuilds the rows for
 * the player count taken from the dynamic texture behavior. IncrementPlayer moves the turn through
 * a full circuit of betting, then a full circuit of spinning, and swaps each player's stored
 * balance into BalanceManager. FoldPanel starts an animation that Update runs until it finishes.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

using TMPro;

public class MultyPlayer_Panel : MonoBehaviour
{
    public GameObject ppanelPrefab;
    List<Image> playerPanels;
    public int currentPlayer = 0;
    public int state = 0;  // 0 bet 1 spin
    public static class PlayerState { public const int MOVEBET = 0; }

    public Color[] playerColors;
    List<Text> playerTexts;
    List<float> playerBalances;

    List<float> playerBets;
    List<float> playerCoef;


    public RectTransform foldButton;
    public bool startFolded;
    RectTransform panelRect;

    /// <summary>
    /// Player count read in UpdatePanels; it bounds currentPlayer and sets the unfolded panel
    /// height.
    /// </summary>
    int qsize;

    float transition = 0;
    public float transitionDuration = 2f;
    float foldTarget = 0;
    float foldAngle = 0;
    bool transitioning = false;
    bool folded = false;
    Mask mask;

    void Start()
    {
        playerPanels = new List<Image>();
        playerTexts = new List<Text>();
        playerBalances = new List<float>();
        playerCoef = new List<float>();
        playerBets = new List<float>();

        panelRect = this.GetComponent<RectTransform>();
        // Delayed, so the rows are built a second later rather than during Start.
        Invoke("UpdatePanels", 1f);

        state = PlayerState.MOVEBET;

        mask = this.GetComponent<Mask>();
        // The mask is enabled only while folding or folded; it is turned off once the panel has
        // fully unfolded.
        mask.enabled = false;

        folded = false;

        if (this.startFolded)
        {
            this.FoldPanel();
        }
    }

    void Update()
    {
        if (this.transitioning)
        {
            if (this.folded == false)
            {
                // Each frame lerps from the current height rather than from a fixed start, so the
                // motion eases out; transition reaches 1 after transitionDuration seconds.
                foldTarget = Mathf.Lerp(panelRect.sizeDelta.y, 31, transition);
                foldAngle = Mathf.Lerp(foldButton.localEulerAngles.z, 60, transition);
                transition += Time.deltaTime / transitionDuration;

                panelRect.sizeDelta = new Vector2(228, foldTarget);
                // Keeps the fold button's y at minus the panel height minus 6, so a height of 31
                // puts it at -37.
                foldButton.anchoredPosition = new Vector2(foldButton.anchoredPosition.x, (foldTarget + 6f) * -1f);
                foldButton.localEulerAngles = new Vector3(0, 0, foldAngle);

                if (transition > 1)
                {
                    transitioning = false;
                    folded = true;
                    transition = 0;
                }
            }
            else
            {
                // With 3 players the unfolded height is 3 * 27 + 4 = 85.
                foldTarget = Mathf.Lerp(panelRect.sizeDelta.y, (this.qsize * 27) + 4, transition);
                foldAngle = Mathf.Lerp(foldButton.localEulerAngles.z, 0, transition);
                transition += Time.deltaTime / transitionDuration;

                panelRect.sizeDelta = new Vector2(228, foldTarget);
                foldButton.anchoredPosition = new Vector2(foldButton.anchoredPosition.x, (foldTarget + 6f) * -1f);
                foldButton.localEulerAngles = new Vector3(0, 0, foldAngle);

                if (transition > 1)
                {
                    transitioning = false;
                    folded = false;
                    transition = 0;
                    mask.enabled = false;
                }
            }
        }
    }

    public void UpdatePanels()
    {
        // The lists are created in Start; a call made before that does nothing.
        if (this.playerTexts == null)
            return;

        qsize = GameManager_LMP.gmInstance.dynTextureBehavior.GetQSize();

        playerTexts.Clear();
        playerBalances.Clear();

        playerBets.Clear();
        playerCoef.Clear();

        //destroy old panels
        if (playerPanels.Count > 0)
        {
            // Runs backwards so that RemoveAt does not shift the rows still waiting to be
            // destroyed.
            for (int i = playerPanels.Count - 1; i >= 0; --i)
            {
                Destroy(playerPanels[i].gameObject);
                playerPanels.RemoveAt(i);
            }
        }

        for (int i = 0; i < qsize; i++)
        {
            GameObject instance = Instantiate(ppanelPrefab, this.transform);
            playerPanels.Add(instance.GetComponent<Image>());
            // playerColors needs at least qsize entries.
            playerPanels[i].color = playerColors[i];

            // Every rebuild resets each player's balance to 10.
            playerBalances.Add(10);
            playerTexts.Add(instance.GetComponentInChildren<Text>());
            playerTexts[i].text = "player " + (i + 1) + " | balance " + playerBalances[i].ToString("F1") + " | ";
            // Only player 1 keeps the prefab's text color; IncrementPlayer later marks the active
            // player white.
            if (i != 0)
            {
                playerTexts[i].color = Color.black;
            }
        }
        Debug.Log("instantiating : " + qsize);
        currentPlayer = 0;

        panelRect.sizeDelta = new Vector2(228, (qsize * 27) + 4);
        foldButton.anchoredPosition = new Vector2(foldButton.anchoredPosition.x, ((qsize * 27) + 10) * -1);
        UpdateCurrentBalance();
    }

    /** called on player change to fetch the blalance of the active player */
    public void UpdateCurrentBalance()
    {
        // Needs UpdatePanels to have run so that currentPlayer has a balance entry.
        BalanceManager.getInstance().balance = playerBalances[currentPlayer];
        BalanceManager.getInstance().UpdateBalance(); //update the user interface label
    }

    /** called on history clear (end of game). Fetches the current balance back into the player holder */
    public void UpdatePlayerBalances()
    {
        if (this.playerBalances == null)
            return;

        playerBalances[currentPlayer] = BalanceManager.getInstance().balance;
        playerTexts[currentPlayer].text = "player " + (currentPlayer + 1) + " | balance " + playerBalances[currentPlayer].ToString("F1") + " | ";
    }

    public void UpdatePlayerBalances(float percent, float winCoef)
    {
        if (this.playerBalances == null)
            return;

        Debug.Log("PLAYER BETS COUNT prev : " + playerBets.Count);

        // Overwrites the current player's entry if one exists and appends one otherwise, so
        // players must bet in index order for each new entry to land at currentPlayer. After
        // ClearUp only index 0 remains, so player 1 overwrites it and the other players append
        // again.
        if (playerBets.Count > currentPlayer)
        {
            playerBets[currentPlayer] = percent;
            playerCoef[currentPlayer] = winCoef;
        }
        else
        {
            playerBets.Add(percent);
            playerCoef.Add(winCoef);
        }


        playerBalances[currentPlayer] = BalanceManager.getInstance().balance;
        playerTexts[currentPlayer].text = "player " + (currentPlayer + 1) + " | balance " + playerBalances[currentPlayer].ToString("F1") + " | bet " + playerBets[currentPlayer].ToString("F1") + "%";

        Debug.Log("PLAYER BETS COUNT : " + playerBets.Count);
    }

    public void IncrementPlayer()
    {
        playerTexts[currentPlayer].color = Color.black;
        currentPlayer++;

        // With two players, the turns go 0, 1 while betting, wrap into spinning for 0, 1, then
        // wrap back to betting and clear the history.
        if (currentPlayer >= qsize) //full circuit finished
        {
            currentPlayer = 0;

            if (state == PlayerState.MOVEBET)
            {
                state = 1;
            }
            else
            {
                state = PlayerState.MOVEBET;
                // Player 1's balance is swapped in first: clearing the history stores the balance
                // held into the current player's row.
                this.UpdateCurrentBalance();
                BetHistoryManager_LMP.getInstance().ClearHistory();
                this.ClearUp();
                Debug.Log("HISTORY CLEARED!");
            }
        }

        // Highlights the new active player after the previous one was set back to black.
        playerTexts[currentPlayer].color = Color.white;
        this.UpdateCurrentBalance();
        if (state == PlayerState.MOVEBET)
        {
            GameManager_LMP.gmInstance.NextPlayer();
        }
        else
        {
            // In the spin circuit, the current player's stored bet is passed to OnBetOpened and
            // spinning is enabled.
            GameManager_LMP.gmInstance.dynTextureBehavior.OnBetOpened(playerBets[currentPlayer]);
            BetHistoryManager_LMP.getInstance().EnableSpinBtn();
            GameManager_LMP.canSpin = true;
            BetHistoryManager_LMP.getInstance().EnableSpinBtn();
        }
    }

    /** sneding to helper method in spin manager */
    public float GetCoeff()
    {
        // Valid only once the current player has placed a bet this round.
        return playerCoef[currentPlayer];
    }

    public void FoldPanel()
    {
        // The direction comes from folded: an unfolded panel folds and a folded one unfolds.
        this.transitioning = true;
        this.mask.enabled = true;
    }

    void ClearUp()
    {
        // Stops at index 1, so the first player's bet and coefficient are kept and all later
        // entries are removed.
        for (int i = playerBets.Count - 1; i > 0; --i)
        {
            playerBets.RemoveAt(i);
        }
        for (int i = playerCoef.Count - 1; i > 0; --i)
        {
            playerCoef.RemoveAt(i);
        }
    }
}
