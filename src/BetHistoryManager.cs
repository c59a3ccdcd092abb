using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Single-player twin of BetHistoryManager_LMP: records each chip stack and amount bet so bets can
/// be undone in reverse order, and keeps the spin, undo and clear buttons in step.
/// </summary>
public class BetHistoryManager : MonoBehaviour
{
    private static BetHistoryManager instance = null;

    public Button spinButton;
    public Button undoButton;
    public Button clearButton;

    private List<ChipStack> stackHistory;
    private List<int> valueHistory;

    private int totalBet;

    private void Start()
    {
        stackHistory = new List<ChipStack>();
        valueHistory = new List<int>();

        spinButton.interactable = false;
        undoButton.interactable = false;
        clearButton.interactable = false;

        instance = this;

        ClearHistory();
    }

    /// <summary>
    /// Undo and clear come on with the first entry; spin waits for the bet to be confirmed.
    /// </summary>
    public void Add(ChipStack chipStack, int value)
    {
        totalBet += value;

        EnableAllButtons(false);

        stackHistory.Add(chipStack);
        valueHistory.Add(value);
    }

    public void Undo()
    {
        // A confirmed bet waiting for its spin stays on the table.
        if (GameManager.canSpin || stackHistory.Count <= 0)
            return;

        int last = stackHistory.Count - 1;
        totalBet -= valueHistory[last];
        stackHistory[last].Remove(valueHistory[last]);
        stackHistory.RemoveAt(last);
        valueHistory.RemoveAt(last);

        if (totalBet <= 0)
        {
            spinButton.interactable = false;
        }

        if (stackHistory.Count == 0)
        {
            undoButton.interactable = false;
            clearButton.interactable = false;
            GameManager.ResetBets();
        }
    }

    public void ClearBets()
    {
        if (GameManager.canSpin)
            return;

        ClearHistory();
        totalBet = 0;
        GameManager.ResetBets();
    }

    public void ClearHistory()
    {
        if (stackHistory == null)
        {
            return;
        }
        DisableAllButtons();

        // One undo per recorded entry, counted before the loop.
        for (int i = stackHistory.Count; i > 0; i--)
        {
            Undo();
        }
    }

    public void DisableAllButtons()
    {
        spinButton.interactable = false;
        undoButton.interactable = false;
        clearButton.interactable = false;
    }

    public void EnableAllButtons(bool canSpin)
    {
        spinButton.interactable = canSpin;
        undoButton.interactable = true;
        clearButton.interactable = true;
    }

    public static BetHistoryManager getInstance()
    {
        return instance;
    }
}
